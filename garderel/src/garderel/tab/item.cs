using Util;

using Config = config;

namespace garderel.tab
{
	/// <summary>
	/// Table of item records keyed by an int primary key.
	/// </summary>
	public class item : Config::CSVTable<item,int,garderel.cfg.item>
	{
	}
}

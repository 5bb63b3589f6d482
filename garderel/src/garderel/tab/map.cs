using Util;

using Config = config;

namespace garderel.tab
{
	/// <summary>
	/// Table of map records keyed by an int primary key.
	/// </summary>
	public class map : Config::CSVTable<map,int,garderel.cfg.map>
	{
	}
}

using Util;

using Config = config;

namespace garderel.tab
{
	/// <summary>
	/// Table of name records; they are read by position and have no key.
	/// </summary>
	public class name : Config::CSVTable<name,int,garderel.cfg.name>
	{
	}
}

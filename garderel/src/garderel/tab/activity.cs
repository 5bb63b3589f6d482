using Util;

using Config = config;

namespace garderel.tab
{
	/// <summary>
	/// Table of activity records keyed by an int primary key.
	/// </summary>
	public class activity : Config::CSVTable<activity,int,garderel.cfg.activity>
	{
	}
}

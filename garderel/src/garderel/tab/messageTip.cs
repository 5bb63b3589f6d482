using Util;

using Config = config;

namespace garderel.tab
{
	/// <summary>
	/// Table of messageTip records keyed by an int primary key.
	/// </summary>
	public class messageTip : Config::CSVTable<messageTip,int,garderel.cfg.messageTip>
	{
	}
}

/*
 * Declares the level table: LevelConfig records keyed by int.
 */
using Util;

using Config = config;

namespace garderel.tab
{
	public class lvl : Config::CSVTable<lvl,int,garderel.cfg.LevelConfig>
	{
	}
}

// Names and addresses the game uses: the rank server address and the music names.
using System;

namespace garderel
{
    public static class GamePath
    {
        public static class debug
        {
            // The rank server: the setting GARDEREL_RANK_URL (null when unset; a send then ends in an error).
            public static readonly string rankURL = Environment.GetEnvironmentVariable("GARDEREL_RANK_URL");
        }

        public static class music
        {
            public const string login = "BGMusic01";
        }
    }
}

// Names and addresses the game uses: the rank server address and the music names.
using System;

namespace garderel
{
    public static class GamePath
    {
        public static class debug
        {
            // The rank server: the setting GARDEREL_RANK_URL, or this machine at the port GARDEREL_RANK_PORT
            // (default 8642).
            public static readonly string rankURL = RankURL();

            static string RankURL()
            {
                var url = Environment.GetEnvironmentVariable("GARDEREL_RANK_URL");
                if (!string.IsNullOrEmpty(url)) return url;
                var port = Environment.GetEnvironmentVariable("GARDEREL_RANK_PORT");
                return "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8642" : port) + "/";
            }
        }

        public static class music
        {
            public const string login = "BGMusic01";
        }
    }
}

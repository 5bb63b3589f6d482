using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using garderel.pps;
using Net;
using Util;
using Xunit;
using static GamePlayer;

/// <summary>
/// The rank jobs: the game started by its start class under the Unity player stand-in (CUA mode), talking to the
/// rank server stand-in (stubs/RankServer) that each test starts on a free loopback port.
/// </summary>
[Collection("Protos statics")]
public class RankTests
{
    const string Home = "HomePageFrame/clip/viewport/content/";

    /// <summary>The rank server stand-in as a child process; Upload and Ranks talk to it in the game's messages.</summary>
    sealed class RankServer : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();
        readonly Process m_process;
        public readonly string Url;

        static RankServer()
        {
            new Protos(null);
            ProtoReg.Register();
            NetHelper.factory = Protos.manager;
        }

        public RankServer()
        {
            var info = new ProcessStartInfo("dotnet", "\"" + BuiltDll("RankServer") + "\"") { RedirectStandardOutput = true };
            info.Environment["GARDEREL_RANK_PORT"] = FreePort().ToString();
            m_process = Process.Start(info);
            var line = m_process.StandardOutput.ReadLine();
            Assert.StartsWith("listening on ", line);
            Url = line.Substring("listening on ".Length);
        }

        public void Upload(int mapId, string name, int score)
        {
            Ask(new UploadScoreRequest { mapId = mapId, player = new ProtoRankPlayer { name = name, score = score } });
        }

        public GetRankResponse Ranks(int mapId)
        {
            return (GetRankResponse)Ask(new GetRankRequest { type = ProtoRankType.Pve, mId = mapId });
        }

        // One message and its reply, written and read as the game does (NetHelper with the game's Protos).
        object Ask(object request)
        {
            var body = new MemoryStream();
            NetHelper.Encode(request, new CodeStream(body));
            var bytes = s_http.PostAsync(Url, new ByteArrayContent(body.ToArray())).Result.Content.ReadAsByteArrayAsync().Result;
            return NetHelper.Decode(new CodeStream(new MemoryStream(bytes)));
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.Dispose();
        }
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // A new player (named on the create-player screen) whose rank server is at url.
    static GamePlayer NewPlayer(string prefs, string url)
    {
        var player = Start(prefs, url);
        player.CreatePlayer("明");
        return player;
    }

    // The game with its saved player, its rank server at url.
    static GamePlayer Start(string prefs, string url)
    {
        return new GamePlayer(prefs, new Dictionary<string, string> { { "GARDEREL_RANK_URL", url } });
    }

    // Replies come over real sockets: frames are run one at a time with a pause, so the game's own 5 s
    // timeout (on the frame clock) stays far off while a reply is on its way.
    static List<string> Until(GamePlayer player, Func<List<string>, bool> done)
    {
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            var screens = player.Send("screens");
            if (done(screens)) return screens;
            Assert.True(DateTime.UtcNow < deadline, "not reached; screens:\n" + string.Join("\n", screens) + "\nlog:\n" + player.Log);
            Thread.Sleep(30);
            player.Send("wait 0.034");
        }
    }

    // Clicks the result screen's rank button until done: a click while a request is out sends nothing.
    static List<string> ClickRankUntil(GamePlayer player, Func<List<string>, bool> done)
    {
        return Until(player, s =>
        {
            if (done(s)) return true;
            player.Send("click ResultFrame/option/@rank");
            return false;
        });
    }

    // The rank rows (PvpRankItemPanel) of a list: place, name, score.
    static List<string[]> Rows(List<string> screens, string list)
    {
        Func<string, List<string>> column = field => screens.Where(l => l.StartsWith("  text " + list + "/PvpRankItemPanel(Clone)/" + field + " = "))
            .Select(l => l.Substring(l.IndexOf(" = ") + 3)).ToList();
        var ranks = column("@rank");
        var names = column("@name");
        var scores = column("@score");
        return ranks.Select((r, i) => new[] { r, names[i], scores[i] }).ToList();
    }

    static string Prefs(string prefs)
    {
        return File.ReadAllText(Path.Combine(prefs, "prefs.txt"));
    }

    static int Coins(string prefs)
    {
        return int.Parse(Regex.Match(Prefs(prefs), "\"coin\":(\\d+)").Groups[1].Value);
    }

    // Plays Cross Street from home: drive fast for half a second, then crash. Returns the result screen's score
    // once the upload's reply has given the player an id.
    static int PlayCrossStreet(GamePlayer player, string prefs)
    {
        player.Send("click " + Home + "@game/GameItemPanel(Clone)[0]");
        player.Send("click CrossStreetFrame/@closeUIButton");
        player.Send("down 360 640");
        player.Send("wait 0.5");
        player.Send("up 360 640");
        player.Send("trigger CrossStreet/dynamic/Car CrossStreet/dynamic/StreetWay");
        player.Send("wait 1.1");
        var result = Until(player, s => s.Contains("screen ResultFrame") && Prefs(prefs).Contains("\"playerId\":\""));
        var score = int.Parse(Text(result, "ResultFrame/@result/@score"));
        Assert.True(score > 0);
        return score;
    }

    // A rank server where a rival leads map 1 (Cross Street) with 100, beside an empty prefs folder.
    static void WithRival(Action<string, RankServer> test)
    {
        InTempPrefs(prefs =>
        {
            using (var server = new RankServer())
            {
                server.Upload(1, "Rival", 100);
                test(prefs, server);
            }
        });
    }

    [Fact]
    public void AGamesEndUploadsTheScore()
    {
        WithRival((prefs, server) =>
        {
            using (var player = NewPlayer(prefs, server.Url))
            {
                var score = PlayCrossStreet(player, prefs);
                var ranked = server.Ranks(1).players[1];
                Assert.Equal(score, ranked.score);
                Assert.EndsWith("明", ranked.name);
                Assert.Contains("\"playerId\":\"" + ranked.playerId + "\"", Prefs(prefs));
            }
        });
    }

    [Fact]
    public void ResultRankShowsTheMapsListWithThePlayersPlace()
    {
        WithRival((prefs, server) =>
        {
            using (var player = NewPlayer(prefs, server.Url))
            {
                var score = PlayCrossStreet(player, prefs);
                player.Send("click ResultFrame/option/@rank");
                var screens = Until(player, s => Rows(s, "ResultFrame/@bgart/rank/clip/@list").Count == 2);
                var rows = Rows(screens, "ResultFrame/@bgart/rank/clip/@list");
                Assert.Equal(new[] { "1", "Rival", "100" }, rows[0]);
                Assert.Equal("2", rows[1][0]);
                Assert.EndsWith("明", rows[1][1]);
                Assert.Equal(score.ToString(), rows[1][2]);
                Assert.Null(Text(screens, "ResultFrame/@bgart/@warning"));
            }
        });
    }

    [Fact]
    public void HomeShowsThePlayersSeasonRankTitle()
    {
        WithRival((prefs, server) =>
        {
            using (var player = NewPlayer(prefs, server.Url))
            {
                PlayCrossStreet(player, prefs);
                player.Send("click ResultFrame/option/@no");
                Assert.DoesNotContain(",", Text(player.Send("screens"), Home + "@thePlayer/dynamic_art_PathManager/pather/@vistroName"));
                player.Send("click " + Home + "@activity/ActivityItemPanel(Clone)[0]");
                Until(player, s => Text(s, "PvpRankFrame/@rewardPanel/@rank") == "2");
            }
            // The home screen fills the player card from the season rank when it shows: the next start.
            using (var player = Start(prefs, server.Url))
            {
                player.Send("click HomePageFrame/@ShowUI/@playerinfo");
                var home = player.Send("screens");
                Assert.EndsWith("明, No.2", Text(home, Home + "@thePlayer/dynamic_art_PathManager/pather/@vistroName"));
                Assert.Contains("Rank 2.", Text(home, "HomePageFrame/@passport/@mText"));
            }
        });
    }

    [Fact]
    public void ActivityShowsTheSeasonListPlaceAndRewardTakenOnceAndGoStartsItsGame()
    {
        WithRival((prefs, server) =>
        {
            int coins;
            using (var player = NewPlayer(prefs, server.Url))
            {
                var score = PlayCrossStreet(player, prefs);
                player.Send("click ResultFrame/option/@no");
                player.Send("click " + Home + "@activity/ActivityItemPanel(Clone)[0]");
                // The first visit has no cached season rank: the list comes with the reply.
                var screens = Until(player, s => Text(s, "PvpRankFrame/@rewardPanel/@rank") == "2");
                Assert.Equal("Cross Street season rank", Text(screens, "PvpRankFrame/@rankTitle"));
                var rows = Rows(screens, "PvpRankFrame/clip/@list");
                Assert.Equal(new[] { "1", "Rival", "100" }, rows[0]);
                Assert.Equal(new[] { "2", rows[1][1], score.ToString() }, rows[1]);
                player.Send("click PvpRankFrame/@reward");
                Assert.Equal("Silver Cup", Text(player.Send("screens"), "PvpRankFrame/@rewardPanel/rankDes/@rewardName"));

                // Second place's award is the Silver Cup: 300 coins; then the claim buttons give way.
                coins = Coins(prefs);
                player.Send("click PvpRankFrame/@rewardPanel/@reward/@norm");
                Assert.Equal(coins + 300, Coins(prefs));
                Assert.DoesNotContain("  button PvpRankFrame/@rewardPanel/@reward/@norm", player.Send("screens"));

                player.Send("click PvpRankFrame/@go");
                var game = player.Send("screens");
                Assert.Contains("screen CrossStreetFrame", game);
                Assert.DoesNotContain("screen PvpRankFrame", game);
            }
            // Later starts: the other activity's reward is taken, and this season's is not paid again.
            using (var player = Start(prefs, server.Url))
            {
                player.Send("click " + Home + "@activity/ActivityItemPanel(Clone)[1]");
                Until(player, s => Text(s, "PvpRankFrame/@rewardPanel/@rank") == "10000");
                player.Send("click PvpRankFrame/@rewardPanel/@reward/@norm");
                Assert.Equal(coins + 350, Coins(prefs));
            }
            using (var player = Start(prefs, server.Url))
            {
                player.Send("click " + Home + "@activity/ActivityItemPanel(Clone)[0]");
                var screens = Until(player, s => Text(s, "PvpRankFrame/@rewardPanel/@rank") == "2");
                // On the reward day the claim buttons show only while the reward is due.
                if (screens.Contains("  button PvpRankFrame/@rewardPanel/@reward/@norm"))
                    player.Send("click PvpRankFrame/@rewardPanel/@reward/@norm");
                Assert.Equal(coins + 350, Coins(prefs));
            }
        });
    }

    [Fact]
    public void RankHeroPagesThroughEachMapsTopPlayerAndPaysItsPrizeOnceADay()
    {
        WithRival((prefs, server) =>
        {
            using (var player = NewPlayer(prefs, server.Url))
            {
                PlayCrossStreet(player, prefs);
                player.Send("click ResultFrame/option/@rank");
                Until(player, s => Rows(s, "ResultFrame/@bgart/rank/clip/@list").Count == 2);
                player.Send("click ResultFrame/option/@no");
                // The Level Up item opens its pop-up on home, whose jump leads to the rank heroes.
                player.Send("click " + Home + "@game/GameItemPanel(Clone)[9]");
                player.Send("click " + Home + "@specialPop/@jump");
                var hero = player.Send("screens");
                Assert.Equal("Rival", Text(hero, "rankHero/dynamic/0/@fullName"));
                Assert.Contains("  rankHero/dynamic (0, 0, 0)", player.Send("tree rankHero"));
                player.Send("click RankHeroFrame/@left");
                Assert.Contains("  rankHero/dynamic (0, 0, 0)", player.Send("tree rankHero"));
                player.Send("click RankHeroFrame/@right");
                player.Send("click RankHeroFrame/@right");
                Assert.Contains("  rankHero/dynamic (-24, 0, 0)", player.Send("tree rankHero"));
                player.Send("click RankHeroFrame/@left");
                Assert.Contains("  rankHero/dynamic (-12, 0, 0)", player.Send("tree rankHero"));

                var coins = Coins(prefs);
                player.Send("click RankHeroFrame/@prise");
                Assert.Equal(coins + 20000, Coins(prefs));
                player.Send("click RankHeroFrame/@close");
                player.Send("click " + Home + "@specialPop/@jump");
                Assert.DoesNotContain("  button RankHeroFrame/@prise", player.Send("screens"));
            }
        });
    }

    [Fact]
    public void AGzipReplyIsTakenOnlyWhenItsContentMd5Matches()
    {
        WithRival((prefs, server) =>
        {
            // A go-between that gzips the server's replies and names their MD5 in the CONTENT header (or a wrong one).
            var wrongMd5 = false;
            var asks = 0;
            var proxy = new HttpListener();
            var url = "http://127.0.0.1:" + FreePort() + "/";
            proxy.Prefixes.Add(url);
            proxy.Start();
            var http = new HttpClient();
            Task.Run(() =>
            {
                while (proxy.IsListening)
                {
                    HttpListenerContext context;
                    try { context = proxy.GetContext(); } catch (HttpListenerException) { return; }
                    Interlocked.Increment(ref asks);
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    var reply = http.PostAsync(server.Url, new ByteArrayContent(body.ToArray())).Result.Content.ReadAsByteArrayAsync().Result;
                    var zipped = new MemoryStream();
                    using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal, true)) gzip.Write(reply, 0, reply.Length);
                    context.Response.AddHeader("Content-Encoding", "gzip");
                    context.Response.AddHeader("CONTENT", wrongMd5 ? new string('0', 32) : Convert.ToHexString(MD5.HashData(reply)).ToLowerInvariant());
                    context.Response.OutputStream.Write(zipped.ToArray(), 0, (int)zipped.Length);
                    context.Response.Close();
                }
            });
            try
            {
                using (var player = NewPlayer(prefs, url))
                {
                    // The upload's reply comes gzipped and gives the player its id.
                    PlayCrossStreet(player, prefs);
                    // The game sends a request only once it is done with the one before: when a second rank
                    // request has come (the third request, after the upload), the bad reply to the first was taken.
                    wrongMd5 = true;
                    ClickRankUntil(player, s => Volatile.Read(ref asks) == 3);
                    var screens = player.Send("screens");
                    Assert.Empty(Rows(screens, "ResultFrame/@bgart/rank/clip/@list"));
                    Assert.NotNull(Text(screens, "ResultFrame/@bgart/@warning"));
                    wrongMd5 = false;
                    ClickRankUntil(player, s => Rows(s, "ResultFrame/@bgart/rank/clip/@list").Count == 2);
                }
            }
            finally
            {
                proxy.Close();
            }
        });
    }

    [Fact]
    public void ARequestWithNoReplyTimesOutAndFreesTheLineForTheNext()
    {
        // A listener that takes connections and never answers.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var held = new List<TcpClient>();
        listener.BeginAcceptTcpClient(Accept, null);
        void Accept(IAsyncResult ar)
        {
            try
            {
                lock (held) held.Add(listener.EndAcceptTcpClient(ar));
                listener.BeginAcceptTcpClient(Accept, null);
            }
            catch (ObjectDisposedException) { }
        }
        Func<int> connections = () => { lock (held) return held.Count; };
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        try
        {
            InTempPrefs(prefs =>
            {
                using (var player = NewPlayer(prefs, url))
                {
                    player.Send("click " + Home + "@game/GameItemPanel(Clone)[0]");
                    player.Send("click CrossStreetFrame/@closeUIButton");
                    player.Send("down 360 640");
                    player.Send("wait 0.5");
                    player.Send("trigger CrossStreet/dynamic/Car CrossStreet/dynamic/StreetWay");
                    player.Send("wait 1.1");
                    // The upload goes out and hangs; a rank click while it is out sends nothing, then or later.
                    Until(player, s => connections() == 1);
                    player.Send("click ResultFrame/option/@rank");
                    player.Send("wait 1");
                    // After its 5 s the request is given up: the click was not kept for then, the list still
                    // warns, and a new request goes out.
                    player.Send("wait 5");
                    var screens = player.Send("screens");
                    Assert.Equal(1, connections());
                    Assert.NotNull(Text(screens, "ResultFrame/@bgart/@warning"));
                    Assert.Empty(Rows(screens, "ResultFrame/@bgart/rank/clip/@list"));
                    player.Send("click ResultFrame/option/@rank");
                    Until(player, s => connections() == 2);
                    Assert.DoesNotContain("\"playerId\":\"", Prefs(prefs));
                }
            });
        }
        finally
        {
            listener.Stop();
            lock (held) held.ForEach(c => c.Dispose());
        }
    }
}

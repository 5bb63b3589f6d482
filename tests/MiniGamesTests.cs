using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// CrossStreet, FlappyMan, Swerve, FlyCutter and PassCircle played through the start class under the
/// Unity player stand-in (CUA mode): each is opened from its home-screen item, started, played with
/// finger input (contacts through the player's trigger command) and ended on ResultFrame; then the
/// setting and result screens.
/// </summary>
public class MiniGamesTests
{
    const string Items = "HomePageFrame/clip/viewport/content/@game/GameItemPanel(Clone)";
    const string Frame = "wait 0.0333";

    /// <summary>A fresh saved player in its own PlayerPrefs folder, on the home screen.</summary>
    sealed class Game : IDisposable
    {
        readonly string m_prefs = Directory.CreateTempSubdirectory("garderel-prefs").FullName;
        public readonly GamePlayer player;

        public Game()
        {
            try
            {
                player = new GamePlayer(m_prefs);
                player.CreatePlayer("军");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public List<string> Send(string command) { return player.Send(command); }

        // The game's home-screen item: its screen opens with the tutorial, which closes; the start button starts it.
        public void Open(int item, string frame, string close)
        {
            Send("click " + Items + "[" + item + "]");
            var shown = Send("screens");
            Assert.Contains("screen " + frame, shown);
            Assert.DoesNotContain("screen HomePageFrame", shown);
            Assert.Contains("  button " + frame + "/" + close, shown);
            Send("click " + frame + "/" + close);
            Assert.DoesNotContain("  button " + frame + "/" + close, Send("screens"));
            Send("click " + frame + "/@StartGameBtn");
            Assert.DoesNotContain("  button " + frame + "/@StartGameBtn", Send("screens"));
        }

        public void Tap() { Send("down 360 640"); Send("up 360 640"); }

        public string Text(string path)
        {
            var text = GamePlayer.Text(Send("screens"), path);
            Assert.True(text != null, "no text " + path);
            return text;
        }

        public int Score(string frame) { return int.Parse(Text(frame + "/@score")); }

        // The shown objects under a path with their world x and y.
        public List<(string path, float x, float y)> Tree(string path)
        {
            return Send("tree " + path).Select(l =>
            {
                var open = l.LastIndexOf(" (");
                var xyz = l.Substring(open + 2).TrimEnd(')').Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return (l.Substring(2, open - 2), xyz[0], xyz[1]);
            }).ToList();
        }

        public (float x, float y) At(string path) { var t = Tree(path)[0]; return (t.x, t.y); }

        // Waits (at most 5 s) for ResultFrame and the end of its star animation, then checks the map's name,
        // the score, the title and the stars of the tier the score reaches, and that the game is gone.
        public void Result(string map, int score, string game)
        {
            for (int i = 0; i < 50 && !Send("screens").Contains("screen ResultFrame"); ++i) Send("wait 0.1");
            Send("wait 1.5");
            var shown = Send("screens");
            Assert.DoesNotContain("screen " + game, shown);
            Assert.Equal(score.ToString(), Text("ResultFrame/@result/@score"));
            Assert.Equal(map, Text("ResultFrame/@bgart/@gamename"));
            var row = GamePlayer.Rows("map").First(r => r[1] == map);
            var tier = row[5].Split('|').Count(d => score >= int.Parse(d.Split(',')[0])) - 1;
            var titles = GamePlayer.Rows("messageTip").First(r => r[0] == "20102")[1].Split('|');
            Assert.Equal(titles[tier + 1], Text("ResultFrame/@result/@title"));
            Assert.Equal(tier + 1, Tree("ResultFrame/@result/@stars").Count - 1);
        }

        public void Dispose()
        {
            try
            {
                if (player != null) player.Dispose();
            }
            finally
            {
                Directory.Delete(m_prefs, true);
            }
        }
    }

    [Fact]
    public void CrossStreetDrivesFastWhileHeldAndACrashEndsTheRunOnce()
    {
        using (var game = new Game())
        {
            game.Open(0, "CrossStreetFrame", "@closeUIButton");
            const string car = "CrossStreet/dynamic/Car";
            var start = game.At(car).y;
            game.Send("down 360 640");
            game.Send("wait 1");
            var held = game.At(car).y;
            game.Send("up 360 640");
            game.Send("wait 1");
            var end = game.At(car).y;
            // 10 u/s while held (1 s and the press frame), 0.3 u/s after the release.
            Assert.InRange(start - held, 10f, 10.5f);
            Assert.InRange(held - end, 0.3f, 0.4f);
            var score = Math.Abs((int)end - 9);
            Assert.Equal(score, game.Score("CrossStreetFrame"));
            // Two contacts during the death delay end the run once: one award of the tier's coins.
            game.Send("trigger " + car + " CrossStreet/dynamic/Car_Obstacle1");
            game.Send("trigger " + car + " CrossStreet/dynamic/Car_Obstacle2");
            game.Result("Cross Street", score, "CrossStreet");
            Assert.Equal("10", game.Text("ResultFrame/@currency"));
            Assert.Single(game.player.Log.Split('\n'), l => l.Trim() == "死亡动画");
        }
    }

    [Fact]
    public void FlappyManTapLiftsAPassHighInTheGapScoresOneLowCostsOneATowerEnds()
    {
        using (var game = new Game())
        {
            game.Open(2, "FlappyManFrame", "@closeUIButton");
            const string player = "FlappyMan/dynamic/@player";
            const string towers = "FlappyMan/dynamic/@towers/flappyman_tower";
            // A pass through a tower's gap: +1 when the player is more than 6.39 above the tower, else -1.
            Func<int, float> mark = tower => game.Tree("FlappyMan/dynamic/@towers").Where(t => t.path.EndsWith("/flappyman_tower")).ElementAt(tower).y + 6.39f;
            Func<int, int> pass = tower =>
            {
                var change = game.At(player).y > mark(tower) ? 1 : -1;
                game.Send("trigger " + player + " " + towers + "[" + tower + "]/passCollider");
                return change;
            };
            game.Tap();
            game.Send("wait 0.5");
            var expected = pass(0);
            Assert.Equal(expected, game.Score("FlappyManFrame"));
            // Each tap lifts a hop of about 2 units in its 0.5 s climb, under the scene's top (13); taps climb the
            // player above the next tower's mark.
            do
            {
                var before = game.At(player).y;
                game.Tap();
                game.Send("wait 0.5");
                var top = game.At(player).y;
                Assert.InRange(top - before, 1.3f, 2.3f);
                Assert.True(top < 13, "the hop stays inside the scene");
            } while (game.At(player).y <= mark(1));
            Assert.Equal(1, pass(1));
            expected += 1;
            Assert.Equal(expected, game.Score("FlappyManFrame"));
            game.Send("trigger " + player + " " + towers + "/notPassCollider");
            game.Result("Flappy Man", expected, "FlappyMan");
        }
    }

    [Fact]
    public void SwerveScoresATurnMadeFarEnoughAndStillAliveAfterwardsAndEndsOnAnEdge()
    {
        using (var game = new Game())
        {
            game.Open(7, "SwerveFrame", "@HideCloseBtn");
            game.Tap();
            // 21 u/s along the diagonal: after 0.6 s the first turn distance (10) is passed; a turn right after
            // it is too short.
            game.Send("wait 0.6");
            game.Tap();
            game.Tap();
            game.Send("wait 0.4");
            Assert.Equal(1, game.Score("SwerveFrame"));
            // A turn far enough, but an edge is hit within 0.3 s: no point, and the run ends.
            game.Send("wait 1");
            game.Tap();
            game.Send("trigger Swerve/dynamic/swerve_player Swerve/dynamic/@ways/way");
            game.Send("wait 0.4");
            Assert.Equal(1, game.Score("SwerveFrame"));
            game.Result("Swerve", 1, "Swerve");
        }
    }

    [Fact]
    public void FlyCutterScoresEachBladeThatLandsClearStartsTheNextRoundAndEndsOnABladeNearAnother()
    {
        using (var game = new Game())
        {
            game.Open(3, "FlyCutterFrame", "@closeUIButton");
            game.Send("wait 0.5");
            for (int blade = 1; blade <= 6; ++blade)
            {
                Throw(game, true);
                game.Send("wait 0.6");
                Assert.Equal(blade, game.Score("FlyCutterFrame"));
                Assert.Equal(6 + blade, Angles(game).Count);
                game.Send("wait 0.3");
            }
            // The heads have run out: the circle swaps and the next round has 7 heads and 6 fresh blades.
            game.Send("wait 2");
            Assert.Equal(7, game.Send("screens").Count(l => l == "screen flyCut_head"));
            Assert.Equal(6, Angles(game).Count);
            Throw(game, false);
            game.Result("Fly Cutter", 6, "FlyCutter");
        }
    }

    // A blade lands at the circle's bottom 7 frames after the tap (the circle turns 4 degrees a frame) and
    // touches a blade there within 0.3, 6.9 degrees on the radius 2.5, in world positions. The tap waits for a
    // frame whose landing is clear of every blade by 14 degrees, or on one within 2.5.
    static void Throw(Game game, bool clear)
    {
        var spin = Spin(game) * 7;
        for (int i = 0; i < 90; ++i)
        {
            var off = Angles(game).Min(a => Math.Abs(Wrap(a + spin + 90)));
            if (clear ? off > 14 : off < 2.5)
            {
                game.Tap();
                return;
            }
            game.Send(Frame);
        }
        Assert.Fail("no landing in 3 s");
    }

    // The blades' angles (degrees) around the circle's centre.
    static List<double> Angles(Game game)
    {
        var tree = game.Tree("RotationCircle/Text/TheCircle");
        return tree.Skip(1).Select(b => Math.Atan2(b.y - tree[0].y, b.x - tree[0].x) * 180 / Math.PI).ToList();
    }

    // The circle's turn in one frame (degrees).
    static double Spin(Game game)
    {
        var a = Angles(game)[0];
        game.Send(Frame);
        return Wrap(Angles(game)[0] - a);
    }

    static double Wrap(double a) { return a - 360 * Math.Round(a / 360); }

    [Fact]
    public void PassCircleScoresALandingPastTheBlockRetriesShortOfItAndEndsOnABlock()
    {
        using (var game = new Game())
        {
            game.Open(6, "PassCircleFrame", "@closeUIButton");
            const string player = "PassCircle/dynamic/@player";
            const string scene = "PassCircle/dynamic/passCircleScene";
            var block = game.At(scene + "/block").x;
            game.Send("down 360 640");
            game.Send("wait 0.5");
            game.Send("up 360 640");
            for (int i = 0; i < 60 && game.At(player).x <= block; ++i) game.Send(Frame);
            game.Send("trigger " + player + " " + scene);
            game.Send("wait 1");
            Assert.Equal("1", game.Text("PassCircleFrame/score"));
            // A short throw lands before the new block: no point, the next throw starts where it landed.
            game.Tap();
            var landing = game.At(player).x;
            Assert.True(landing < game.At(scene + "/block").x);
            game.Send("trigger " + player + " " + scene);
            Assert.Equal((landing, -4.11f), game.At(player));
            Assert.Equal("1", game.Text("PassCircleFrame/score"));
            game.Tap();
            game.Send("trigger " + player + " " + scene + "/block");
            game.Result("Pass Circle", 1, "PassCircle");
        }
    }

    [Fact]
    public void SettingPausesCancelResumesLeaveGoesHomeAndResultReplaysOrGoesHomeKeepingTheBest()
    {
        using (var game = new Game())
        {
            const string car = "CrossStreet/dynamic/Car";
            game.Open(0, "CrossStreetFrame", "@closeUIButton");
            game.Send("down 360 640");
            game.Send("click CrossStreetFrame/@setting");
            Assert.Contains("screen SettingFrame", game.Send("screens"));
            var paused = game.At(car).y;
            game.Send("wait 1");
            Assert.Equal(paused, game.At(car).y);
            game.Send("click SettingFrame/option/@cancel");
            game.Send("wait 1");
            Assert.DoesNotContain("screen SettingFrame", game.Send("screens"));
            Assert.True(game.At(car).y < paused - 9, "the car drives on");
            game.Send("up 360 640");
            var best = game.Score("CrossStreetFrame");
            game.Send("trigger " + car + " CrossStreet/dynamic/Car_Obstacle1");
            game.Result("Cross Street", best, "CrossStreet");
            // "yes" replays the same game from the start; a lower score keeps the best.
            game.Send("click ResultFrame/option/@yes");
            Assert.DoesNotContain("screen ResultFrame", game.Send("screens"));
            Assert.Equal(0, game.Score("CrossStreetFrame"));
            Assert.Equal(9, game.At(car).y);
            game.Tap();
            var score = game.Score("CrossStreetFrame");
            game.Send("trigger " + car + " CrossStreet/dynamic/Car_Obstacle1");
            game.Result("Cross Street", score, "CrossStreet");
            Assert.Equal(best.ToString(), game.Text("ResultFrame/@result/@best"));
            game.Send("click ResultFrame/option/@no");
            var home = game.Send("screens");
            Assert.Contains("screen HomePageFrame", home);
            Assert.DoesNotContain("screen ResultFrame", home);
            // "leave" from a game that has not ended goes home: no result comes and the scene is gone.
            game.Open(6, "PassCircleFrame", "@closeUIButton");
            game.Send("click PassCircleFrame/@setting");
            game.Send("click SettingFrame/option/@leave");
            game.Send("wait 2");
            var left = game.Send("screens");
            Assert.Contains("screen HomePageFrame", left);
            Assert.DoesNotContain(left, l => l.StartsWith("screen ResultFrame") || l.StartsWith("screen PassCircle") || l.StartsWith("screen SettingFrame"));
        }
    }
}

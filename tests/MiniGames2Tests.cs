using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using garderel;
using UnityEngine;
using Util;
using Xunit;
using static GamePlayer;

/// <summary>
/// CutTree, TripleJump, ChopMonster, JumpMan and LevelUp, each opened from its home-screen item and played with
/// finger input through the start class under the Unity player stand-in (CUA mode) to its result.
/// </summary>
public class MiniGames2Tests
{
    const string Items = "HomePageFrame/clip/viewport/content/@game/GameItemPanel(Clone)";
    const string Left = "100 600", Right = "620 600";

    // Runs a game session with a new player (named on CreatePlayerFrame) in its own prefs folder.
    static void Play(Action<GamePlayer> play)
    {
        InTempPrefs(prefs =>
        {
            using (var player = new GamePlayer(prefs))
            {
                player.CreatePlayer("明");
                play(player);
            }
        });
    }

    // Clicks the home-screen item of a game (the items follow the map table's rows).
    static void OpenItem(GamePlayer player, string uiFrame)
    {
        player.Send("click " + Items + "[" + Array.FindIndex(Rows("map"), r => r[3] == uiFrame) + "]");
    }

    static void Start(GamePlayer player, string frame, string hintClose)
    {
        OpenItem(player, frame);
        player.Send("click " + frame + "/" + hintClose);
        player.Send("click " + frame + "/@StartGameBtn");
    }

    static void Tap(GamePlayer player, string at)
    {
        player.Send("down " + at);
        player.Send("up " + at);
    }

    static float Y(GamePlayer player, string path)
    {
        var line = player.Send("tree " + path)[0];
        return float.Parse(line.Split('(', ')')[1].Split(',')[1], CultureInfo.InvariantCulture);
    }

    static void AssertResult(GamePlayer player, int score)
    {
        var screens = player.Send("screens");
        Assert.Contains("screen ResultFrame", screens);
        Assert.Equal(score.ToString(), Text(screens, "ResultFrame/@result/@score"));
    }

    [Fact]
    public void CutTreeSafePunchesScoreAndAPunchIntoABranchEndsOnTheResult()
    {
        Play(player =>
        {
            Start(player, "CutTreeFrame", "@HintClickAnyWhereBtn");
            int safe = 0;
            while (true)
            {
                // The stack from the bottom: after a punch the second segment is the bottom.
                var next = player.Send("tree CutTree/dynamic/@start").Skip(1).Where(l => l.Split('/').Length == 4).ElementAt(1);
                var branchLeft = next.Contains("/branch_0 ");
                var branchRight = next.Contains("/branch_1 ");
                if (safe >= 5 && (branchLeft || branchRight))
                {
                    Tap(player, branchLeft ? Left : Right);
                    break;
                }
                Tap(player, branchLeft ? Right : Left);
                Assert.Equal((++safe).ToString(), Text(player.Send("screens"), "CutTreeFrame/@score"));
            }
            Assert.Contains("screen CutTreeFrame", player.Send("screens"));
            player.Send("wait 1.1");
            AssertResult(player, safe);
        });
    }

    [Fact]
    public void TripleJumpUprightLandingsScoreTheJumpsUpToThreeAndATrapEndsTheGame()
    {
        Play(player =>
        {
            const string man = "TripleJump/dynamic/@player", talk = "TripleJump/dynamic/@followCamera";
            Start(player, "TripleJumpFrame", "@HintClickAnyWhereBtn");
            player.Send("rest " + man);
            // The body falls through the blank scene's ground height: at the first frame with a new
            // remark it has landed, and it rests there (standing, so it does not tip over).
            Func<string, string> land = before =>
            {
                player.Send("wait 5");
                for (int frame = 0; frame < 150 && Text(player.Send("screens"), talk) == before; ++frame) player.Send("wait 0.033");
                player.Send("rest " + man);
                return Text(player.Send("screens"), talk);
            };
            Tap(player, Left);
            player.Send("wait 0.3");
            Tap(player, Left);
            Assert.Equal("Two jumps!", land(""));
            Assert.Equal("2", Text(player.Send("screens"), "TripleJumpFrame/@score"));
            // A fourth tap in the air is not a jump.
            Tap(player, Left);
            player.Send("wait 0.3");
            Tap(player, Left);
            player.Send("wait 0.4");
            Tap(player, Left);
            player.Send("wait 1");
            Tap(player, Left);
            Assert.Equal("Three jumps!", land("Two jumps!"));
            Assert.Equal("5", Text(player.Send("screens"), "TripleJumpFrame/@score"));
            // Road is no trap; a trap (one comes into view every 27 to 46 units run) ends the game.
            Func<string, string> road = piece => player.Send("tree TripleJump/dynamic/@start")
                .Select(l => l.Trim().Split(' ')[0]).FirstOrDefault(p => p.Contains(piece));
            player.Send("trigger " + man + " " + road("/tiling_road_base"));
            player.Send("wait 1.1");
            Assert.DoesNotContain("screen ResultFrame", player.Send("screens"));
            for (int wait = 0; wait < 10 && road("/trap_") == null; ++wait) player.Send("wait 0.5");
            player.Send("trigger " + man + " " + road("/trap_"));
            Assert.Contains("screen TripleJumpFrame", player.Send("screens"));
            player.Send("wait 1.1");
            AssertResult(player, 5);
        });
    }

    [Fact]
    public void ChopMonsterApplesAndTheFourthLevelBossScoreAndThreeMissedThrowsEndTheGame()
    {
        Play(player =>
        {
            Start(player, "ChopMonsterFrame", "@closeUIButton");
            int score = 0;
            Action<string> shoot = target =>
            {
                Tap(player, Left);
                Tap(player, Left);
                if (target != null) player.Send("trigger chop " + target);
                player.Send("trigger chop ChopMonster/dynamic/chopMonster_collider");
            };
            Func<int> lostLives = () => player.Send("tree ChopMonsterFrame/@life").Count(l => l.Split('/').Length == 4);
            for (int level = 1; level <= 5; ++level)
            {
                var screens = player.Send("screens");
                Assert.Equal(level.ToString(), Text(screens, "ChopMonsterFrame/passNumPlace/@passNum"));
                Assert.Equal(level == 4, screens.Contains("screen monster_boss"));
                if (level == 5) break;
                if (level == 4)
                {
                    for (int hit = 0; hit < 3; ++hit) shoot("monster_boss");
                    score += 3;
                }
                else
                {
                    int apples = screens.Count(l => l == "screen monster_apple");
                    Assert.InRange(apples, 2, 4);
                    // A killed apple stays (dead) until the next level, so each throw aims at a live one.
                    for (int i = 0; i < apples; ++i)
                        shoot(Enumerable.Range(0, apples).Select(n => "monster_apple[" + n + "]")
                            .First(a => player.Send("tree " + a).Any(l => l.Contains(a + "/apple ("))));
                    score += apples;
                }
                Assert.Equal(score.ToString(), Text(player.Send("screens"), "ChopMonsterFrame/@score"));
                Assert.Equal(0, lostLives());
                player.Send("wait 1.1");
            }
            shoot(null);
            shoot(null);
            Assert.Equal(2, lostLives());
            shoot(null);
            player.Send("wait 1.1");
            AssertResult(player, score);
            // "yes" replays from level 1, which has no bonus apples left from the boss level.
            player.Send("click ResultFrame/option/@yes");
            var replay = player.Send("screens");
            Assert.Equal("1", Text(replay, "ChopMonsterFrame/passNumPlace/@passNum"));
            Assert.InRange(replay.Count(l => l == "screen monster_apple"), 2, 4);
        });
    }

    [Fact]
    public void JumpManJumpsOnlyFromRestHeightScoresAndABearEndsTheGame()
    {
        Play(player =>
        {
            const string man = "JumpMan/@jumpman_player";
            Start(player, "JumpManFrame", "@HintClickAnyWhereBtn");
            // Falling (not at rest): the tap does nothing.
            Tap(player, Left);
            player.Send("wait 0.5");
            Assert.True(Y(player, man) < 0);
            int score = 0;
            for (int jump = 0; jump < 2; ++jump)
            {
                player.Send("rest " + man);
                var before = Y(player, man);
                Tap(player, Left);
                player.Send("wait 0.9");
                player.Send("rest " + man);
                var y = Y(player, man);
                // At the top of a jump of about 4 units, under a wall segment (4.92).
                Assert.InRange(y - before, 3.5f, 4.5f);
                score = (int)(y + 7);
                Assert.Equal(score.ToString(), Text(player.Send("screens"), "JumpManFrame/@score"));
            }
            player.Send("wait 2");
            Assert.Contains("screen bear", player.Send("screens"));
            player.Send("trigger bear " + man);
            player.Send("wait 1.1");
            AssertResult(player, score);
        });
    }

    [Fact]
    public void LevelUpTopHeightRaisesTheLevelAndOutOfCoinsFailsBothSavingCoinsForHome()
    {
        Play(player =>
        {
            const string pop = "HomePageFrame/clip/viewport/content/@specialPop";
            Func<string> passport = () =>
            {
                player.Send("click HomePageFrame/@ShowUI/@playerinfo");
                var text = Text(player.Send("screens"), "HomePageFrame/@passport/@mText");
                player.Send("click HomePageFrame/@passport/@closebtn");
                return text;
            };
            // Under 1000 coins the popup has no enter button; the rank screen's prize gives coins.
            OpenItem(player, "LevelUpFrame");
            Assert.DoesNotContain("  button " + pop + "/@enter", player.Send("screens"));
            player.Send("click " + pop + "/@jump");
            player.Send("click RankHeroFrame/@prise");
            player.Send("click RankHeroFrame/@close");
            var start = passport();

            OpenItem(player, "LevelUpFrame");
            player.Send("click " + pop + "/@enter");
            player.Send("click LevelUpFrame/@StartGameBtn");
            player.Send("slide LevelUpFrame/@costPerSec 1");
            player.Send("down " + Left);
            player.Send("wait 1");
            player.Send("up " + Left);
            Assert.Contains(player.Send("tree LevelUp/dynamic/@start/@player"), l => l.Contains("@player (-5, "));
            // A finger lifted on the slider (its 100 px square sits around the screen's bottom left corner) stops too.
            Func<string> x = () => player.Send("tree LevelUp/dynamic/@start/@player")[0].Split('(', ',')[1];
            player.Send("down " + Right);
            player.Send("up 10 10");
            var released = x();
            player.Send("wait 1");
            Assert.Equal(released, x());
            player.Send("wait 30");
            var screens = player.Send("screens");
            Assert.Equal("400", Text(screens, "LevelUpFrame/@high"));
            Assert.Contains("  button LevelUpFrame/@succeed", screens);
            var coins = Text(screens, "LevelUpFrame/cost/@value");
            player.Send("click LevelUpFrame/@succeed");
            var won = passport();
            Assert.Contains(coins, won);
            Assert.NotEqual(start.Replace("20000", coins), won);

            // Each thundercloud costs 1000 coins: the coins run out and the flight fails.
            OpenItem(player, "LevelUpFrame");
            player.Send("click " + pop + "/@enter");
            player.Send("click LevelUpFrame/@StartGameBtn");
            for (int hit = 0; hit < int.Parse(coins) / 1000 + 1; ++hit)
                player.Send("trigger LevelUp/dynamic/@start/@player LevelUp/dynamic/@start/@traps");
            player.Send("wait 2.1");
            screens = player.Send("screens");
            Assert.Contains("  button LevelUpFrame/@failed", screens);
            var left = Text(screens, "LevelUpFrame/cost/@value");
            Assert.True(int.Parse(left) <= 0);
            player.Send("click LevelUpFrame/@failed");
            Assert.Equal(won.Replace(coins, left), passport());
        });
    }
}

/// <summary>
/// CutTree's stack, built natively (the hot code is referenced as an assembly) on the stand-in's objects, so that
/// its Rate setting can be set.
/// </summary>
[Collection("Util statics")]
public class CutTreeStackTests
{
    [Fact]
    public void ATrunkPastTwoInARowIsForcedToABranch()
    {
        if (Singleton<GameObjPool>.Inst() == null) new GameObjPool();
        // A branch is rolled 1 in 2^31: the forced branches alone shape the stack, two trunks before each.
        var cutTree = new CutTree { Rate = int.MaxValue };
        cutTree.Initialize("CutTree", null);
        try
        {
            var scene = (GameObject)typeof(CutTree).GetField("m_go", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cutTree);
            var start = scene.transform.Find("dynamic/@start");
            var stack = string.Concat(Enumerable.Range(0, start.childCount).Select(i => start.GetChild(i).name.StartsWith("branch_") ? "B" : "T"));
            Assert.Equal("TTBTTBTTBT", stack);
        }
        finally
        {
            cutTree.UnInitialize();
        }
    }
}

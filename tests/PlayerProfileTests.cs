/*
 * Each test drives the game through GamePlayer in a throwaway prefs folder from InTempPrefs and
 * checks the screens' text lines against table rows read by Rows. A second GamePlayer built on the
 * same prefs starts the game again, so whatever it sees is what the first run saved. The
 * create-player test picks a region and family, has a too-long name refused, then finds the
 * created name on home and, after the restart, in the passport. The home test takes the ad reward,
 * restarts, and checks the coins, that the reward stays taken, and that help, an activity and a
 * game item open their screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static GamePlayer;

/// <summary>
/// Creating the player and the home screen's jobs, through the start class under the Unity player
/// stand-in (CUA mode), with the player kept in PlayerPrefs across restarts.
/// </summary>
public class PlayerProfileTests
{
    /// <summary>
    /// Prefix of home's scrolled content; the ad pop-up, passport and ShowUI paths sit outside it
    /// and are written out in full.
    /// </summary>
    const string Home = "HomePageFrame/clip/viewport/content/";

    [Fact]
    public void CreatePlayerKeepsAPickedRegionFamilyAndValidNameAndRefusesATooLongOne()
    {
        // The test uses column 0 of each row as a region name, column 1 as a family name and
        // column 2 as a suggested name.
        var names = Rows("name");
        InTempPrefs(prefs =>
        {
            using (var player = new GamePlayer(prefs))
            {
                const string Create = "CreatePlayerFrame/";
                player.Send("click " + Create + "@addr/@sureText");
                // Index [3] is the fourth cloned item, so the region shown afterwards must be
                // names[3][0], as family item [2] gives names[2][1].
                player.Send("click " + Create + "@nativePlaceChoice/clip/@list/NativePlaceItemPanel(Clone)[3]/@Btn");
                player.Send("click " + Create + "@family/@sureText");
                player.Send("click " + Create + "@familyChoice/clip/@list/FamilyItemPanel(Clone)[2]");
                var picked = player.Send("screens");
                Assert.Equal(names[3][0], Text(picked, Create + "@addr/@sureText"));
                Assert.Equal(names[2][1], Text(picked, Create + "@family/@sureText"));
                // Making a pick closes its choice list, so neither list's clip lines remain.
                Assert.DoesNotContain(picked, l => l.Contains("@nativePlaceChoice/clip") || l.Contains("@familyChoice/clip"));

                // Three characters turn the name red and are refused: the hint and a suggested name.
                player.Send("type " + Create + "@name 小明明");
                Assert.Contains("  color " + Create + "@name/Text = RGBA(1.000, 0.000, 0.000, 1.000)", player.Send("screens"));
                player.Send("click " + Create + "@confirm");
                var refused = player.Send("screens");
                Assert.Contains("screen CreatePlayerFrame", refused);
                // The refused name is replaced by one of the table's suggested names, from
                // whichever row, and the red color line is gone with it.
                Assert.Contains(names, n => refused.Contains("  input " + Create + "@name = " + n[2]));
                Assert.DoesNotContain(refused, l => l.StartsWith("  color " + Create + "@name/Text"));
                player.Send("tree " + Create + "@wrong");

                player.CreatePlayer("小明");
                var home = player.Send("screens");
                Assert.DoesNotContain("screen CreatePlayerFrame", home);
                // Family name and given name are joined with no space; EndsWith leaves room for
                // anything shown before them.
                Assert.EndsWith(names[2][1] + "小明", Text(home, Home + "@thePlayer/dynamic_art_PathManager/pather/@vistroName"));
            }
            // Same prefs, so no player is created again: home comes up at once and the passport
            // must show the name and region saved by the first run.
            using (var player = new GamePlayer(prefs))
            {
                player.Send("click " + Home + "@thePlayer/dynamic_art_PathManager/pather");
                var passport = Text(player.Send("screens"), "HomePageFrame/@passport/@mText");
                Assert.Contains(names[2][1] + "小明", passport);
                Assert.Contains(names[3][0], passport);
            }
        });
    }

    [Fact]
    public void HomeGivesTheAdRewardOnceADayOffersLevelUpByCoinsAndOpensGamesAndActivities()
    {
        // Map rows are read by column 0 as id, 1 as name, 2 as help text and 3 as the screen the
        // game opens; activity rows by 1 as map id and 2 as screen.
        var maps = Rows("map");
        var activities = Rows("activity");
        InTempPrefs(prefs =>
        {
            using (var player = new GamePlayer(prefs))
            {
                player.CreatePlayer("明");
                // The Level Up item is found by its screen name, not a fixed index; its click
                // opens home's special pop-up without an enter button.
                var levelUp = Home + "@game/GameItemPanel(Clone)[" + Array.FindIndex(maps, m => m[3] == "LevelUpFrame") + "]";
                player.Send("click " + levelUp);
                Assert.DoesNotContain("  button " + Home + "@specialPop/@enter", player.Send("screens"));
                player.Send("click " + Home + "@specialPop/@close");

                player.Send("click " + Home + "@advertisingBtn");
                // Taking the ad reward removes its take button.
                player.Send("click HomePageFrame/@advertisingPop/@ddd");
                Assert.DoesNotContain("  button HomePageFrame/@advertisingPop/@ddd", player.Send("screens"));
            }
            using (var player = new GamePlayer(prefs))
            {
                player.Send("click HomePageFrame/@ShowUI/@playerinfo");
                var passport = Text(player.Send("screens"), "HomePageFrame/@passport/@mText");
                var coins = int.Parse(Regex.Match(passport, @"Coins (\d+)").Groups[1].Value);
                Assert.InRange(coins, 500, 4999);
                player.Send("click HomePageFrame/@passport/@closebtn");
                player.Send("click " + Home + "@advertisingBtn");
                // After the restart the take button is still absent, so the taken reward was kept
                // in prefs.
                Assert.DoesNotContain("  button HomePageFrame/@advertisingPop/@ddd", player.Send("screens"));
                player.Send("click HomePageFrame/@advertisingPop/@closebtn");

                player.Send("click " + Home + "@game/GameItemPanel(Clone)[4]/@help");
                Assert.Equal(maps[4][2], Text(player.Send("screens"), "MessageBoxFrame/@desc"));
                player.Send("click MessageBoxFrame/@ok");
                Assert.DoesNotContain("screen MessageBoxFrame", player.Send("screens"));

                // The second activity's screen shows its map's season; its close goes home.
                player.Send("click " + Home + "@activity/ActivityItemPanel(Clone)[1]");
                var season = player.Send("screens");
                Assert.Contains("screen " + activities[1][2], season);
                // The rank title holds the name of the map whose id equals the activity's column
                // 1.
                Assert.Contains(maps.Single(m => m[0] == activities[1][1])[1], Text(season, activities[1][2] + "/@rankTitle"));
                player.Send("click " + activities[1][2] + "/@close");

                // Game item 1 replaces home with the screen named in its map row's column 3.
                player.Send("click " + Home + "@game/GameItemPanel(Clone)[1]");
                var game = player.Send("screens");
                Assert.Contains("screen " + maps[1][3], game);
                Assert.DoesNotContain("screen HomePageFrame", game);
            }
        });
    }
}

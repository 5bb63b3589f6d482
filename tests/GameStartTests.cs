/*
 * Starts the game twice on the same PlayerPrefs folder. The first run must ask for a name; the
 * second must skip that and show the saved name with one home item per map and activity row.
 */
using System.Linq;
using Xunit;
using static GamePlayer;

/// <summary>
/// The game started by its start class under the Unity player stand-in, the hot code run by the
/// interpreter (CUA mode).
/// </summary>
public class GameStartTests
{
    [Fact]
    public void FirstStartAsksForANameAndTheNextShowsHomeWithTheMaps()
    {
        InTempPrefs(prefs =>
        {
            // Disposing ends the process, so the second run below starts from what was saved to
            // prefs.
            using (var player = new GamePlayer(prefs))
            {
                var first = player.Send("screens");
                Assert.Contains("screen HomePageFrame", first);
                Assert.Contains("screen CreatePlayerFrame", first);
                player.CreatePlayer("明");
                Assert.DoesNotContain("screen CreatePlayerFrame", player.Send("screens"));
            }
            using (var player = new GamePlayer(prefs))
            {
                var home = player.Send("screens");
                Assert.DoesNotContain("screen CreatePlayerFrame", home);
                Assert.Contains(home, l => l.StartsWith("  text HomePageFrame/") && l.EndsWith("明"));
                // Home builds one game button per row of the shipped map table, so adding a row
                // changes this count.
                Assert.Equal(Rows("map").Length, home.Count(l => l == "  button HomePageFrame/clip/viewport/content/@game/GameItemPanel(Clone)"));
                Assert.Equal(Rows("activity").Length, home.Count(l => l == "  button HomePageFrame/clip/viewport/content/@activity/ActivityItemPanel(Clone)"));
            }
        });
    }
}

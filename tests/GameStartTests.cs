using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The game started by its start class under the Unity player stand-in, the hot code run by the
/// interpreter (CUA mode).
/// </summary>
public class GameStartTests
{
    static int Rows(string table) => File.ReadAllLines(Path.Combine(GamePlayer.RepoRoot(), "001_garderel", "data", table + ".txt")).Count(l => l.Trim().Length > 0) - 1;

    [Fact]
    public void FirstStartAsksForANameAndTheNextShowsHomeWithTheMaps()
    {
        var prefs = Directory.CreateTempSubdirectory("garderel-prefs").FullName;
        try
        {
            using (var player = new GamePlayer(prefs))
            {
                var first = player.Send("screens");
                Assert.Contains("screen HomePageFrame", first);
                Assert.Contains("screen CreatePlayerFrame", first);
                player.Send("type CreatePlayerFrame/@name 明");
                player.Send("click CreatePlayerFrame/@confirm");
                Assert.DoesNotContain("screen CreatePlayerFrame", player.Send("screens"));
            }
            using (var player = new GamePlayer(prefs))
            {
                var home = player.Send("screens");
                Assert.DoesNotContain("screen CreatePlayerFrame", home);
                Assert.Contains(home, l => l.StartsWith("  text HomePageFrame/") && l.EndsWith("明"));
                Assert.Equal(Rows("map"), home.Count(l => l == "  button HomePageFrame/clip/viewport/content/@game/GameItemPanel(Clone)"));
                Assert.Equal(Rows("activity"), home.Count(l => l == "  button HomePageFrame/clip/viewport/content/@activity/ActivityItemPanel(Clone)"));
                Assert.DoesNotContain("[Fatal]", player.Log);
            }
        }
        finally
        {
            Directory.Delete(prefs, true);
        }
    }
}

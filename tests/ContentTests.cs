/*
 * Replays every shipped level on a new player: normal ids 1 to 100 and extra ids 1 to 50. For each
 * level it checks that every stored path is stepCounts moves long. It then swipes only the first
 * path, requiring the level to be playing before each move and cleared after the last, so a path
 * that clears early or never clears fails.
 */
using System.Linq;
using Xunit;

public class ContentTests
{
    static readonly string[] directions = { "up", "down", "left", "right" };

    static string Swipe(char move)
    {
        // U, D, L and R map to the host's swipe names; any other letter gives index -1 and throws.
        return directions["UDLR".IndexOf(move)];
    }

    [Fact]
    public void EveryLevelIsClearedByItsStoredPathOnItsLastMove()
    {
        foreach (bool normal in new[] { true, false })
        {
            for (int id = 1; id <= (normal ? 100 : 50); id++)
            {
                Play.NewPlayer();
                PublicInfo.IsNormalLevel = normal;
                Level.level.Id = id;
                ExtraLevel.level.Id = id;
                int steps = normal ? Level.level.stepCounts : ExtraLevel.level.stepCounts;
                string[] paths = normal ? Level.level.stepPath : ExtraLevel.level.stepPath;
                string level = (normal ? "level " : "extra level ") + id;
                Assert.True(paths.All(path => path.Length == steps), level + ": a path is not stepCounts long");

                Host host = Play.Scene("game");
                GameManager manager = (GameManager)host.Manager;
                for (int move = 0; move < steps; move++)
                {
                    Assert.True(manager.State == GameState.Playing, level + ": cleared before move " + (move + 1));
                    host.Swipe(Swipe(paths[0][move]));
                }
                Assert.True(manager.State == GameState.Clear, level + ": not cleared by its path");
            }
        }
    }
}

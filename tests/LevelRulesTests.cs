/*
 * Plays short move sequences on chosen levels and reads single cells back through Play.Cell. Each
 * three-character cell shows a tile number, a cell token or both, e.g. "1▼" for a 1 on a down
 * one-way cell. The first tests cover one-way, sticky, stop-point and wall cells, merging, undo
 * and each operator. The last ones cover swipes that move nothing, hint replay, progress and
 * best-step records in the prefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The move rules and the progress rules the level scene's jobs rest on, on shipped levels that
/// hold each case.
/// </summary>
public class LevelRulesTests
{
    [Fact]
    public void OneWayCellTakesAndLetsGoOfATileInItsOwnDirectionOnly()
    {
        Play.NewPlayer();
        Host host = Play.Game(35);
        // On level 35 a left swipe does not move the 1 at row 1, column 5 onto the ▼ cell beside
        // it.
        host.Swipe("left");
        Assert.Equal("1", Play.Cell(host, 1, 5));
        Assert.Equal("▼", Play.Cell(host, 1, 4));

        host = Play.Game(38);
        Play.Moves(host, "RD");
        // Moving down, the tile enters the ▼ cell at (4, 5); a left swipe cannot take it out, but
        // a down swipe can.
        Assert.Equal("1▼", Play.Cell(host, 4, 5));
        host.Swipe("left");
        Assert.Equal("1▼", Play.Cell(host, 4, 5));
        host.Swipe("down");
        Assert.Equal("▼", Play.Cell(host, 4, 5));
        Assert.Equal("1", Play.Cell(host, 5, 5));
    }

    [Fact]
    public void StickyCellKeepsItsTile()
    {
        Play.NewPlayer();
        Host host = Play.Game(44);
        Play.Moves(host, "RD");
        // The 1 on the * cell at (3, 5) stays there after up and left.
        Assert.Equal("1*", Play.Cell(host, 3, 5));

        Play.Moves(host, "UL");
        Assert.Equal("1*", Play.Cell(host, 3, 5));
    }

    [Fact]
    public void StopPointStopsATileForOneMoveAndWallsStopTiles()
    {
        Play.NewPlayer();
        Host host = Play.Game(53);
        host.Swipe("down");
        // The down swipe stops ‖ on the stop point o at (3, 1) and the 1 above the wall at (3, 5).
        // The next left swipe frees ‖ to (3, 0) and leaves o empty.
        Assert.Equal("‖o", Play.Cell(host, 3, 1));
        Assert.Equal("1", Play.Cell(host, 2, 5));
        Assert.Equal("#", Play.Cell(host, 3, 5));

        host.Swipe("left");
        Assert.Equal("‖", Play.Cell(host, 3, 0));
        Assert.Equal("o", Play.Cell(host, 3, 1));
    }

    [Fact]
    public void TwoOnesMergeIntoATwoAndUndoSplitsThem()
    {
        Play.NewPlayer();
        Host host = Play.Game(11);
        host.Swipe("down");
        Assert.Equal("2", Play.Cell(host, 5, 0));

        // One undo restores the whole blueprint, including both 1s.
        host.Click("UndoButton");
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
    }

    [Fact]
    public void UndoBringsEliminatedTilesBack()
    {
        Play.NewPlayer();
        // BoardAfter plays L on its own fresh load, giving the board to compare against after LD
        // and one undo; the step counter then reads 1.
        List<string> afterFirstMove = Play.BoardAfter(22, "L");
        Host host = Play.Game(22);
        Play.Moves(host, "LD");
        Assert.NotEqual(afterFirstMove, host.Board());

        host.Click("UndoButton");
        Assert.Equal(afterFirstMove, host.Board());
        Assert.Equal("1", Play.Text("StepCounter"));
    }

    [Theory]
    [InlineData(1, ">")]
    [InlineData(3, "<")]
    [InlineData(15, "=")]
    [InlineData(5, "∧")]
    [InlineData(6, "∨")]
    [InlineData(16, "‖")]
    public void OperatorEliminatesItsTriple(int id, string token)
    {
        Play.NewPlayer();
        Level.level.Id = id;
        string path = Level.level.stepPath[0];
        Host host = Play.Game(id);
        // All but the last move of the level's first path bring the operator onto the board. The
        // last move eliminates its triple, leaving all 36 cells empty (new int[6, 6] is all zeros)
        // and the level cleared.
        Play.Moves(host, path.Substring(0, path.Length - 1));
        Assert.Contains(token, string.Concat(host.Board()));

        Play.Moves(host, path.Substring(path.Length - 1));
        Assert.Equal(Play.Board(new int[6, 6]), host.Board());
        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
    }

    [Fact]
    public void SwipeThatMovesNothingCountsNothing()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        host.Swipe("up");
        List<string> board = host.Board();

        // The second up swipe changes nothing: the counter stays 1, and one undo reaches the
        // blueprint, so the swipe left no undo step.
        host.Swipe("up");

        Assert.Equal(board, host.Board());
        Assert.Equal("1", Play.Text("StepCounter"));
        host.Click("UndoButton");
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
    }

    [Fact]
    public void SwipesAreIgnoredWhileAHintReplays()
    {
        Play.NewPlayer();
        // With level_3_UHS at 2, the run button replays the hint; the swipe sent meanwhile is
        // dropped, so the level clears with the counter at 2.
        PlayerPrefs.SetInt("level_3_UHS", 2);
        Host host = Play.Game(3);

        GameObject.Find("RunButton").GetComponent<Button>().onClick.Invoke();
        host.Swipe("up");

        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        Assert.Equal("2", Play.Text("StepCounter"));
    }

    [Fact]
    public void ProgressAdvancesOnlyFromTheFrontierLevel()
    {
        Play.NewPlayer();
        PlayerPrefs.SetInt("CurrentProgressLevel", 2);
        // Progress is 2, so clearing level 1 leaves it there. NextButtonOnPopUI moves to level 2,
        // whose path (Level.level now points to it) advances progress to 3.
        Host host = Play.Game(1);
        Play.Moves(host, Level.level.stepPath[0]);
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentProgressLevel"));

        host.Click("NextButtonOnPopUI");
        Play.Moves(host, Level.level.stepPath[0]);
        Assert.Equal(3, PlayerPrefs.GetInt("CurrentProgressLevel"));
    }

    [Fact]
    public void ClearInMoreStepsKeepsTheBestAndMissesTheGoal()
    {
        Play.NewPlayer();
        PlayerPrefs.SetInt("level_3_BS", 2);
        Host host = Play.Game(3);

        // Three moves against a saved level_3_BS of 2: the level clears, the saved 2 and its text
        // stay, and a clear is recorded while the goal stays 0.
        Play.Moves(host, "DUL");

        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        Assert.Equal(2, PlayerPrefs.GetInt("level_3_BS"));
        Assert.Equal("2", Play.Text("BestStepCounter"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level_3_Clear"));
        Assert.Equal(0, PlayerPrefs.GetInt("Level_3_Goal"));
        Assert.Equal("Idle", Play.State("AchieveGoalImage"));
        Assert.Equal("ImageIdle", Play.State("GoalFrameImage"));
    }
}

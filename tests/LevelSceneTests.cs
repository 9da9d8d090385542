using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The level scene's jobs, played through the example host on shipped levels.
/// </summary>
public class LevelSceneTests
{
    [Fact]
    public void SwipeSlidesTilesAndCountsAStep()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        List<string> before = host.Board();

        host.Swipe("up");

        Assert.NotEqual(before, host.Board());
        Assert.Equal("1", Play.Text("StepCounter"));
        Assert.True(Play.Enabled("UndoButton"));
        Assert.Equal(GameState.Playing, ((GameManager)host.Manager).State);
    }

    [Fact]
    public void UndoBringsBackTheBoardBeforeTheLastMove()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        host.Swipe("up");

        host.Click("UndoButton");

        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        Assert.Equal("0", Play.Text("StepCounter"));
        // With no move left to undo, the button turns off.
        Assert.False(Play.Enabled("UndoButton"));
    }

    [Fact]
    public void RestartGeneratesTheLevelAgain()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        Play.Moves(host, "U");

        host.Click("RestartButton");

        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        Assert.Equal("0", Play.Text("StepCounter"));
    }

    [Fact]
    public void PreviousAndNextLevelButtons()
    {
        Play.NewPlayer();
        Host host = Play.Game(1);
        // Level 1 has no previous level and is not yet cleared, so neither button shows.
        Assert.Null(GameObject.Find("PreviousLevelButton"));
        Assert.Null(GameObject.Find("NextLevelButton"));

        Play.Moves(host, Level.level.stepPath[0]);
        // The clear panel keeps the level buttons from being clicked, so it is closed first.
        host.Click("RestartButtonOnPopUI");
        host.Click("NextLevelButton");

        Assert.Equal(2, Level.level.Id);
        Assert.Equal("Level 2", Play.Text("LevelTitleText"));
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        // Level 2 is not cleared yet, so there is no next button.
        Assert.Null(GameObject.Find("NextLevelButton"));

        host.Click("PreviousLevelButton");

        Assert.Equal(1, Level.level.Id);
        // Level 1 is cleared, so the next button comes back, and level 1 still has no previous
        // one.
        Assert.NotNull(GameObject.Find("NextLevelButton"));
        Assert.Null(GameObject.Find("PreviousLevelButton"));
    }

    [Fact]
    public void ClearingALevelSavesItAndShowsTheClearPanel()
    {
        Play.NewPlayer();
        PlayerPrefs.SetInt("AudioListenerVolume", 1);
        // Level 3 is the frontier, so clearing it moves progress on to 4.
        PlayerPrefs.SetInt("CurrentProgressLevel", 3);
        Host host = Play.Game(3);

        // "DL" clears in 2 moves, so the best steps and the unlocked hint steps are both saved as
        // 2.
        List<string> report = Play.Moves(host, "DL");

        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        Assert.Equal(1, PlayerPrefs.GetInt("Level_3_Clear"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level_3_Goal"));
        Assert.Equal(2, PlayerPrefs.GetInt("level_3_BS"));
        Assert.Equal(2, PlayerPrefs.GetInt("level_3_UHS"));
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentProgressLevel"));
        Assert.Equal("2", Play.Text("BestStepCounter"));
        Assert.Equal("Idle", Play.State("ClearPanel"));
        Assert.Equal("ImageIdle", Play.State("AchieveClearImage"));
        Assert.Equal("Idle", Play.State("ClearFrameImage"));
        Assert.Equal("ImageIdle", Play.State("AchieveGoalImage"));
        Assert.Equal("ImageIdle", Play.State("UnlockedStepsText"));
        Assert.True(Play.Enabled("NextButtonOnPopUI"));
        Assert.NotNull(GameObject.Find("NextLevelButton"));
        Assert.Contains("sound Clear", report);
        Assert.Contains("sound Achieve1", report);
        Assert.Contains("sound Achieve2", report);
        Assert.Contains("event level_complete level=3", report);
    }

    [Fact]
    public void ClearPanelButtons()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        Play.Moves(host, "DL");

        host.Click("RestartButtonOnPopUI");
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        Assert.Equal("OutIdle", Play.State("ClearPanel"));

        // One move first, so the restart below starts from a changed board.
        Play.Moves(host, "U");
        host.Click("RestartButton");
        // A clear in 3 moves, one more than the best of 2.
        Play.Moves(host, "DUL");
        host.Click("RunButtonOnPopUI");
        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        // The counter reads 2, not 3, so the run starts from a fresh board and plays the 2
        // unlocked steps.
        Assert.Equal("2", Play.Text("StepCounter"));

        host.Click("NextButtonOnPopUI");
        Assert.Equal(4, Level.level.Id);
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        Assert.Equal(GameState.Playing, ((GameManager)host.Manager).State);
    }

    [Fact]
    public void ButtonsUnderTheRaisedAirWallAreNotTaken()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        Play.Moves(host, "DL");

        // While the clear panel is up, the click reaches nothing and the game stays cleared.
        Assert.Equal(new List<string> { "click UndoButton: not taken" }, host.Click("UndoButton"));
        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
    }

    [Fact]
    public void LastLevelShowsTheAllLevelsAndAllGoalsPanelsOnce()
    {
        Play.NewPlayer();
        // Goals are set on levels 1 to 99 only; clearing level 100 by its path earns the last one.
        for (int i = 1; i < 100; i++)
        {
            PlayerPrefs.SetInt(string.Format("Level_{0}_Goal", i), 1);
        }
        Host host = Play.Game(100);
        Play.Moves(host, Level.level.stepPath[0]);

        Assert.Equal("Idle", Play.State("AllLevelsClearPanel"));
        Assert.Equal("OutIdle", Play.State("AllGoalsAchievePanel"));
        // Restart stays off until both panels have been closed, one after the other.
        Assert.False(Play.Enabled("RestartButtonOnPopUI"));
        Assert.Null(GameObject.Find("NextButtonOnPopUI"));

        host.Click("CloseAllLevelsClearButton");
        Assert.Equal("OutIdle", Play.State("AllLevelsClearPanel"));
        Assert.Equal("Idle", Play.State("AllGoalsAchievePanel"));

        host.Click("CloseAllGoalsAchieveButton");
        Assert.Equal("OutIdle", Play.State("AllGoalsAchievePanel"));
        Assert.True(Play.Enabled("RestartButtonOnPopUI"));

        host.Click("RestartButtonOnPopUI");
        // A second clear of the last level must show neither panel again.
        Play.Moves(host, Level.level.stepPath[0]);
        Assert.Equal("OutIdle", Play.State("AllLevelsClearPanel"));
        Assert.Equal("OutIdle", Play.State("AllGoalsAchievePanel"));
        Assert.True(Play.Enabled("RestartButtonOnPopUI"));
    }

    [Fact]
    public void HintSpendsAPointAndPlaysTheUnlockedSteps()
    {
        Play.NewPlayer();
        List<string> afterFirstStep = Play.BoardAfter(3, "D");
        PlayerPrefs.SetInt("PlayerHintPoints", 3);
        Host host = Play.Game(3);

        // From a fresh board: all unlocked steps.
        host.Click("HintNextStepButton");
        Assert.Equal(afterFirstStep, host.Board());
        Assert.Equal("1", Play.Text("UnlockHintStep"));
        Assert.Equal("2", Play.Text("HintPointsNumberText"));
        // Three points less the one spent leaves 2, in the text and in the saved value.
        Assert.Equal(2, PlayerPrefs.GetInt("PlayerHintPoints"));

        // The moves so far follow the path: only the next move.
        host.Click("HintNextStepButton");
        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        Assert.Equal("2", Play.Text("StepCounter"));
        // With the level cleared, the hint button turns off.
        Assert.False(Play.Enabled("HintNextStepButton"));
    }

    [Fact]
    public void HintOffThePathRestartsAndReplays()
    {
        Play.NewPlayer();
        // The Id is set first so that stepPath is level 4's.
        Level.level.Id = 4;
        List<string> afterFirstStep = Play.BoardAfter(4, Level.level.stepPath[0].Substring(0, 1));
        PlayerPrefs.SetInt("PlayerHintPoints", 1);
        Host host = Play.Game(4);
        // The first move is the opposite of the path's first move, so the board is off the path.
        Play.Moves(host, Level.level.stepPath[0][0] == 'U' ? "D" : "U");

        host.Click("HintNextStepButton");

        Assert.Equal(afterFirstStep, host.Board());
        // The hint restarts the level and replays the one unlocked step, so the counter reads 1.
        Assert.Equal("1", Play.Text("StepCounter"));
    }

    [Fact]
    public void HintWithNoPointsOpensTheStore()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        List<string> before = host.Board();

        // With no points, the hint opens the store and spends nothing.
        host.Click("HintNextStepButton");

        Assert.Equal("Idle", Play.State("StorePanel"));
        Assert.Equal("You have 0 hint points", Play.Text("PlayerHintPointsText"));
        Assert.Equal("Unavaliable", Play.Text("PriceOf20HintPointsText"));
        Assert.NotNull(GameObject.Find("AirWallPanel"));
        Assert.Equal("0", Play.Text("UnlockHintStep"));

        // The raised store blocks swipes, so the board stays unchanged.
        host.Swipe("down");
        Assert.Equal(before, host.Board());
    }

    [Fact]
    public void RunButtonReplaysTheUnlockedSteps()
    {
        Play.NewPlayer();
        // Both steps of level 3 are unlocked, so the run alone clears it in 2 steps.
        PlayerPrefs.SetInt("level_3_UHS", 2);
        Host host = Play.Game(3);

        host.Click("RunButton");

        Assert.Equal(GameState.Clear, ((GameManager)host.Manager).State);
        Assert.Equal("2", Play.Text("StepCounter"));
    }

    [Fact]
    public void StoreInTheLevelSceneGivesAdPointsAndSellsOnlyWhenPaid()
    {
        Play.NewPlayer();
        Host host = Play.Game(3);
        host.Click("HintNextStepButton");

        host.Click("WatchAdButton");
        // A new player's points are spent to 0, so the ad gives 0 + 5 = 5.
        Assert.Equal("5", Play.Text("HintPointsNumberText"));
        Assert.Equal("You received 5 hint points!", Play.Text("ReceiveMessageText"));
        Assert.Equal("ShowMessage", Play.State("ReceivePanel"));

        host.Click("Buy20Button");
        // The unpaid purchase leaves the points at 5.
        Assert.Equal("5", Play.Text("HintPointsNumberText"));
        Assert.Equal(5, PlayerPrefs.GetInt("PlayerHintPoints"));
        Assert.Equal("OutIdle", Play.State("ReceivePanel"));

        StoreStandIn.PayPurchases(true);
        host.Click("Buy50Button");
        // A paid purchase gives 5 + 50 = 55.
        Assert.Equal("55", Play.Text("HintPointsNumberText"));
        Assert.Equal("You received 50 hint points!", Play.Text("ReceiveMessageText"));

        host.Click("CloseStoreButton");
        Assert.Equal("OutIdle", Play.State("StorePanel"));
        // Closing the store lets swipes through again, and the next one counts as a step.
        Assert.False(PublicInfo.DisableSwipeTiles);
        host.Swipe("down");
        Assert.Equal("1", Play.Text("StepCounter"));
    }
}

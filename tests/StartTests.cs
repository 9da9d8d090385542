/*
 * Checks how each scene starts for a new player: the cover's first-start demo row and its report,
 * the level and tutorial boards on their blueprints, and the refusal of an extra level without a
 * licence.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void CoverFirstStartPlaysTheDemoRowThenShowsTheMenu()
    {
        Play.NewPlayer();
        Host host = new Host();
        List<string> report = host.Load("cover");

        CoverManager cover = (CoverManager)host.Manager;
        Assert.Equal(GameState.Clear, cover.State);
        // The report opens with an empty board row: six "." tokens, each padded to three
        // characters.
        Assert.Equal("  .  .  .  .  .  .", report[0]);
        Assert.Contains("MainPanel.state = Idle", report);
        Assert.Contains("TitleText.state = Idle", report);
        Assert.Contains("ClearChallengeTotalRatioText.state = Idle", report);
        Assert.Contains("ClearChallengeTotalRatioText.text = 0/0/100", report);
        // The demo's sounds and the banner ad come in this order, and the first start clears
        // FirstLoadCover.
        Assert.Equal(new[] { "sound Merge", "sound Eliminate", "ad banner", "sound Theme" },
                     report.FindAll(line => line == "sound Merge" || line == "sound Eliminate" || line.StartsWith("ad") || line == "sound Theme"));
        Assert.False(PublicInfo.FirstLoadCover);

        // Tiles that take longer to appear than the pause before the second move: the move still
        // waits for the whole row, so the row clears.
        PublicInfo.FirstLoadCover = true;
        // The scene is rebuilt and driven by hand so that waitBetweenGenerateTile can be set
        // before Load. Frames run until the loop is idle or the host's per-command time cap is
        // reached.
        EngineLoop.Reset();
        cover = Scenes.BuildCoverScene();
        cover.waitBetweenGenerateTile = 1f;
        EngineLoop.Load();
        while (EngineLoop.Busy && Time.time < Host.MaxSecondsPerCommand)
        {
            EngineLoop.Frame();
        }
        Assert.Equal(GameState.Clear, cover.State);
        Assert.False(PublicInfo.FirstLoadCover);
    }

    [Fact]
    public void LevelSceneStartsOnItsLevel()
    {
        Play.NewPlayer();
        Host host = Play.Scene("game");

        Assert.Equal(GameState.Playing, ((GameManager)host.Manager).State);
        Assert.Equal(Play.Board(Level.level.BluePrint), host.Board());
        Assert.Equal("Level 1", GameObject.Find("LevelTitleText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(Level.level.stepCounts.ToString(), GameObject.Find("ChallengeStepsNumberText").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void TutorialStartsOnItsPage()
    {
        Play.NewPlayer();
        Host host = new Host();
        List<string> report = host.Load("tutorial");

        Assert.Equal(GameState.Playing, ((TutorialManager)host.Manager).State);
        Assert.Equal(Play.Board(Tutorial.tutorial.BluePrint), host.Board());
        Assert.Contains("event tutorial_begin", report);
    }

    [Fact]
    public void ExtraLevelsStartOnlyForALicensedPlayer()
    {
        Play.NewPlayer();
        string prefs = System.IO.Path.GetTempFileName();
        // With no licence in the new prefs file, the program exits with 1 and leaves IsNormalLevel
        // true.
        Assert.Equal(1, Program.Main(new[] { "--prefs", prefs, "game", "extra", "1" }));
        Assert.True(PublicInfo.IsNormalLevel);
        System.IO.File.Delete(prefs);
    }
}

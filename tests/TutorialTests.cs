/*
 * Loads tutorial pages through Page, which sets Tutorial.tutorial.Id before loading the scene. The
 * tests check that swipes follow the level rules and that a merge or an elimination regenerates
 * the lesson. They also check that the page buttons lead through the goal and tools pages and
 * back, that the begin and complete events go out once, and that text sizes follow language and
 * screen.
 */
using System.Collections.Generic;
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial scene's jobs and the rules they rest on, through the example host.
/// </summary>
public class TutorialTests
{
    static Host Page(int id)
    {
        Tutorial.tutorial.Id = id;
        return Play.Scene("tutorial");
    }

    [Fact]
    public void SwipesFollowTheLevelRules()
    {
        Play.NewPlayer();
        Host host = Page(8);

        host.Swipe("right");

        // On page 8 a right swipe brings the 1 onto the stop point at (2, 2) without ending the
        // page.
        Assert.Equal("1o", Play.Cell(host, 2, 2));
        Assert.Equal(GameState.Playing, ((TutorialManager)host.Manager).State);
    }

    [Fact]
    public void LessonIsGeneratedAgainAfterAMergeOrAnEliminationOnly()
    {
        Play.NewPlayer();
        PlayerPrefs.SetInt("AudioListenerVolume", 1);
        Host host = Page(1);

        // A merge on page 1 and an elimination on page 2 each put the page back on its blueprint.
        // Page 8's move does neither, so the board stays changed even after two seconds.
        List<string> report = host.Swipe("left");
        Assert.Contains("sound Merge", report);
        Assert.Equal(Play.Board(Tutorial.tutorial.BluePrint), host.Board());

        host = Page(2);
        report = host.Swipe("left");
        Assert.Contains("sound Eliminate", report);
        Assert.Equal(Play.Board(Tutorial.tutorial.BluePrint), host.Board());

        host = Page(8);
        host.Swipe("right");
        host.Wait(2f);
        Assert.NotEqual(Play.Board(Tutorial.tutorial.BluePrint), host.Board());
    }

    [Fact]
    public void PagesGoForwardToTheGoalAndToolsPagesAndBack()
    {
        Play.NewPlayer();
        Host host = Page(1);

        host.Click("NextPageButton");
        Assert.Equal(2, Tutorial.tutorial.Id);
        Assert.Equal("Less than", Play.Text("TutorialTitleText"));
        Assert.Equal(Play.Board(Tutorial.tutorial.BluePrint), host.Board());
        Assert.NotNull(GameObject.Find("PreviousPageButton"));

        // From page 9, Next opens the goal page: the main field slides out and swipes are
        // disabled. Next again opens the tools page, which has no Next button, and sends the
        // complete event.
        host = Page(9);
        host.Click("NextPageButton");
        Assert.Equal("Idle", Play.State("GoalTutorial"));
        Assert.Equal("OutIdle", Play.State("MainField"));
        Assert.True(PublicInfo.DisableSwipeTiles);

        List<string> report = host.Click("NextPageButton");
        Assert.Equal("Idle", Play.State("ToolsTutorial"));
        Assert.Null(GameObject.Find("NextPageButton"));
        Assert.Contains("event tutorial_complete", report);

        // Two Previous clicks go back to page 9 and re-enable swipes, so an up swipe moves tiles
        // again.
        host.Click("PreviousPageButton");
        host.Click("PreviousPageButton");
        Assert.Equal(9, Tutorial.tutorial.Id);
        Assert.Equal("Idle", Play.State("MainField"));
        Assert.False(PublicInfo.DisableSwipeTiles);
        host.Swipe("up");
        Assert.NotEqual(Play.Board(Tutorial.tutorial.BluePrint), host.Board());
    }

    [Fact]
    public void BeginAndCompleteEventsAreSentOncePerInstall()
    {
        Play.NewPlayer();
        Assert.Contains("event tutorial_begin", new Host().Load("tutorial"));
        // A second load sends no begin event, and a second completion sends no complete event.
        Assert.DoesNotContain("event tutorial_begin", new Host().Load("tutorial"));

        Host host = Page(9);
        host.Click("NextPageButton");
        Assert.Contains("event tutorial_complete", host.Click("NextPageButton"));
        host.Click("PreviousPageButton");
        Assert.DoesNotContain("event tutorial_complete", host.Click("NextPageButton"));
    }

    /// <summary>
    /// English on 1536x2048 gives 32/32/35, while 1080x1920 and 1080x2340 both give 35/30/35; the
    /// hint value is the minimum best-fit size.
    /// </summary>
    [Theory]
    [InlineData("English", 1080, 1920, 35, 30, 35)]
    [InlineData("English", 1536, 2048, 32, 32, 35)]
    [InlineData("English", 1080, 2340, 35, 30, 35)]
    [InlineData("Traditional Chinese", 1080, 1920, 40, 36, 40)]
    [InlineData("Japanese", 1080, 1920, 14, 30, 32)]
    [InlineData("German", 1080, 1920, 14, 28, 28)]
    public void TextSizesFollowLanguageAndScreen(string language, int width, int height, int description, int goal, int hint)
    {
        Play.NewPlayer();
        LeanLocalization.CurrentLanguage = language;
        Screen.width = width;
        Screen.height = height;
        Page(1);

        Assert.Equal(description, GameObject.Find("TutorialDescriptionText").GetComponent<Text>().fontSize);
        Assert.Equal(goal, GameObject.Find("GoalDescriptionText").GetComponent<Text>().fontSize);
        Assert.Equal(hint, GameObject.Find("HintDescriptionText").GetComponent<Text>().resizeTextMinSize);
    }

    [Fact]
    public void PageChangeIsIgnoredWhileTheBoardIsNotPlaying()
    {
        Play.NewPlayer();
        Host host = Page(3);
        TutorialManager manager = (TutorialManager)host.Manager;

        // Move takes the board out of Playing, so the Next listener fired meanwhile is ignored.
        // Running the frames afterwards still leaves page 3, so nothing was queued.
        manager.Move(MoveDriection.Left);
        GameObject.Find("NextPageButton").GetComponent<Button>().onClick.Invoke();

        Assert.Equal(3, Tutorial.tutorial.Id);
        host.Run();
        Assert.Equal(3, Tutorial.tutorial.Id);
    }
}

/*
 * Drives the cover scene through the host and checks what each button does: the demo-free later
 * start, the saved stats, the sound toggle, the settings panels, the hint-point store, the
 * extra-pack purchase, restore and unlock by goals, and the social and rating links. Every test
 * begins with Play.NewPlayer and loads the cover through Cover. StoreStandIn.PayPurchases(true)
 * makes purchases succeed, and StoreStandIn.Own marks a product as already bought before the scene
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The cover scene's jobs and the store and licence rules they rest on, through the example host.
/// </summary>
public class CoverTests
{
    /// <summary>
    /// A later start of the cover in the same run, which skips the demo row.
    /// </summary>
    static Host Cover()
    {
        // Left true, the load would run the first-start demo row, which ends in Clear and reports
        // its sounds and banner ad (see StartTests).
        PublicInfo.FirstLoadCover = false;
        return Play.Scene("cover");
    }

    [Fact]
    public void LaterStartSwipesThePanelInWithoutTheDemo()
    {
        Play.NewPlayer();
        // Runs the whole program on a throwaway prefs file with console input and output
        // redirected; the scripted "load cover" line loads the cover again after the start given
        // by the arguments.
        string prefs = System.IO.Path.GetTempFileName();
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter output = new System.IO.StringWriter();
        System.Console.SetIn(new System.IO.StringReader("load cover\n"));
        System.Console.SetOut(output);
        Program.Main(new[] { "--prefs", prefs, "cover" });
        System.Console.SetOut(console);
        System.IO.File.Delete(prefs);
        // Only the text after the echoed command is kept, so the absence checks below see that
        // later load alone.
        string report = output.ToString().Split("> load cover")[1];

        Assert.Equal("Idle", Play.State("Panel"));
        Assert.Equal("Idle", Play.State("MainPanel"));
        // A later start leaves the cover manager in Initializing; the first start with its demo
        // ends in Clear.
        Assert.Equal(GameState.Initializing, GameObject.Find("CoverManager").GetComponent<CoverManager>().State);
        Assert.DoesNotContain("sound Theme", report);
        Assert.DoesNotContain("ad banner", report);
    }

    [Fact]
    public void StatsShowTheSavedClearsGoalsAndProgress()
    {
        Play.NewPlayer();
        // Two normal clears, one normal goal and one clear in extra pack 01 give "2/1/100" and
        // "1/0/50", read as clears/goals/level count.
        PlayerPrefs.SetInt("Level_1_Clear", 1);
        PlayerPrefs.SetInt("Level_2_Clear", 1);
        PlayerPrefs.SetInt("Level_1_Goal", 1);
        PlayerPrefs.SetInt("Extra_Level_01_1_Clear", 1);
        PlayerPrefs.SetInt("CurrentProgressLevel", 7);
        Cover();

        Assert.Equal("2/1/100", Play.Text("ClearChallengeTotalRatioText"));
        Assert.Equal("1/0/50", Play.Text("ClearChallengeTotalRatioOfExtraLevel_01_Text"));
        Assert.Equal("7", Play.Text("CurrentProgressLevelText"));
    }

    [Fact]
    public void SoundButtonMutesAndUnmutes()
    {
        Play.NewPlayer();
        // Volume starts at 0, yet with no saved AudioListenerVolume the loaded cover shows the
        // unmute sprite and sets the volume to 1.
        AudioListener.volume = 0f;
        Host host = Cover();
        Image sound = GameObject.Find("SoundButton").GetComponent<Image>();
        Assert.Equal("unmute", sound.sprite.name);
        Assert.Equal(1f, AudioListener.volume);

        // Each click flips the sprite and the volume and saves the new volume as 0 or 1 under
        // AudioListenerVolume.
        host.Click("SoundButton");
        Assert.Equal("mute", sound.sprite.name);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("AudioListenerVolume"));

        host.Click("SoundButton");
        Assert.Equal("unmute", sound.sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("AudioListenerVolume"));
    }

    [Theory]
    [InlineData("LanguageButton", "LanguagePanel", "LanguageBackButton")]
    [InlineData("WallColorButton", "WallColorPanel", "WallColorBackButton")]
    [InlineData("CreditsButton", "CreditsPanel", "CreditsBackButton")]
    [InlineData("ExtraLevelsButton", "ExtraLevelsPanel", "ExtraLevelsBackButton")]
    public void SettingsPanelSwipesInAndBack(string open, string panel, string back)
    {
        Play.NewPlayer();
        Host host = Cover();

        // Opening a settings panel swaps it in for the main panel and hides the stats text; its
        // back button reverses all three.
        host.Click(open);
        Assert.Equal("Idle", Play.State(panel));
        Assert.Equal("OutIdle", Play.State("MainPanel"));
        Assert.Equal("Disappeared", Play.State("ClearChallengeTotalRatioText"));

        host.Click(back);
        Assert.Equal("OutIdle", Play.State(panel));
        Assert.Equal("Idle", Play.State("MainPanel"));
        Assert.Equal("Idle", Play.State("ClearChallengeTotalRatioText"));
    }

    [Fact]
    public void StoreOpensOverABlurWithPointsAndFallbackPrices()
    {
        Play.NewPlayer();
        Host host = Cover();

        // While the store is open, an AirWallPanel object exists and the blur effect is on;
        // closing the store removes the wall. A new player shows 10 hint points.
        host.Click("StoreButton");
        Assert.Equal("Idle", Play.State("StorePanel"));
        Assert.NotNull(GameObject.Find("AirWallPanel"));
        Assert.True(Object.FindObjectOfType<UnityStandardAssets.ImageEffects.BlurOptimized>().enabled);
        Assert.Equal("You have 10 hint points", Play.Text("PlayerHintPointsText"));
        Assert.Equal("0.99 USD", Play.Text("PriceOf20HintPointsText"));
        Assert.Equal("2.99 USD", Play.Text("PriceOf100HintPointsText"));

        host.Click("CloseStoreButton");
        Assert.Equal("OutIdle", Play.State("StorePanel"));
        Assert.Null(GameObject.Find("AirWallPanel"));
    }

    [Fact]
    public void RewardedAdGivesFiveHintPoints()
    {
        Play.NewPlayer();
        Host host = Cover();
        host.Click("StoreButton");

        // The rewarded ad adds 5 to the starting 10, saves 15 and shows the receive message.
        host.Click("WatchAdButton");

        Assert.Equal(15, PlayerPrefs.GetInt("PlayerHintPoints"));
        Assert.Equal("You have 15 hint points", Play.Text("PlayerHintPointsText"));
        Assert.Equal("You received 5 hint points!", Play.Text("ReceiveMessageText"));
        Assert.Equal("ShowMessage", Play.State("ReceivePanel"));
    }

    [Theory]
    [InlineData("Buy20Button", 20)]
    [InlineData("Buy50Button", 50)]
    [InlineData("Buy100Button", 100)]
    public void BuyingHintPointsGrantsThemOnlyWhenPaid(string button, int points)
    {
        Play.NewPlayer();
        Host host = Cover();
        host.Click("StoreButton");

        // On the first click the store does not pay, so points stay at 10 and no message shows.
        // After PayPurchases(true) the same button grants its pack, e.g. Buy50Button gives 10 + 50
        // = 60.
        host.Click(button);
        Assert.Equal(10, PlayerPrefs.GetInt("PlayerHintPoints"));
        Assert.Equal("OutIdle", Play.State("ReceivePanel"));

        StoreStandIn.PayPurchases(true);
        host.Click(button);
        Assert.Equal(10 + points, PlayerPrefs.GetInt("PlayerHintPoints"));
        Assert.Equal(string.Format("You received {0} hint points!", points), Play.Text("ReceiveMessageText"));
        Assert.Equal("ShowMessage", Play.State("ReceivePanel"));
    }

    [Fact]
    public void UnlicensedExtraPackOffersThePurchaseAndStaysLocked()
    {
        Play.NewPlayer();
        Host host = Cover();
        host.Click("ExtraLevelsButton");

        // Without a licence, the pack button opens the purchase panel with the pack's price
        // instead of the levels.
        host.Click("ExtraLevel01Button");
        Assert.Equal("Idle", Play.State("PurchaseExtraLevel_01_Panel"));
        Assert.Equal("0.99 USD", Play.Text("PriceOfExtraLevel_01_Text"));

        // An unpaid purchase and a restore with nothing owned both leave the licence at 0 and the
        // purchase panel up.
        host.Click("PurchaseExtraLevel01Button");
        host.Click("RestoreButton");
        Assert.Equal(0, PlayerPrefs.GetInt("LicenseOfExtraLevel01"));
        Assert.Equal("Idle", Play.State("PurchaseExtraLevel_01_Panel"));
        Assert.Equal("OutIdle", Play.State("ExtraLevel01UnlockedPanel"));

        host.Click("ClosePurchaseExtraLevel01Button");
        Assert.Equal("OutIdle", Play.State("PurchaseExtraLevel_01_Panel"));
    }

    [Fact]
    public void PaidPurchaseUnlocksThePackAndShowsTheUnlockedPanelOnce()
    {
        Play.NewPlayer();
        Host host = Cover();
        host.Click("ExtraLevelsButton");
        host.Click("ExtraLevel01Button");

        // Once paid, the licence is saved as 1 and the unlocked panel shows.
        StoreStandIn.PayPurchases(true);
        host.Click("PurchaseExtraLevel01Button");
        Assert.Equal(1, PlayerPrefs.GetInt("LicenseOfExtraLevel01"));
        Assert.Equal("Idle", Play.State("ExtraLevel01UnlockedPanel"));

        host.Click("CloseExtraLevel01UnlockedButton");
        Assert.Equal("OutIdle", Play.State("ExtraLevel01UnlockedPanel"));
        // A fresh cover load after closing keeps the unlocked panel out, so it appears once per
        // unlock.
        Cover();
        Assert.Equal("OutIdle", Play.State("ExtraLevel01UnlockedPanel"));
    }

    [Fact]
    public void RestoreOfAnOwnedPackUnlocksIt()
    {
        Play.NewPlayer();
        // The product is owned before the cover loads; restore then saves the licence and swaps
        // the purchase panel for the unlocked one.
        StoreStandIn.Own(IAPManager.productUnlockExtraLevel_01);
        Host host = Cover();
        host.Click("ExtraLevelsButton");
        host.Click("ExtraLevel01Button");

        host.Click("RestoreButton");

        Assert.Equal(1, PlayerPrefs.GetInt("LicenseOfExtraLevel01"));
        Assert.Equal("OutIdle", Play.State("PurchaseExtraLevel_01_Panel"));
        Assert.Equal("Idle", Play.State("ExtraLevel01UnlockedPanel"));
    }

    [Theory]
    [InlineData(100, 1)]
    [InlineData(99, 0)]
    public void AllLevelsWithAllGoalsUnlockThePackWithoutPurchase(int goals, int license)
    {
        // All 100 levels are cleared. With every goal reached, the cover load grants the pack
        // licence and shows the unlocked panel, while 99 goals give licence 0. The second load
        // shows the panel in neither case.
        Play.NewPlayer();
        for (int i = 1; i <= 100; i++)
        {
            PlayerPrefs.SetInt(string.Format("Level_{0}_Clear", i), 1);
            PlayerPrefs.SetInt(string.Format("Level_{0}_Goal", i), i <= goals ? 1 : 0);
        }

        Cover();
        Assert.Equal(license, PlayerPrefs.GetInt("LicenseOfExtraLevel01"));
        Assert.Equal(license == 1 ? "Idle" : "OutIdle", Play.State("ExtraLevel01UnlockedPanel"));

        Cover();
        Assert.Equal("OutIdle", Play.State("ExtraLevel01UnlockedPanel"));
    }

    [Fact]
    public void FacebookOpensTheAppThenTheWebPageAndRateOpensTheStore()
    {
        Play.NewPlayer();
        Host host = Cover();

        // Click returns the host's report; the Facebook button reports the app link and then the
        // web page.
        List<string> report = host.Click("FacebookButton");
        Assert.Contains("open fb://page/YOUR_FACEBOOK_PAGE_ID", report);
        Assert.Contains("open https://facebook.com/YOUR_FACEBOOK_PAGE_ID", report);

        Assert.Contains("open market://details?id=com.RenreRex.Game1121", host.Click("RateButton"));
    }

    [Fact]
    public void FacebookWebPageStaysClosedWhenTheAppTookTheLink()
    {
        Play.NewPlayer();
        Host host = Cover();

        // Invoking the listener directly and pausing at once acts as the app taking the link, so
        // the report holds the app link but the web page is never opened.
        GameObject.Find("FacebookButton").GetComponent<Button>().onClick.Invoke();
        List<string> report = host.Pause();

        Assert.Contains("open fb://page/YOUR_FACEBOOK_PAGE_ID", report);
        Assert.DoesNotContain("open https://facebook.com/YOUR_FACEBOOK_PAGE_ID", report);
    }
}

/*
 * Awake stores the instance and starts loading a rewarded ad right away. Each closed video
 * requests a fresh ad, so ShowRewardBasedVideo only plays once that load has finished. The banner
 * is created and loaded only when RequestBanner is called. Hint points earned here go both to
 * PlayerHintPoints and to the "PlayerHintPoints" pref.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Shows the banner and the rewarded video. PublicInfo.AdIsOnPlaying holds while the video plays;
/// its reward adds 5 hint points and sets AdWasFinished.
/// </summary>
public class AdmobManager : MonoBehaviour
{
    public static AdmobManager Instance;

    string rewardedAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";
    string bannerAdUnitId = "YOUR_BANNER_AD_UNIT_ID";

    RewardedAd rewardedAd;
    BannerView bannerView;

    void Awake()
    {
        Instance = this;
        RequestRewardedAd();
    }

    void RequestRewardedAd()
    {
        rewardedAd = new RewardedAd(rewardedAdUnitId);
        rewardedAd.OnUserEarnedReward += HandleUserEarnedReward;
        rewardedAd.OnAdClosed += HandleRewardedAdClosed;
        rewardedAd.LoadAd(new AdRequest.Builder().Build());
    }

    public void RequestBanner()
    {
        bannerView = new BannerView(bannerAdUnitId, AdSize.Banner, AdPosition.Bottom);
        bannerView.LoadAd(new AdRequest.Builder().Build());
    }

    public void ShowRewardBasedVideo()
    {
        // When no ad has loaded, nothing is shown and both PublicInfo flags keep their earlier
        // values.
        if (rewardedAd.IsLoaded())
        {
            PublicInfo.AdWasFinished = false;
            PublicInfo.AdIsOnPlaying = true;
            rewardedAd.Show();
        }
    }

    void HandleUserEarnedReward(object sender, Reward args)
    {
        PlayerHintPoints.PlayerHintPointsNumber += 5;
        PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        PublicInfo.AdWasFinished = true;
    }

    void HandleRewardedAdClosed(object sender, EventArgs args)
    {
        // This is lowered on close whether or not the reward fired, so callers read AdWasFinished
        // to tell a watched video from a skipped one.
        PublicInfo.AdIsOnPlaying = false;
        RequestRewardedAd();
    }
}

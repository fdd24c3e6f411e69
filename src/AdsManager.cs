/*
 * Loads and shows three kinds of Google Mobile Ads: a bottom banner, an interstitial and a
 * rewarded video. Awake initializes the SDK, and Start then requests the banner and interstitial
 * and wires every rewarded-video event before the first video load. Update shows the banner once,
 * after 7 seconds of play, using fatto and myTime. Each time a rewarded video closes, a new one is
 * requested. When a reward is earned, RewadedLoad is called on the ConeBehaviour of the object
 * tagged "Cone".
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour {

    /// <summary>
    /// Ad unit IDs, passed to the SDK as they stand.
    /// </summary>
    string appID = "YOUR_ADMOB_APP_ID";
    string bannerID = "YOUR_ADMOB_BANNER_ID";
    string fullScreenID = "YOUR_ADMOB_INTERSTITIAL_ID";
    string rewardVideoID = "YOUR_ADMOB_REWARDED_ID";

    BannerView bannerView;
    InterstitialAd fullScreenAd;
    RewardBasedVideoAd rewardBasedVideo;

    bool fatto;
    float myTime;

    void Awake() {
        // Awake runs before this object's Start, so the SDK is initialized before any ad request
        // below.
        MobileAds.Initialize(appID);
    }

    void Start () {
       RequestBanner();
       RequestFullScreenAd();

       // The rewarded video is a shared instance. Handlers are attached before the first LoadAd so
       // that its events reach them.
       rewardBasedVideo = RewardBasedVideoAd.Instance;
       rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
       rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
       rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
       rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
       rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
       rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
       rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
       RequestRewardBasedVideo();
    }

    void Update() {
        
        myTime += Time.deltaTime;

        // myTime sums the seconds since start. Once it passes 7, the banner is shown and fatto
        // stays true, so Update never shows it again, even after HideBanner.
        if (!fatto && myTime > 7) {
             bannerView.Show();
             fatto = true;
        }
           
    }

    void RequestRewardBasedVideo() {
        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, rewardVideoID);
    }

    public void ShowVideoAd() {
        // If no video has loaded yet, nothing happens; no new request is made here.
        if (rewardBasedVideo.IsLoaded()) {
            rewardBasedVideo.Show();
        }
    }

    //banner
    public void RequestBanner() {
        bannerView = new BannerView(bannerID, AdSize.Banner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    public void HideBanner() {
        bannerView.Hide();
    }

    //full screen ad
    public void RequestFullScreenAd() {
        // Every call builds a new InterstitialAd and replaces the previous reference.
        fullScreenAd = new InterstitialAd(fullScreenID);
        AdRequest request = new AdRequest.Builder().Build();
        fullScreenAd.LoadAd(request);
    }

    public void ShowFullScreenAd() {
        if (fullScreenAd.IsLoaded()) {
            fullScreenAd.Show();
        }
        else {
            // When the ad isn't ready, this call shows nothing; it only starts a load so that a
            // later call can show it.
            RequestFullScreenAd();
        }
    }

  public void HandleRewardBasedVideoLoaded(object sender, EventArgs args) {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        print("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args) {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args) {
        print("HandleRewardBasedVideoStarted event received");
        // Clears "morto", the same key Ball.BallEnd sets to 1.
        PlayerPrefs.SetInt("morto", 0);
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args) {
        print("HandleRewardBasedVideoClosed event received");
        // Loads the next video so that ShowVideoAd works again.
        RequestRewardBasedVideo();
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args) {
        string type = args.Type;
        double amount = args.Amount;
        // Requires an active object tagged "Cone". RewadedLoad hides the end menu and reactivates
        // the ball.
        GameObject.FindGameObjectWithTag("Cone").GetComponent<ConeBehaviour>().RewadedLoad();
        print("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args) {
        print("HandleRewardBasedVideoLeftApplication event received");
    }
}

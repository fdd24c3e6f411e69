// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): no ad is fetched or
// shown. Every load succeeds at once; each show or hide writes one line.
using System;

namespace GoogleMobileAds.Api;

public static class MobileAds
{
    public static void Initialize(string appId) { }
}

public class AdRequest
{
    public class Builder
    {
        public AdRequest Build() => new AdRequest();
    }
}

public enum AdSize { Banner }
public enum AdPosition { Bottom }

public class BannerView
{
    public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }
    public void LoadAd(AdRequest request) { }
    public void Show() => Console.WriteLine("ads: banner shown");
    public void Hide() => Console.WriteLine("ads: banner hidden");
}

public class InterstitialAd
{
    bool loaded;

    public InterstitialAd(string adUnitId) { }
    public void LoadAd(AdRequest request) => loaded = true;
    public bool IsLoaded() => loaded;

    public void Show()
    {
        loaded = false;
        Console.WriteLine("ads: interstitial shown");
    }
}

public class AdFailedToLoadEventArgs : EventArgs
{
    public string Message;
}

public class Reward : EventArgs
{
    public string Type;
    public double Amount;
}

public class RewardBasedVideoAd
{
    internal static RewardBasedVideoAd instance;
    public static RewardBasedVideoAd Instance => instance ??= new RewardBasedVideoAd();

    bool loaded;

    public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed, OnAdLeavingApplication;
    public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    public event EventHandler<Reward> OnAdRewarded;

    /// <summary>
    /// The real plugin loads over the network, later, and can raise OnAdFailedToLoad. Here
    /// OnAdLoaded fires within this call, and OnAdFailedToLoad never fires.
    /// </summary>
    public void LoadAd(AdRequest request, string adUnitId)
    {
        loaded = true;
        OnAdLoaded?.Invoke(this, EventArgs.Empty);
    }

    public bool IsLoaded() => loaded;

    // The video is watched to its end at once.
    public void Show()
    {
        loaded = false;
        Console.WriteLine("ads: rewarded video shown");
        OnAdOpening?.Invoke(this, EventArgs.Empty);
        OnAdStarted?.Invoke(this, EventArgs.Empty);
        OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
        OnAdClosed?.Invoke(this, EventArgs.Empty);
    }
}

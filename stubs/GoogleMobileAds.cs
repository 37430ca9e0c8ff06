// Stand-in for Google's mobile ad SDK (GoogleMobileAds.Api): no ad network here. An ad loads at once, showing it
// prints a line, and the reward video counts as watched to its end: it rewards once and unloads.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs
    {
    }

    public class InterstitialAd
    {
        string adUnitId;
        bool loaded;

        public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

        public void LoadAd(AdRequest request) => loaded = true;

        public bool IsLoaded() => loaded;

        public void Show()
        {
            Console.WriteLine("Ad: interstitial " + adUnitId);
            loaded = false;
        }
    }

    public class RewardBasedVideoAd
    {
        public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();
        public event EventHandler<Reward> OnAdRewarded;
        string adUnitId;

        public void LoadAd(AdRequest request, string adUnitId) => this.adUnitId = adUnitId;

        public bool IsLoaded() => adUnitId != null;

        public void Show()
        {
            Console.WriteLine("Ad: reward video " + adUnitId);
            adUnitId = null;
            OnAdRewarded?.Invoke(this, new Reward());
        }
    }
}

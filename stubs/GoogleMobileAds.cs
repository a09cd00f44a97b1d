// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): not the ads SDK, and no ads are fetched.
// LoadAd loads at once; IsLoaded until shown. Showing an interstitial prints a line and closes it;
// showing a rewarded video prints a line and pays, as when it is watched. One video ad a phone.
using System;
using UnityEngine;

namespace UnityEngine
{
    public partial class Phone
    {
        public readonly GoogleMobileAds.Api.RewardBasedVideoAd Video = new GoogleMobileAds.Api.RewardBasedVideoAd();
    }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs { }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdClosed;
        public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;
        public void LoadAd(AdRequest request) => loaded = true;
        public bool IsLoaded() => loaded;

        public void Show()
        {
            loaded = false;
            Phone.Current.Print("interstitial ad " + adUnitId);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RewardBasedVideoAd
    {
        string adUnitId;
        bool loaded;
        public event EventHandler<Reward> OnAdRewarded;
        public static RewardBasedVideoAd Instance => Phone.Current.Video;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            loaded = true;
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            loaded = false;
            Phone.Current.Print("rewarded video ad " + adUnitId);
            OnAdRewarded?.Invoke(this, new Reward());
        }
    }
}

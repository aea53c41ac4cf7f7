// Stands in for MelriLor's advertising service and its ad network (MelriLor.Ads): no interstitial, video or banner
// is ever ready, so the game takes its "unavailable" paths. A rewarded video rewards only when a test calls RewardVideo.
namespace MelriLor.Ads
{
    public static class AdNetwork
    {
        public static bool HasAd(string placementId)
        {
            return false;
        }
    }
}

namespace MelriLor.Advertising
{
    using System;
    using MelriLor.Ads;

    public class Banner
    {
        public enum AdPosition { Top, Bottom }
        public enum AdSize { Size_320x50 }
    }

    public class Interstitial
    {
        public enum AdState { Ready, Showing, Shown }
        public AdState State { get; private set; }
        public void Show() { }
    }

    public class Video
    {
        public enum AdState { Ready, Showing, Shown }
        public AdState State { get; private set; }
        public void Show() { }
    }

    public static class Advertising
    {
        public static event Action<string, string, int> RewardedVideoRewarded;

        // Tests only: the reward a watched video would give
        public static void RewardVideo(string placementId, string rewardId, int amount)
        {
            RewardedVideoRewarded(placementId, rewardId, amount);
        }

        public static void CacheInterstitial(string placementId) { }
        public static bool IsInterstitialReady(string placementId) { return AdNetwork.HasAd(placementId); }
        public static Interstitial GetInterstitial(string placementId) { return null; }
        public static bool CanRequestVideos() { return true; }
        public static bool IsVideoAvailable(string placementId) { return AdNetwork.HasAd(placementId); }
        public static void CacheVideo(string placementId) { }
        public static Video GetVideo(string placementId) { return null; }
        public static void ShowBanner(Banner.AdPosition position, Banner.AdSize size, string placementId) { }
        public static void HideBanner() { }
        public static Banner GetExistingBanner() { return null; }
    }
}

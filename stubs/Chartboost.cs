// Replacement of the Chartboost SDK (namespace ChartboostSDK): an ad service that shows nothing, prints what it
// was asked to show, and reports a rewarded video as watched as soon as it is shown.
using System;

namespace ChartboostSDK
{
    /// <summary>A named place in the game where an ad may appear.</summary>
    public class CBLocation
    {
        private readonly string _name;

        private CBLocation(string name)
        {
            _name = name;
        }

        public static readonly CBLocation Default = new CBLocation("Default");

        public override string ToString() => _name;
    }

    /// <summary>The SDK's hooks into the Android activity (back key, pause).</summary>
    public static class CBExternal
    {
        /// <summary>No ad is ever on screen, so the back press is never consumed.</summary>
        public static bool onBackPressed() => false;

        public static void pause(bool paused)
        {
        }
    }

    /// <summary>Interstitials, "more apps" and rewarded videos; nothing is displayed.</summary>
    public static class Chartboost
    {
        private static bool _rewardedVideoCached;

        /// <summary>Raised with (location, reward) when a rewarded video has been watched to the end.</summary>
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static void cacheInterstitial(CBLocation location)
        {
        }

        public static void showInterstitial(CBLocation location) =>
            Console.WriteLine("[ads] interstitial shown (" + location + ")");

        public static void showMoreApps(CBLocation location) =>
            Console.WriteLine("[ads] more apps shown (" + location + ")");

        public static void cacheRewardedVideo(CBLocation location) => _rewardedVideoCached = true;

        public static bool hasRewardedVideo(CBLocation location) => _rewardedVideoCached;

        /// <summary>Prints, uses up the cached video and reports it watched at once.</summary>
        public static void showRewardedVideo(CBLocation location)
        {
            Console.WriteLine("[ads] rewarded video shown (" + location + ")");
            _rewardedVideoCached = false;
            didCompleteRewardedVideo?.Invoke(location, 0);
        }
    }
}

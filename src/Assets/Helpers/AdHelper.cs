using System;
using Assets.Game;
using Assets.Game.Tools;
using ChartboostSDK;

namespace Assets.Helpers
{
    /// <summary>
    /// Interstitials, more apps and the rewarded video of the gifts screen, through Chartboost.
    /// </summary>
    public static class AdHelper
    {
        public static ChartboostVideoAd VideoAd = new ChartboostVideoAd();
        private static DateTime _prevRetrive;

        public static void Init()
        {
            Chartboost.didCompleteRewardedVideo -= OnVideoCompleted;
            Chartboost.didCompleteRewardedVideo += OnVideoCompleted;
            Chartboost.cacheInterstitial(CBLocation.Default);
            Chartboost.cacheRewardedVideo(CBLocation.Default);
        }

        /// <summary>
        /// Called on every cycle tick: a video asked for while it was loading is shown once it is
        /// there, and a missing video is cached again at most every 30 s.
        /// </summary>
        public static void RetriveAds(DateTime now)
        {
            if (VideoAd.LoadingProgress && Chartboost.hasRewardedVideo(CBLocation.Default))
            {
                VideoAd.LoadingProgress = false;
                Chartboost.showRewardedVideo(CBLocation.Default);
            }
            if ((now - _prevRetrive).TotalSeconds < 30)
            {
                return;
            }
            _prevRetrive = now;
            if (!Chartboost.hasRewardedVideo(CBLocation.Default))
            {
                Chartboost.cacheRewardedVideo(CBLocation.Default);
            }
        }

        /// <summary>
        /// Shown only while the no-ads product is not bought.
        /// </summary>
        public static void ShowInterstetial()
        {
            if (!GameCenterHelper.IsFreeGame)
            {
                return;
            }
            Chartboost.showInterstitial(CBLocation.Default);
            GamePrefs.UpdatePrevAdsShowTime();
            Chartboost.cacheInterstitial(CBLocation.Default);
        }

        public static void ShowMoreApps()
        {
            Chartboost.showMoreApps(CBLocation.Default);
        }

        public static void ShowChartboostVideo()
        {
            if (Chartboost.hasRewardedVideo(CBLocation.Default))
            {
                Chartboost.showRewardedVideo(CBLocation.Default);
                return;
            }
            VideoAd.LoadingProgress = true;
            Chartboost.cacheRewardedVideo(CBLocation.Default);
        }

        /// <summary>
        /// A watched video pays the current video reward and draws the next one.
        /// </summary>
        private static void OnVideoCompleted(CBLocation location, int reward)
        {
            GameCenterHelper.AddCoins(GameCenterHelper.GetVideoReward());
            GameCenterHelper.NextVideoReward();
            ChartboostVideoAd.LastViewTime = DateTime.Now;
            World.StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins());
        }
    }
}

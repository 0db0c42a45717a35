/*
 * Computes quest timers and readiness. Gift timers return the time left until a gift is available,
 * and a negative span means the gift can be taken. RecalculateCompletedCount combines the two
 * timers with level and kitten goals into CompletedCount.
 */
namespace Assets.Helpers
{
    using System;

    using Assets.Game.Tools;
    using Assets.Helpers.Contracts;

    using CodeStage.AntiCheat.ObscuredTypes;

    using UnityEngine;

    public static class QuestHelper
    {
        public static int CompletedCount;

        public static int GetKittensCoundGain()
        {
            return 100;
        }

        public static int GetReachedLevelGain()
        {
            return 100;
        }

        /// <summary>
        /// Availability is 20 minutes after the last video view; for example, a view 25 minutes ago
        /// yields minus 5 minutes.
        /// </summary>
        public static TimeSpan GiftForVideo()
        {
            return ChartboostVideoAd.LastViewTime.AddMinutes(20) - DateTime.Now;
        }

        public static void SetNextInstallDate()
        {
            // Stores today as a whole-day count since DateTime.MinValue.
            ObscuredPrefs.SetInt("InstallButtonDate", (int)(DateTime.Now - DateTime.MinValue).TotalDays);
            ObscuredPrefs.Save();
        }

        public static TimeSpan GiftOfTheDay()
        {
            string dayGiftKey = GameCenterHelper.DayGiftKey;
            // The stored value is a day count since DateTime.MinValue. With no stored value, the
            // default is 1, so the next day is MinValue plus 2 days, long past, and the gift is
            // ready.
            var prevTryDay = ObscuredPrefs.GetInt(dayGiftKey, DateTime.MinValue.Day);
            DateTime next = DateTime.MinValue.AddDays(prevTryDay + 1);
            return next - DateTime.Now;
        }

        /// <summary>
        /// If one check throws, the checks counted before it are kept. Returns true when at least
        /// one quest is ready.
        /// </summary>
        public static bool RecalculateCompletedCount()
        {
            int count = 0;
            try
            {
                var videoGift = GiftForVideo();
                if (videoGift.TotalMilliseconds < 0)
                {
                    count++;
                }

                var dayGift = GiftOfTheDay();
                if (dayGift.TotalMilliseconds < 0)
                {
                    count++;
                }

                if (SecurePrefs.SecureItems.PointLevel >= GameCenterHelper.GetReachLevel())
                {
                    count++;
                }

                if (SecurePrefs.SecureItems.KittensCount >= GameCenterHelper.GetKittensCount())
                {
                    count++;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }

            CompletedCount = count;
            return count > 0;
        }
    }
}

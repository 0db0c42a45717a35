/*
 * Stores the local time of the last ad display as ticks in ObscuredPrefs, saving at once, and
 * reads it back, giving DateTime.MinValue when nothing is stored.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Assets.Game.Tools
{
    public static class GamePrefs
    {
        public static string LastAdsShow = "LastAdsShow_New";

        public static void UpdatePrevAdsShowTime()
        {
            ObscuredPrefs.SetLong(LastAdsShow, DateTime.Now.Ticks);
            ObscuredPrefs.Save();
        }

        public static DateTime GetPrevAdsShowTime()
        {
            var ticks = ObscuredPrefs.GetLong(LastAdsShow, DateTime.MinValue.Ticks);
            return new DateTime(ticks);
        }
    }
}

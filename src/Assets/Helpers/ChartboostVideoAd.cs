using System;

namespace Assets.Helpers
{
    /// <summary>
    /// State of the rewarded video: when it was last watched, and whether one is loading.
    /// </summary>
    public class ChartboostVideoAd
    {
        public static DateTime LastViewTime;

        public bool LoadingProgress;
    }
}

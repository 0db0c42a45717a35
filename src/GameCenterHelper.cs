/*
 * Stores and reads player progress and settings through Unity PlayerPrefs and the anti-cheat
 * ObscuredPrefs store: scores, coins, per-pack points, difficulty unlocks, per-level stars, chosen
 * mod, and audio and language choices. Values sit under the string key fields below, often joined
 * with "_" and a pack id so each pack keeps its own copy. Star data is one byte array per pack and
 * mode, and every star read or write first runs CheckLastVersionStars, which builds that array
 * once from older per-level integer keys. Where a pack id is omitted, PackManager.CurentPackId is
 * read at call time, and most setters call Save immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Game.Enums;
using static Assets.Game.World;
using Assets.Helpers.Contracts;
using static Assets.Helpers.SecurePrefs;
using Assets.Packs;
using Assets.UI.Enums;
using Assets.UI;

using CodeStage.AntiCheat.ObscuredTypes;

using UnityEngine;
using Random = System.Random;

public static class GameCenterHelper
{
    private static DateTime? _prevShowAd;
    private static int _notShowdCount;

    /// <summary>
    /// Stored key names; many uses append "_" and a pack id, so Points for pack 2 becomes
    /// "Points_2" and each pack keeps a separate value.
    /// </summary>
    public static string GamesCountKey = "GamesCount";
    public static string LastScoreKey = "LastScore";
    public static string BestScoreKey = "BestScore";
    public static string BestDayScoreKey = " BestDayScore";
    public static string BestDayScoreDateKey = " BestDayScoreDate";
    public static string CoinsKey = "Coins";
    public static string RateGiftKey = "RateGift";
    public static string LoyalityGiftKey = "LoyalityGift";
    public static string ModsKey = "Mods";
    public static string CurrentModKey = "CurrentMod";
    public static string PurchasesKey = "Purchase";
    public static string SharedKey = "Shared";
    public static string InviteKey = "Invite";
    public static string HardModeNewKey = "HardModeNew";
    public static string WelcomeGiftKey = "WelcomeGift";
    public static string DayGiftKey = "DayGiftKey";
    public static string LanguageKey = "LanguageKey";
    public static string SoundKey = "SoundKey";
    public static string MusicKey = "MusicKey";
    public static string LastAdsShow = "LastAdsShow";
    public static string DigitsBalls = "DigitsBallsKey";
    public static string ClientId = "ClientId";
    public static string VideoReward = "VideoReward";
    public static string GiftOfTheDayReward = "GiftOfTheDayReward";
    public static string ReachLevel = "ReachLevel";
    public static string KittensCount = "KittensCount";
    public static string NewSkillVersion = "NewSkillVersion";
    public static string Points = "Points";

    public static string BoundleVersion = "1.77";

    /// <summary>
    /// Copies one points total into packs 0, 1 and 2 and then sets the NewSkillVersion flag to 1,
    /// so only the first call with the flag still at 0 writes anything. Pack 3 is not seeded here.
    /// </summary>
    public static void UpdateToNewSkillVersion(long oldPoints)
    {
        if (PlayerPrefs.GetInt(GameCenterHelper.NewSkillVersion, 0) == 0)
        {
            GameCenterHelper.SavePoints(0, oldPoints);
            GameCenterHelper.SavePoints(1, oldPoints);
            GameCenterHelper.SavePoints(2, oldPoints);

            PlayerPrefs.SetInt(GameCenterHelper.NewSkillVersion, 1);
            PlayerPrefs.Save();
        }
    }

    public static long GetPoints(int packId)
    {
        // Points are kept as text because PlayerPrefs has no long setter. An unsaved pack reads
        // "0", which gives 0, while text that is not a number makes Convert.ToInt64 throw
        // FormatException.
        return Convert.ToInt64(PlayerPrefs.GetString(GameCenterHelper.Points + "_" + packId, "0"));
    }

    public static void SavePoints(int packId, long value)
    {
        PlayerPrefs.SetString(GameCenterHelper.Points + "_" + packId, value.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Display text matching GetModePrice; Easy and any other value give an empty string, so a
    /// price change must be made in both methods.
    /// </summary>
    public static string GetModePriceDescription(HardMode mode)
    {
        switch (mode)
        {
            case HardMode.Medium:
                return "$ 1 000";
            case HardMode.Hard:
                return "$ 5 000";
            case HardMode.NightMare:
                return "$ 10 000";
            default:
                return string.Empty;
        }
    }

    public static int GetModePrice(HardMode mode)
    {
        switch (mode)
        {
            case HardMode.Medium:
                return 1000;
            case HardMode.Hard:
                return 5000;
            case HardMode.NightMare:
                return 10000;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Checks from hardest to easiest and returns the first unlocked mode, giving the highest
    /// unlocked one. Easy is returned as the fallback without being checked, and packId is passed
    /// to SecureItems unchanged.
    /// </summary>
    public static HardMode NotLockedHardMode(int packId = -1)
    {
        if (!SecureItems.IsModeLocked(HardMode.NightMare, packId))
        {
            return HardMode.NightMare;
        }

        if (!SecureItems.IsModeLocked(HardMode.Hard, packId))
        {
            return HardMode.Hard;
        }

        return !SecureItems.IsModeLocked(HardMode.Medium, packId) ? HardMode.Medium : HardMode.Easy;
    }

    /// <summary>
    /// Builds flags from the older lock keys: Easy is always set, then each unlocked mode is OR'd
    /// in, so Medium and NightMare unlocked give Easy|Medium|NightMare.
    /// </summary>
    public static DifficultyFlags GetObsolettePackModes(int packId)
    {
        DifficultyFlags flags = DifficultyFlags.Easy;

        if (!IsObsoletteModeLocked(HardMode.Medium, packId))
        {
            flags |= DifficultyFlags.Medium;
        }

        if (!IsObsoletteModeLocked(HardMode.Hard, packId))
        {
            flags |= DifficultyFlags.Hard;
        }

        if (!IsObsoletteModeLocked(HardMode.NightMare, packId))
        {
            flags |= DifficultyFlags.NightMare;
        }

        return flags;
    }

    public static bool IsObsoletteModeLocked(HardMode mode, int packId = -1)
    {
        // Easy mode is never locked
        if (mode == HardMode.Easy)
        {
            return false;
        }

        if (packId == -1)
        {
            packId = PackManager.CurentPackId;
        }

        // The key is the mode name, "_" and the pack, for example "Hard_1"; a missing key reads 0,
        // which counts as locked.
        var key = mode + "_" + packId;
        return ObscuredPrefs.GetInt(key, 0) == 0;
    }

    public static void SaveLastHardMode(HardMode mode)
    {
        int packId = PackManager.CurentPackId;
        // The mode is saved by name for the current pack so that GetLastHardMode can parse it
        // back.
        ObscuredPrefs.SetString(HardModeNewKey + "_" + packId, mode.ToString());
        ObscuredPrefs.Save();
    }

    public static HardMode GetLastHardMode()
    {
        int packId = PackManager.CurentPackId;
        // Falls back to "Easy" when nothing is saved; Enum.Parse throws ArgumentException if the
        // stored text is not a HardMode member name.
        return (HardMode)Enum.Parse(typeof(HardMode), ObscuredPrefs.GetString(HardModeNewKey + "_" + packId, "Easy"));
    }

    /// <summary>
    /// Global target, not per pack: it starts at 1 and each call adds 3 and saves, so successive
    /// calls return 4, then 7.
    /// </summary>
    public static int NextKittensCount()
    {
        int current = GetKittensCount();

        current += 3;

        ObscuredPrefs.SetInt(KittensCount, current);
        ObscuredPrefs.Save();

        return current;
    }

    public static int GetKittensCount()
    {
        return ObscuredPrefs.GetInt(KittensCount, 1);
    }

    /// <summary>
    /// Per-pack target that starts at 5 and grows by 5 on each call, returning 10, then 15; the
    /// pack is whatever is current at call time.
    /// </summary>
    public static int NextReachLevel()
    {
        int packId = PackManager.CurentPackId;
        int current = GetReachLevel();

        current += 5;

        ObscuredPrefs.SetInt(ReachLevel + "_" + packId, current);
        ObscuredPrefs.Save();

        return current;
    }

    public static int GetReachLevel()
    {
        int packId = PackManager.CurentPackId;
        return ObscuredPrefs.GetInt(ReachLevel + "_" + packId, 5);
    }

    public static int NextVideoReward()
    {
        // Random.Next excludes its upper bound, so the factor is 4 to 9 and the reward 40 to 90 in
        // steps of 10; the roll is saved so GetVideoReward can return it later.
        int current = StaticRenderer.Rand.Next(4, 10) * 10;

        PlayerPrefs.SetInt(VideoReward, current);
        PlayerPrefs.Save();

        return current;
    }

    public static int NextGiftOfTheDayReward()
    {
        // The factor is 6 to 11, so the saved reward is 60 to 110 in steps of 10.
        int current = StaticRenderer.Rand.Next(6, 12) * 10;

        PlayerPrefs.SetInt(GiftOfTheDayReward, current);
        PlayerPrefs.Save();

        return current;
    }

    public static int GetGiftOfTheDayReward()
    {
        // Returns 120 before any roll and caps whatever is stored at 120.
        return Math.Min(120, PlayerPrefs.GetInt(GiftOfTheDayReward, 120));
    }

    public static int GetVideoReward()
    {
        // Returns 40 before any roll and caps whatever is stored at 100; rolled values stay at or
        // below 90.
        return Math.Min(100, PlayerPrefs.GetInt(VideoReward, 40));
    }

    private static ulong GetNextInt64()
    {
        var buffer = new byte[8];
        StaticRenderer.Rand.NextBytes(buffer);
        return BitConverter.ToUInt64(buffer, 0);
    }

    public static void SetDigitsBalls(bool isDigitsBalls)
    {
        // Stored as 1 or 0; IsDigitsBalls treats only 1 as on, so the default is off.
        PlayerPrefs.SetInt(DigitsBalls, isDigitsBalls ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsDigitsBalls()
    {
        return PlayerPrefs.GetInt(DigitsBalls, 0) == 1;
    }

    /// <summary>
    /// Besides saving the flag, starts or stops the intro track so the audible state matches the
    /// saved choice right away.
    /// </summary>
    public static void SaveMusic(bool isMusicOn)
    {
        if (isMusicOn)
        {
            PlayerPrefs.SetInt(MusicKey, 1);
            Audios.PlaySplashIntro();
        }
        else
        {
            PlayerPrefs.SetInt(MusicKey, 0);
            Audios.StopSplashIntro(true);
        }

        PlayerPrefs.Save();
    }

    public static bool IsMusicOn()
    {
        // A missing key reads 1, so music starts on for a new player; IsSoundOn uses the same
        // default.
        return PlayerPrefs.GetInt(MusicKey, 1) == 1;
    }

    public static void SaveSound(bool isSoundOn)
    {
        if (isSoundOn)
        {
            PlayerPrefs.SetInt(SoundKey, 1);
        }
        else
        {
            PlayerPrefs.SetInt(SoundKey, 0);
        }

        PlayerPrefs.Save();
    }

    public static bool IsSoundOn()
    {
        return PlayerPrefs.GetInt(SoundKey, 1) == 1;
    }

    public static string GetLanguage()
    {
        // An empty string means no language has been saved yet.
        return PlayerPrefs.GetString(LanguageKey, string.Empty);
    }

    public static void SaveLanguage(string lang)
    {
        PlayerPrefs.SetString(LanguageKey, lang);
        PlayerPrefs.Save();
    }

    public static bool IsFreeGame
    {
        // The game counts as free as long as the mbdisableads purchase is not recorded.
        get { return !SecureItems.IsPurchase(PurchaseType.mbdisableads); }
    }

    /// <summary>
    /// Reads an integer stored directly under the caller's key and returns 0 if it is absent.
    /// </summary>
    public static int GetRaiting(string reportId)
    {
        return PlayerPrefs.GetInt(reportId, 0);
    }

    /// <summary>
    /// Adds stars over packs 0 to 3 in all four modes, 16 calls in all; each part is capped at 576,
    /// so the total is at most 9216.
    /// </summary>
    public static int GetAchivedStars()
    {
        var count = GetLevelsStars(0, HardMode.Easy);
        count += GetLevelsStars(1, HardMode.Easy);
        count += GetLevelsStars(2, HardMode.Easy);
        count += GetLevelsStars(3, HardMode.Easy);

        count += GetLevelsStars(0, HardMode.Medium);
        count += GetLevelsStars(1, HardMode.Medium);
        count += GetLevelsStars(2, HardMode.Medium);
        count += GetLevelsStars(3, HardMode.Medium);

        count += GetLevelsStars(0, HardMode.Hard);
        count += GetLevelsStars(1, HardMode.Hard);
        count += GetLevelsStars(2, HardMode.Hard);
        count += GetLevelsStars(3, HardMode.Hard);

        count += GetLevelsStars(0, HardMode.NightMare);
        count += GetLevelsStars(1, HardMode.NightMare);
        count += GetLevelsStars(2, HardMode.NightMare);
        count += GetLevelsStars(3, HardMode.NightMare);

        return count;
    }

    public static void SaveDayGift(int coins = 100)
    {
        // The day number is the count of whole days from DateTime.MinValue to local now, truncated
        // by the cast. Coins are added before the day is stored.
        var dayNumber = (int)(DateTime.Now - DateTime.MinValue).TotalDays;
        AddCoins(coins);
        ObscuredPrefs.SetInt(DayGiftKey, dayNumber);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// For packs 0 to 3 this collects the saved-game key names for every mode in both variants and
    /// resets each pack's current level to its first level with zero stars; Medium, Hard and
    /// NightMare are reset only when unlocked for pack -1. Only after the loop are the saved-game
    /// keys that exist deleted and the store saved.
    /// </summary>
    public static void RestoreDefaultCurrentLevels()
    {
        var levelNames = new List<string>();
        for (var i = 0; i < 4; i++)
        {
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Easy, i, true));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Easy, i, false));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Medium, i, true));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Medium, i, false));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Hard, i, true));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.Hard, i, false));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.NightMare, i, true));
            levelNames.Add(LevelInfo.GetSavedGameName(HardMode.NightMare, i, false));

            SaveCurrentLevel(i, HardMode.Easy, GetFirstNotPlayed(i, HardMode.Easy));
            if (!SecureItems.IsModeLocked(HardMode.Medium, -1))
            {
                SaveCurrentLevel(i, HardMode.Medium, GetFirstNotPlayed(i, HardMode.Medium));
            }

            if (!SecureItems.IsModeLocked(HardMode.Hard, -1))
            {
                SaveCurrentLevel(i, HardMode.Hard, GetFirstNotPlayed(i, HardMode.Hard));
            }

            if (!SecureItems.IsModeLocked(HardMode.NightMare, -1))
            {
                SaveCurrentLevel(i, HardMode.NightMare, GetFirstNotPlayed(i, HardMode.NightMare));
            }
        }

        foreach (var levelName in levelNames)
        {
            if (ObscuredPrefs.HasKey(levelName))
            {
                ObscuredPrefs.DeleteKey(levelName);
            }
        }

        ObscuredPrefs.Save();
        // Reloads at the highest unlocked mode, after the deletions have been saved.
        Instance.Cicle.ForceLoad(NotLockedHardMode());
    }

    public static void SaveCurrentLevel(int packId, HardMode mode, int currentLevel)
    {
        // The key name comes from LevelInfo.GetCurrentLevel for the mode and pack. A value of -1
        // from GetFirstNotPlayed is stored unchanged.
        PlayerPrefs.SetInt(LevelInfo.GetCurrentLevel(mode, packId), currentLevel);
        PlayerPrefs.Save();
    }

    public static int GetCurrentLevel(int packId, HardMode mode)
    {
        return PlayerPrefs.GetInt(LevelInfo.GetCurrentLevel(mode, packId), 0);
    }

    /// <summary>
    /// Adds the three-star level counts of all four modes for the pack and caps the sum at 768.
    /// </summary>
    public static int GetCompletedAllLevels(int packId)
    {
        var count = GetCompleted(packId, HardMode.Easy);
        count += GetCompleted(packId, HardMode.Medium);
        count += GetCompleted(packId, HardMode.Hard);
        count += GetCompleted(packId, HardMode.NightMare);

        return Math.Min(768, count);
    }

    /// <summary>
    /// Index of the first level with zero stars, or -1 when every level among the first LevelCount
    /// has at least one star.
    /// </summary>
    public static int GetFirstNotPlayed(int packId, HardMode mode)
    {
        var levels = GetStarsCount(packId, mode);
        for (var i = 0; i < LevelSelectorManager.LevelCount; i++)
        {
            if (levels[i] == 0)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Only levels with exactly 3 stars count; 1 or 2 stars do not.
    /// </summary>
    public static int GetCompleted(int packId, HardMode mode)
    {
        var levels = GetStarsCount(packId, mode);
        var count = 0;
        for (var i = 0; i < LevelSelectorManager.LevelCount; i++)
        {
            if (levels[i] == 3)
            {
                count++;
            }
        }

        return Math.Min(LevelSelectorManager.LevelCount, count);
    }

    /// <summary>
    /// Sums every byte of the pack and mode's star array, so 3 stars on 10 levels gives 30; the
    /// result is capped at 576.
    /// </summary>
    public static int GetLevelsStars(int packId, HardMode mode)
    {
        var levels = GetStarsCount(packId, mode);
        var count = 0;
        for (var i = 0; i < levels.Length; i++)
        {
            count += levels[i];
        }

        return Math.Min(576, count);
    }

    public static int GetObsoleteStarsCount(int packId, HardMode mode, int levelIndex)
    {
        var key = LevelInfo.GetStarsLevelName(packId, mode, levelIndex);
        return PlayerPrefs.GetInt(key, 0);
    }

    /// <summary>
    /// One-time migration: if the byte-array key exists it returns at once; otherwise it reads each
    /// level's old integer key (0 when absent), casts it to a byte and stores the array, so later
    /// calls skip the copy.
    /// </summary>
    private static void CheckLastVersionStars(int packId, HardMode mode)
    {
        var key = LevelInfo.GetStarsModeName(packId, mode);
        if (ObscuredPrefs.HasKey(key))
        {
            return;
        }

        var result = new byte[LevelSelectorManager.LevelCount];
        for (var i = 0; i < LevelSelectorManager.LevelCount; i++)
        {
            result[i] = (byte)GetObsoleteStarsCount(packId, mode, i);
        }

        ObscuredPrefs.SetByteArray(key, result);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// A levelIndex of -1, as GetFirstNotPlayed returns when all levels are played, gives 0 instead
    /// of indexing the array.
    /// </summary>
    public static int GetStarsCount(int packId, HardMode mode, int levelIndex)
    {
        if (levelIndex == -1)
        {
            return 0;
        }

        var levels = GetStarsCount(packId, mode);

        return levels[levelIndex];
    }

    public static byte[] GetStarsCount(int packId, HardMode mode)
    {
        CheckLastVersionStars(packId, mode);

        var key = LevelInfo.GetStarsModeName(packId, mode);
        // The 0 and LevelCount arguments describe the fallback array used when the key is absent;
        // after the migration call above the key is already present.
        return ObscuredPrefs.GetByteArray(key, 0, LevelSelectorManager.LevelCount);
    }

    public static void SaveStarsCount(int packId, HardMode mode, byte[] levels)
    {
        CheckLastVersionStars(packId, mode);

        var key = LevelInfo.GetStarsModeName(packId, mode);
        ObscuredPrefs.SetByteArray(key, levels);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Reads the whole array, changes one entry and writes it all back; an index outside the array
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static void SaveStarsCount(int packId, HardMode mode, int levelIndex, byte stars)
    {
        var levels = GetStarsCount(packId, mode);
        levels[levelIndex] = stars;
        SaveStarsCount(packId, mode, levels);
    }

    /// <summary>
    /// Copies levelCount bytes from bytes, starting at byteIndex, over the first levelCount levels
    /// and keeps the rest. It returns the next offset so calls can be chained: byteIndex 0 with
    /// levelCount 10 copies bytes 0 to 9 and returns 10.
    /// </summary>
    public static int SaveNextStarsFromBytes(int packId, HardMode mode, int levelCount, int byteIndex, byte[] bytes)
    {
        var levels = GetStarsCount(packId, mode);

        for (var i = 0; i < levelCount; i++)
        {
            levels[i] = bytes[byteIndex + i];
        }

        SaveStarsCount(packId, mode, levels);

        return byteIndex + levelCount;
    }

    /// <summary>
    /// Builds one LevelInfo per level up to count; firstNotPlayed makes sure only the earliest
    /// zero-star level gets IsFirstNotPlayed. A count larger than the star array throws.
    /// </summary>
    public static List<LevelInfo> GetLevels(int packId, HardMode mode, int count = LevelSelectorManager.LevelCount)
    {
        var firstNotPlayed = false;
        var stars = GetStarsCount(packId, mode);
        var ret = new List<LevelInfo>();
        for (var i = 0; i < count; i++)
        {
            int star = stars[i];
            var isFirstNotPlayed = false;
            if (star == 0 && !firstNotPlayed)
            {
                isFirstNotPlayed = true;
                firstNotPlayed = true;
            }

            ret.Add(new LevelInfo { IsFirstNotPlayed = isFirstNotPlayed, Number = i, PackId = packId, Stars = star, Mode = mode });
        }

        return ret;
    }

    /// <summary>
    /// Tries the store app link first and the web page second; it returns false only when both
    /// OpenURL calls throw.
    /// </summary>
    public static bool RateJuicyBlast()
    {
        try
        {
            Application.OpenURL("market://details?id=com.weltelin.juicyblast");
            return true;
        }
        catch
        {
            try
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.weltelin.juicyblast");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Picks the target by platform. Android uses the same two-step fallback and ignores a failure
    /// of both, while the other branches call OpenURL without a try.
    /// </summary>
    public static void RateUs()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                Application.OpenURL("market://details?id=com.weltelin.springballs");
            }
            catch
            {
                try
                {
                    Application.OpenURL("https://play.google.com/store/apps/details?id=com.weltelin.springballs");
                }
                catch
                {
                    // ignored
                }
            }
        }
        else if (Application.isWebPlayer)
        {
            Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=http%3A%2F%2Fwww.studio.example");
        }
        else if (Application.platform == RuntimePlatform.WP8Player)
        {
            Application.OpenURL("http://www.windowsphone.com/s?appid=YOUR_WINDOWS_PHONE_APP_ID");
        }
        else
        {
            Application.OpenURL("itms-apps://itunes.apple.com/us/app/spring-balls/idYOUR_APP_STORE_ID&pageNumber=0&sortOrdering=2&type=Purple+Software&mt=8");
        }
    }

    /// <summary>
    /// Ids not in GetBuysMods are ignored without saving; ids 0 to 3 are always accepted because
    /// that list always holds them.
    /// </summary>
    public static void SetCurrentMod(int id)
    {
        if (!GetBuysMods().Contains(id))
        {
            return;
        }

        PlayerPrefs.SetInt(CurrentModKey, id);
        PlayerPrefs.Save();
    }

    public static int GetCurrentMod()
    {
        // Defaults to mod 3, which GetBuysMods always includes.
        return PlayerPrefs.GetInt(CurrentModKey, 3);
    }

    public static List<int> GetBuysMods()
    {
        var data = PlayerPrefs.GetString(ModsKey);
        // Parses a comma-separated id list, dropping empty entries; a missing key gives an empty
        // string and so an empty list, and an entry that is not a number makes Convert.ToInt32
        // throw FormatException.
        var ret = data.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(p => Convert.ToInt32(p)).ToList();

        // Ids 0 to 3 are appended when absent, so "5,,7" becomes 5, 7, 0, 1, 2, 3.
        if (!ret.Contains(0))
        {
            ret.Add(0);
        }

        if (!ret.Contains(1))
        {
            ret.Add(1);
        }

        if (!ret.Contains(2))
        {
            ret.Add(2);
        }

        if (!ret.Contains(3))
        {
            ret.Add(3);
        }

        return ret;
    }

    public static int GetCoins()
    {
        return (int)SecureItems.Coins;
    }

    public static void AddCoins(int coins)
    {
        // Passes an absolute total rather than a change, so a negative argument lowers the balance
        // and nothing here stops it from dropping below zero.
        SecureItems.ChangeCoins(GetCoins() + coins);
    }

    public static void SetBestDayScore(int score)
    {
        // Convert.ToInt32 rounds the fractional day to the nearest whole number, so this day
        // number changes at local noon. GetBestDayScore converts the same way, so the two compare
        // consistently.
        PlayerPrefs.SetInt(BestDayScoreDateKey, Convert.ToInt32(DateTime.Now.Subtract(DateTime.MinValue).TotalDays));
        PlayerPrefs.SetInt(BestDayScoreKey, score);
        PlayerPrefs.Save();
    }

    public static int GetBestScore()
    {
        return PlayerPrefs.GetInt(BestScoreKey, 0);
    }

    /// <summary>
    /// When no date is stored, today is written first. If the stored day differs from today, the
    /// day score is deleted and 0 is returned; the date itself is renewed only by SetBestDayScore.
    /// </summary>
    public static int GetBestDayScore()
    {
        if (!PlayerPrefs.HasKey(BestDayScoreDateKey))
        {
            PlayerPrefs.SetInt(BestDayScoreDateKey, Convert.ToInt32(DateTime.Now.Subtract(DateTime.MinValue).TotalDays));
            PlayerPrefs.Save();
        }

        var lastDay = PlayerPrefs.GetInt(BestDayScoreDateKey);
        if (lastDay != Convert.ToInt32(DateTime.Now.Subtract(DateTime.MinValue).TotalDays))
        {
            PlayerPrefs.DeleteKey(BestDayScoreKey);
            PlayerPrefs.Save();
        }

        return PlayerPrefs.GetInt(BestDayScoreKey, 0);
    }

    public static DateTime GetFirstGameStart()
    {
        // 0 means no start has been recorded; the first call stores the current ticks, and later
        // calls rebuild that same moment.
        var ret = ObscuredPrefs.GetLong("FirstGameStart", 0);

        if (ret == 0)
        {
            ret = DateTime.Now.Ticks;
            ObscuredPrefs.SetLong("FirstGameStart", ret);
            ObscuredPrefs.Save();
        }

        return new DateTime(ret);
    }

    public static int GetGameCount()
    {
        return ObscuredPrefs.GetInt(GamesCountKey, 0);
    }

    /// <summary>
    /// Increments the stored count and returns the new value, so the first call returns 1.
    /// </summary>
    public static int UpdateGameCount()
    {
        var count = ObscuredPrefs.GetInt(GamesCountKey, 0) + 1;
        ObscuredPrefs.SetInt(GamesCountKey, count);
        ObscuredPrefs.Save();
        return count;
    }

    /// <summary>
    /// Always records the last score. The best score is raised only by a strictly higher score, and
    /// the day best is compared through GetBestDayScore, which first clears a score from another
    /// day. The return value uses the best score read before the update, so a tie returns false.
    /// </summary>
    public static bool SaveScore(int currentScore)
    {
        PlayerPrefs.SetInt(LastScoreKey, currentScore);

        var bestScore = PlayerPrefs.GetInt(BestScoreKey, 0);
        if (currentScore > bestScore)
        {
            PlayerPrefs.SetInt(BestScoreKey, currentScore);
        }

        if (currentScore > GetBestDayScore())
        {
            SetBestDayScore(currentScore);
        }

        PlayerPrefs.Save();
        return currentScore > bestScore;
    }
}

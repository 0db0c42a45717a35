/*
 * Keeps the player's coins, per-pack points, kitten items, staff levels, purchases and unlocked
 * difficulty modes in memory, and persists them as one hash-checked binary record under the
 * "Signature" key in ObscuredPrefs. The static constructor of SecureItems loads that record on
 * first use. Every mutating method writes the whole record back through Save. LoadSignature also
 * takes a Base64 record from elsewhere, such as a cloud restore, and upgrades an older 44-byte
 * layout to the current 73-byte one. The static helpers below SecureItems turn staff levels into
 * prices and point totals into levels.
 */
using System;
using System.Collections.Generic;
using Assets.Game;
using Assets.Game.Enums;
using Assets.Game.Levels;
using static Assets.Game.World;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI.Enums;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Assets.Helpers
{
    public static class SecurePrefs
    {
        /// <summary>
        /// Holds the live save state. Any first access runs Load, so Kittens and Staffs are
        /// allocated before they are used.
        /// </summary>
        public static class SecureItems
        {
            #region Points
            private static ObscuredLong Points_3;
            private static ObscuredLong Points_0;
            private static ObscuredLong Points_1;
            private static ObscuredLong Points_2;
            /// <summary>
            /// Routes reads and writes to the field of the active pack. Ids 0, 1 and 2 have their
            /// own fields, and any other id, 3 included, shares Points_3. A compound update such as
            /// Points += n reads and writes the same pack's field.
            /// </summary>
            public static ObscuredLong Points
            {
                get
                {
                    switch (PackManager.CurentPackId)
                    {
                        case 0: return Points_0;
                        case 1: return Points_1;
                        case 2: return Points_2;
                        default: return Points_3;
                    }
                }
                set
                {
                    switch (PackManager.CurentPackId)
                    {
                        case 0: Points_0 = value; break;
                        case 1: Points_1 = value; break;
                        case 2: Points_2 = value; break;
                        default: Points_3 = value; break;
                    }
                }
            }
            #endregion

            static SecureItems()
            {
                Load();
            }

            /// <summary>
            /// Grants each product whose argument is true and which is not yet recorded.
            /// OnPurchaseSell also checks this, so calling it again with the same flags adds no
            /// more coins.
            /// </summary>
            public static void CheckPurchases(bool disableAds, bool buy1500, bool buy5000, bool buy25000, bool buy50000)
            {
                if (disableAds && !IsPurchase(PurchaseType.mbdisableads))
                {
                    OnPurchaseSell(PurchaseType.mbdisableads);
                }
                if (buy1500 && !IsPurchase(PurchaseType.mbbuy1500))
                {
                    OnPurchaseSell(PurchaseType.mbbuy1500);
                }
                if (buy5000 && !IsPurchase(PurchaseType.mbbuy5000))
                {
                    OnPurchaseSell(PurchaseType.mbbuy5000);
                }
                if (buy25000 && !IsPurchase(PurchaseType.mbbuy25000))
                {
                    OnPurchaseSell(PurchaseType.mbbuy25000);
                }
                if (buy50000 && !IsPurchase(PurchaseType.mbbuy50000))
                {
                    OnPurchaseSell(PurchaseType.mbbuy50000);
                }
            }

            //PURCHASES
            public static bool IsPurchase(PurchaseType type)
            {
                // Purchase is a bit set, so a type counts as bought only when all of its bits are
                // present.
                return (Purchase & type) == type;
            }

            public static void OnPurchaseSell(PurchaseType type)
            {
                // Recording the flag before crediting coins makes each coin pack pay out once,
                // however many times it is reported.
                if (IsPurchase(type)) return;
                Purchase |= type;
                switch (type)
                {
                    case PurchaseType.mbbuy1500:
                        // ChangeCoins saves on its own, and the Save after the switch also covers
                        // the ads flag, which credits no coins.
                        ChangeCoins(Coins + 1500);
                        break;
                    case PurchaseType.mbbuy5000:
                        ChangeCoins(Coins + 5000);
                        break;
                    case PurchaseType.mbbuy25000:
                        ChangeCoins(Coins + 25000);
                        break;
                    case PurchaseType.mbbuy50000:
                        ChangeCoins(Coins + 50000);
                        break;
                }
                Save();
                if (type == PurchaseType.mbbuy1500 || type == PurchaseType.mbbuy5000 || type == PurchaseType.mbbuy25000 || type == PurchaseType.mbbuy50000)
                {
                    // Only coin packs change the displayed balance, so only they refresh the score
                    // and coin display.
                    StaticRenderer.UpdateTimeScoreCoins(null, 0, GameCenterHelper.GetCoins(), true);
                }
            }

            private static PurchaseType Purchase
            {
                // The flags live in a single obscured byte, so PurchaseType values must fit in 8
                // bits to survive storage and the save record.
                get { return (PurchaseType)(byte)_purchase; }
                set { _purchase = (ObscuredByte)((byte)value); }
            }

            /// <summary>
            /// Shows how far the current pack's points have got between the start of this level and
            /// the start of the next. With ScoreStep S, level 1 spans 0 to 8S, so 4S points gives
            /// 4S / 8S = 50.
            /// </summary>
            public static int PointResiduePercent
            {
                get
                {
                    var maxValue = SecurePrefs.ConvertFromLevel(PointLevel + 1);
                    var minValue = SecurePrefs.ConvertFromLevel(PointLevel);
                    var valueRange = maxValue - minValue;
                    var residue = Points - minValue;
                    return Convert.ToInt32(((float)residue / valueRange) * 100f);
                }
            }

            public static ObscuredLong MaxPoints
            {
                get
                {
                    // Takes the highest total over all four pack fields, whichever pack is active.
                    return Math.Max(Math.Max(Points_2, Points_3), Math.Max(Points_0, Points_1));
                }
            }

            public static int MaxPointLevel
            {
                get
                {
                    return ConvertToLevel(MaxPoints);
                }
            }

            public static int PointLevel
            {
                get
                {
                    return ConvertToLevel(Points);
                }
            }
            /// <summary>
            /// Coins is the one balance shared by all packs. Kittens is indexed by KittenType and
            /// holds five item bits per kitten. Staffs holds the bought level of each StuffType,
            /// where 0 means not bought.
            /// </summary>
            public static ObscuredInt Coins;
            public static SecurePrefs.ItemFlag[] Kittens;
            public static byte[] Staffs;
            public static DateTime HpLastGet;
            /// <summary>
            /// The _lockedMode fields hold, per pack, the DifficultyFlags bits of modes already
            /// paid for. A set bit means the mode is open.
            /// </summary>
            private static ObscuredByte _purchase;

            private static ObscuredByte _lockedMode_3;
            private static ObscuredByte _lockedMode_0;
            private static ObscuredByte _lockedMode_1;
            private static ObscuredByte _lockedMode_2;


            #region Getting

            #region Money cost

            /// <summary>
            /// Sale value by kitten index: 0-3 give 30, 4-6 give 50, 7-9 give 100, 10-12 give 150,
            /// and 13 or more give 200.
            /// </summary>
            public static int GetKittenCost(int kittenIndex)
            {
                if (kittenIndex < 4) return 30;
                if (kittenIndex < 7) return 50;
                if (kittenIndex < 10) return 100;
                if (kittenIndex < 13) return 150;
                return 200;
            }

            public static void ChangeCoins(int coins)
            {
                Coins = coins;
                Save();
            }

            #endregion
            #region Points cost

            /// <summary>
            /// Adds to the active pack only, through the pack-routed Points property.
            /// </summary>
            public static void AppendPoints(int points)
            {
                Points += points;
                Save();
            }

            #endregion

            #region HP

            /// <summary>
            /// Both checks read the same HpLastGet stamp, so claiming either bonus restarts the
            /// 6-hour wait for both.
            /// </summary>
            public static bool IsGetHp { get { return (DateTime.Now - HpLastGet).TotalHours >= 6; } }
            public static bool IsGetMoney { get { return (DateTime.Now - HpLastGet).TotalHours >= 6; } }

            /// <summary>
            /// GetPrice with offset 1 gives the price of the level below the current one, so an
            /// unbought staff gives -1 and is clamped to 0. For example, Private at level 2 (100)
            /// plus Hospital at level 1 (500) gives 600 * 10 = 6000 HP, and the money bonus is 600
            /// / 20 = 30.
            /// </summary>
            public static int CalcHpBonus()
            {
                return (Math.Max(GetPrice(SecurePrefs.StuffType.Private, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Hospital, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Cafe, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Hotel, 1), 0)) * 10;
            }

            public static int CalcMoneyBonus()
            {
                return (Math.Max(GetPrice(SecurePrefs.StuffType.Private, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Hospital, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Cafe, 1), 0) +
                        Math.Max(GetPrice(SecurePrefs.StuffType.Hotel, 1), 0)) / 20;
            }

            /// <summary>
            /// If the bonus works out to zero or less, the out value keeps that amount, false is
            /// returned and the timer is not reset. The player can then try again as soon as some
            /// staff is bought.
            /// </summary>
            public static bool TryGetMoney(out int money)
            {
                if (!IsGetMoney)
                {
                    money = 0;
                    return false;
                }
                money = CalcMoneyBonus();
                if (money <= 0)
                {
                    return false;
                }
                HpLastGet = DateTime.Now;
                ChangeCoins(Coins + money);
                return true;
            }

            public static bool TryGetHp(out int hp)
            {
                if (!IsGetHp)
                {
                    hp = 0;
                    return false;
                }

                hp = CalcHpBonus();
                if (hp <= 0)
                {
                    return false;
                }
                HpLastGet = DateTime.Now;
                AppendPoints(hp);

                return true;
            }
            #endregion

            public static bool TryBuyStaff(StuffType staff)
            {
                // A cost of -1 means the staff is already at its highest level.
                var cost = GetPrice(staff);
                if (cost == -1 || cost > Coins)
                {
                    return false;
                }
                // Staffs is written before Save, so the new level and the reduced coins are stored
                // in the same record.
                Coins -= cost;
                Staffs[(byte)staff] += 1;
                Save();
                return true;
            }

            #endregion
            #region Setting

            /// <summary>
            /// Counts only kittens that have all five item bits.
            /// </summary>
            public static int KittensCount
            {
                get
                {
                    var count = 0;
                    for (int i = 0; i < Kittens.Length; i++)
                    {
                        if (HasAllFlag(Kittens[i])) count++;
                    }
                    return count;
                }
            }

            /// <summary>
            /// Any HardMode value not listed maps to Easy.
            /// </summary>
            private static DifficultyFlags TranslateMode(HardMode mode)
            {
                switch (mode)
                {
                    case HardMode.Easy: return DifficultyFlags.Easy;
                    case HardMode.Medium: return DifficultyFlags.Medium;
                    case HardMode.Hard: return DifficultyFlags.Hard;
                    case HardMode.NightMare: return DifficultyFlags.NightMare;
                }
                return DifficultyFlags.Easy;
            }

            /// <summary>
            /// Returns false when the mode is already open, which also covers Easy. Affordability
            /// is checked against GameCenterHelper's coin count, and the cost is taken through
            /// GameCenterHelper.AddCoins, not through Coins. When isFree is true, the mode is
            /// opened without checking or charging coins.
            /// </summary>
            public static bool PayForMode(HardMode mode, bool isFree = false)
            {
                if (!IsModeLocked(mode)) return false;
                var cost = GameCenterHelper.GetModePrice(mode);
                if (!isFree && cost > GameCenterHelper.GetCoins()) return false;
                var packId = PackManager.CurentPackId;
                var myMode = TranslateMode(mode);
                switch (packId)
                {
                    case 0:
                        _lockedMode_0 |= (byte)myMode;
                        break;
                    case 1:
                        _lockedMode_1 |= (byte)myMode;
                        break;
                    case 2:
                        _lockedMode_2 |= (byte)myMode;
                        break;
                    case 3:
                        _lockedMode_3 |= (byte)myMode;
                        break;
                }

                if (!isFree) GameCenterHelper.AddCoins(-cost);
                Save();
                return true;
            }

            /// <summary>
            /// A packId of -1 means the active pack. Easy is never locked, and any other mode is
            /// locked until its bit is set in that pack's byte.
            /// </summary>
            public static bool IsModeLocked(HardMode mode, int packId = -1)
            {
                if (mode == HardMode.Easy) return false;
                if (packId == -1) packId = PackManager.CurentPackId;
                var myMode = TranslateMode(mode);
                var lockedModes = DifficultyFlags.Easy;
                switch (packId)
                {
                    case 0:
                        lockedModes = (DifficultyFlags)(byte)_lockedMode_0;
                        break;
                    case 1:
                        lockedModes = (DifficultyFlags)(byte)_lockedMode_1;
                        break;
                    case 2:
                        lockedModes = (DifficultyFlags)(byte)_lockedMode_2;
                        break;
                    case 3:
                        lockedModes = (DifficultyFlags)(byte)_lockedMode_3;
                        break;
                }
                return (lockedModes & myMode) != myMode;
            }

            /// <summary>
            /// Scans kittens in index order and keeps at most the first two incomplete ones. It
            /// picks one of them at random and then picks one of the five items at random. If that
            /// item is already owned, it falls back to the first missing item, checking One through
            /// Five in order. When every kitten is complete, it returns false with Valentine and
            /// None as placeholder outputs.
            /// </summary>
            public static bool GetRandomItem(out KittenType outKitten, out ItemFlag outItem)
            {
                var haveIncomplete = new List<KittenType>();
                for (int i = 0; i < Kittens.Length; i++)
                {
                    var item = Kittens[i];
                    if (!HasAllFlag(item))
                    {
                        haveIncomplete.Add((KittenType) i);
                    }
                    if (haveIncomplete.Count == 2) break;
                }

                if (haveIncomplete.Count == 0)
                {
                    outKitten = KittenType.Valentine;
                    outItem = ItemFlag.None;
                    return false;
                }
                outKitten = haveIncomplete[StaticRenderer.Rand.Next(0, haveIncomplete.Count)];
                var kittenItems = Kittens[(byte)outKitten];
                ItemFlag randFlag;
                // Next(0, 5) returns 0 to 4, and both 0 and any other value fall to the default
                // branch, which gives One.
                switch (StaticRenderer.Rand.Next(0, 5))
                {
                    case 1:
                        randFlag = ItemFlag.Two;
                        break;
                    case 2:
                        randFlag = ItemFlag.Three;
                        break;
                    case 3:
                        randFlag = ItemFlag.Four;
                        break;
                    case 4:
                        randFlag = ItemFlag.Five;
                        break;
                    default:
                        randFlag = ItemFlag.One;
                        break;
                }
                // Written on an instance, this call binds to System.Enum.HasFlag and not to the
                // extension below, because C# prefers instance methods. Both test that all bits of
                // the flag are set.
                if (kittenItems.HasFlag(randFlag))
                {
                    if (!kittenItems.HasFlag(ItemFlag.One))
                    {
                        outItem = ItemFlag.One;
                    }
                    else if (!kittenItems.HasFlag(ItemFlag.Two))
                    {
                        outItem = ItemFlag.Two;
                    }

                    else if (!kittenItems.HasFlag(ItemFlag.Three))
                    {
                        outItem = ItemFlag.Three;
                    }
                    else if (!kittenItems.HasFlag(ItemFlag.Four))
                    {
                        outItem = ItemFlag.Four;
                    }
                    else if (!kittenItems.HasFlag(ItemFlag.Five))
                    {
                        outItem = ItemFlag.Five;
                    }
                    else
                    {
                        outItem = ItemFlag.None;
                        return false;
                    }
                }
                else
                {
                    outItem = randFlag;
                }

                return true;
            }

            public static void SellKitten(int kittenIndex)
            {
                // A negative index is taken as "nothing selected" and ignored. Selling clears all
                // five items of the kitten and then pays its GetKittenCost value.
                if (kittenIndex < 0) return;
                var cost = GetKittenCost(kittenIndex);
                Kittens[kittenIndex] = SecurePrefs.ItemFlag.None;
                ChangeCoins(Coins + cost);
                Save();
                Audios.PlayGetMoney();
            }

            /// <summary>
            /// Returns true when the kitten has all five items after the OR. In that case the
            /// kitten's bonus points go to the active pack.
            /// </summary>
            public static bool SetKittenItem(KittenType kitten, ItemFlag item)
            {
                bool bonusAdd = false;
                Kittens[(byte)kitten] |= item;
                if (HasAllFlag(Kittens[(byte)kitten]))
                {
                    AppendPoints(GetBonusPoints(kitten));
                    bonusAdd = true;
                }
                Save();
                return bonusAdd;
            }

            /// <summary>
            /// Record layout: bytes 0-3 hash, 4-7 Coins, 8-15 Points_3, then one byte per kitten
            /// (16), one byte per staff (4), 8 bytes of HpLastGet ticks, 8 bytes each for Points_0,
            /// Points_1 and Points_2, one purchase byte and one mode byte for each of the four
            /// packs. That is 4 + 4 + 8 + 16 + 4 + 8 + 24 + 1 + 4 = 73.
            /// </summary>
            private static void Save()
            {
                var signature = new byte[73];
                // Writing starts at 4 because the hash goes into the first four bytes only after
                // everything else has been written.
                var bIndex = 4;

                foreach (var b in BitConverter.GetBytes((int)Coins))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }
                foreach (var b in BitConverter.GetBytes((long)Points_3))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }

                foreach (var kitten in Kittens)
                {
                    var kittenFlags = (byte)kitten;
                    signature[bIndex] = kittenFlags;
                    bIndex++;
                }

                foreach (var s in Staffs)
                {
                    signature[bIndex] = s;
                    bIndex++;
                }

                foreach (var b in BitConverter.GetBytes(HpLastGet.Ticks))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }
                foreach (var b in BitConverter.GetBytes((long)Points_0))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }
                foreach (var b in BitConverter.GetBytes((long)Points_1))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }
                foreach (var b in BitConverter.GetBytes((long)Points_2))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }

                signature[bIndex] = (byte)Purchase;
                bIndex++;

                //BUY NEW MODES
                signature[bIndex] = _lockedMode_0;
                bIndex++;
                signature[bIndex] = _lockedMode_1;
                bIndex++;
                signature[bIndex] = _lockedMode_2;
                bIndex++;
                signature[bIndex] = _lockedMode_3;
                bIndex++;
                // This check only fires if the Kittens or Staffs sizes change; the record is then
                // logged and still saved.
                if (bIndex != 73)
                {
                    Debug.Log("Save Index != 73");
                }

                // Compute skips the first four bytes, so the hash covers exactly the data and can
                // be written into the reserved slot without changing itself.
                var hash = Compute(signature);
                bIndex = 0;
                foreach (var b in BitConverter.GetBytes(hash))
                {
                    signature[bIndex] = b;
                    bIndex++;
                }
                ObscuredPrefs.SetString("Signature", Convert.ToBase64String(signature));
                ObscuredPrefs.Save();
            }

            /// <summary>
            /// Returns false for an empty record, after seeding a new game, and also for a hash
            /// mismatch, which leaves all fields unchanged. Returns true after reading a record
            /// with a valid hash. The length selects the layout: 44 bytes ends after HpLastGet, 69
            /// bytes adds the three pack totals and the purchase byte, and 73 bytes adds the four
            /// mode bytes.
            /// </summary>
            public static bool LoadSignature(string signature, bool isRestoreFromCloud = false)
            {
                if (string.IsNullOrEmpty(signature))
                {
                    // New game: coins come from the GameCenterHelper.CoinsKey entry, the first
                    // kitten gets item One, and Private starts at level 1. HpLastGet is set two
                    // days back so the 6-hour bonus is available at once.
                    Coins = ObscuredPrefs.GetInt(GameCenterHelper.CoinsKey);
                    Kittens[0] |= ItemFlag.One;
                    Staffs[0] = 1;
                    HpLastGet = DateTime.Now.AddDays(-2);
                    Save();
                    return false;
                }
                var signatureUncrypt = Convert.FromBase64String(signature);
                // The first four bytes must equal the hash of the rest. Any mismatch rejects the
                // whole record before any field is overwritten.
                var hash = BitConverter.ToInt32(signatureUncrypt, 0);
                var c = Compute(signatureUncrypt);
                if (hash != c)
                {
                    return false;
                }
                var bIndex = 4;
                Coins = BitConverter.ToInt32(signatureUncrypt, bIndex);
                bIndex += 4;
                Points_3 = BitConverter.ToInt64(signatureUncrypt, bIndex);
                bIndex += 8;

                // Exactly 16 kitten bytes and 4 staff bytes are read, matching the sizes Load
                // allocates and Save writes.
                for (int i = 0; i < 16; i++)
                {
                    Kittens[i] = (ItemFlag)signatureUncrypt[bIndex];
                    bIndex += 1;
                }

                for (int i = 0; i < 4; i++)
                {
                    Staffs[i] = (signatureUncrypt[bIndex]);
                    bIndex += 1;
                }

                HpLastGet = new DateTime(BitConverter.ToInt64(signatureUncrypt, bIndex));
                bIndex += 8;
                // In a 44-byte record, Points_3 holds the only total. The per-pack totals and mode
                // bytes come from GameCenterHelper instead, and the purchase byte is not read.
                if (signatureUncrypt.Length == 44)
                {
                    GameCenterHelper.UpdateToNewSkillVersion(Points_3);
                    Points_0 = GameCenterHelper.GetPoints(0);
                    Points_1 = GameCenterHelper.GetPoints(1);
                    Points_2 = GameCenterHelper.GetPoints(2);

                    _lockedMode_0 = (byte)GameCenterHelper.GetObsolettePackModes(0);
                    _lockedMode_1 = (byte)GameCenterHelper.GetObsolettePackModes(1);
                    _lockedMode_2 = (byte)GameCenterHelper.GetObsolettePackModes(2);
                    _lockedMode_3 = (byte)GameCenterHelper.GetObsolettePackModes(3);

                    if (isRestoreFromCloud && !GameCenterHelper.IsFreeGame)
                    {
                        // On a cloud restore in a non-free game, each of packs 0-2 is raised to at
                        // least the Points_3 total.
                        if (Points_0 < Points_3) Points_0 = Points_3;
                        if (Points_1 < Points_3) Points_1 = Points_3;
                        if (Points_2 < Points_3) Points_2 = Points_3;
                    }
                }
                else
                {
                    Points_0 = BitConverter.ToInt64(signatureUncrypt, bIndex);
                    bIndex += 8;
                    Points_1 = BitConverter.ToInt64(signatureUncrypt, bIndex);
                    bIndex += 8;
                    Points_2 = BitConverter.ToInt64(signatureUncrypt, bIndex);
                    bIndex += 8;
                    Purchase = (PurchaseType)signatureUncrypt[bIndex];
                    bIndex += 1;

                    //BUY NEW MODES
                    if (signatureUncrypt.Length > 69)
                    {
                        // Records of 69 bytes have no mode bytes, so the _lockedMode fields keep
                        // their current values.
                        _lockedMode_0 = signatureUncrypt[bIndex];
                        bIndex++;
                        _lockedMode_1 = signatureUncrypt[bIndex];
                        bIndex++;
                        _lockedMode_2 = signatureUncrypt[bIndex];
                        bIndex++;
                        _lockedMode_3 = signatureUncrypt[bIndex];
                        bIndex++;
                        if (bIndex != 73)
                        {
                            Debug.Log("Save Index != 73");
                        }
                    }
                }
                // Rewriting after a migration or a cloud restore stores the data in the current
                // 73-byte layout under the local key.
                if (isRestoreFromCloud || signatureUncrypt.Length == 44)
                {
                    Save();
                }
                return true;
            }


            private static void Load()
            {
                // Both arrays must exist before LoadSignature, which writes into them by index
                // even for a new game. KittenType.Scientist + 1 gives 16 entries.
                Kittens = new ItemFlag[(byte) KittenType.Scientist + 1];
                Staffs = new byte[4];
                var signatureCrypt = ObscuredPrefs.GetString("Signature");
                // A malformed record, such as bad Base64 or one too short for its reads, throws.
                // The message is logged and the state stays as far as it was loaded.
                try
                {
                    LoadSignature(signatureCrypt);
                }
                catch (Exception exc)
                {
                    Debug.Log(exc.Message);
                }
            }

            #endregion






            /// <summary>
            /// Each byte from start onward is XORed into the running value, which is then
            /// multiplied by p with int wraparound. The shift-and-add and shift-and-XOR steps at
            /// the end spread the bits further. unchecked is needed because the start constant is
            /// above int.MaxValue.
            /// </summary>
            private static int Compute(byte[] data, int start = 4)
            {
                const int p = 16777619;
                var hash = unchecked((int)2166136261);
                for (int i = start; i < data.Length; i++)
                {
                    hash = (hash ^ data[i]) * p;
                }
                hash += hash << 13;
                hash = hash ^ (hash >> 7);
                hash += hash << 3;
                hash = hash ^ (hash >> 17);
                hash += hash << 5;
                return hash;
            }
        }

        /// <summary>
        /// Each value is both the index into Kittens and the position of that kitten's byte in the
        /// save record, so existing values must not be renumbered.
        /// </summary>
        public enum KittenType : byte
        {
            Valentine = 0,
            BirthDay = 1,
            Halloween = 2,
            HappyNewYear = 3,

            Supercat = 4,
            Apache = 5,
            Mage = 6,
            Lord = 7,

            Pirate = 8,
            Cowboy = 9,

            Doctor = 10,
            Cook = 11,
            Fitness = 12,

            Retro = 13,
            Artist = 14,
            Scientist = 15
        }

        public static int GetImageIndex(StuffType staff)
        {
            // A staff's level maps to image index level - 1, so an unbought staff at level 0 gives
            // -1.
            var staffLevel = SecureItems.Staffs[(byte) staff];
            return staffLevel - 1;
        }

        public static bool IsHasNoBuyStaff()
        {
            // True only when every staff is at its highest level, since GetPrice returns -1 past
            // the end of each price list.
            return GetPrice(StuffType.Private, 0) == -1 &&
                   GetPrice(StuffType.Hospital, 0) == -1 &&
                   GetPrice(StuffType.Cafe, 0) == -1 &&
                   GetPrice(StuffType.Hotel, 0) == -1;
        }
        public static bool MayBuyStaff()
        {
            // && binds tighter than ||, so each line reads as "affordable and still buyable". The
            // result is true when any single staff qualifies.
            return SecureItems.Coins >= GetPrice(StuffType.Private, 0) && GetPrice(StuffType.Private, 0) > 0 ||
                   SecureItems.Coins >= GetPrice(StuffType.Hospital, 0) && GetPrice(StuffType.Hospital, 0) > 0 ||
                   SecureItems.Coins >= GetPrice(StuffType.Cafe, 0) && GetPrice(StuffType.Cafe, 0) > 0 ||
                   SecureItems.Coins >= GetPrice(StuffType.Hotel, 0) && GetPrice(StuffType.Hotel, 0) > 0;
        }

        /// <summary>
        /// Five bits per kitten, one per item. A kitten is complete when all five are set.
        /// </summary>
        [Flags]
        public enum ItemFlag : byte
        {
            None = 0,
            One = 1,
            Two = 2, //10
            Three = 4, //100
            Four = 8, //1000
            Five = 16 //10000
        }

        public static bool HasFlag(this ItemFlag item, ItemFlag flag)
        {
            return (item & flag) == flag;
        }

        /// <summary>
        /// Equivalent to the byte having all of bits 1, 2, 4, 8 and 16 set, that is (item &amp; 31)
        /// == 31.
        /// </summary>
        public static bool HasAllFlag(this ItemFlag item)
        {
            return HasFlag(item, ItemFlag.One) && HasFlag(item, ItemFlag.Two) && HasFlag(item, ItemFlag.Three) && HasFlag(item, ItemFlag.Four) && HasFlag(item, ItemFlag.Five);
        }

        public static bool HasAnyFlag(this ItemFlag item)
        {
            return HasFlag(item, ItemFlag.One) || HasFlag(item, ItemFlag.Two) || HasFlag(item, ItemFlag.Three) || HasFlag(item, ItemFlag.Four) || HasFlag(item, ItemFlag.Five);
        }


        public enum StuffType : byte
        {
            Private = 0,
            Hospital = 1,
            Cafe = 2,
            Hotel = 3
        }

        /// <summary>
        /// Gives the price of the staff's next level. Offset 1 instead gives the price of the level
        /// already bought. Private has five steps, Hospital three, Cafe three and Hotel four. Any
        /// level beyond those, or below 0 after the offset, returns -1.
        /// </summary>
        public static int GetPrice(StuffType staff, int offset = 0)
        {
            switch (staff)
            {
                case StuffType.Private:

                    // The byte level minus the int offset is an int, so level 0 with offset 1
                    // gives -1, which matches no case.
                    switch (SecureItems.Staffs[(byte)StuffType.Private] - offset)
                    {
                        case 0:
                            return 50;
                        case 1:
                            return 100;
                        case 2:
                            return 500;
                        case 3:
                            return 1000;
                        case 4:
                            return 3000;
                        default: break;
                    }
                    break;

                case StuffType.Hospital:
                    switch (SecureItems.Staffs[(byte)StuffType.Hospital] - offset)
                    {
                        case 0:
                            return 500;
                        case 1:
                            return 1500;
                        case 2:
                            return 3000;
                    }
                    break;

                case StuffType.Cafe:
                    switch (SecureItems.Staffs[(byte)StuffType.Cafe] - offset)
                    {
                        case 0:
                            return 1000;
                        case 1:
                            return 2000;
                        case 2:
                            return 4000;
                    }
                    break;

                case StuffType.Hotel:
                    switch (SecureItems.Staffs[(byte)StuffType.Hotel] - offset)
                    {
                        case 0:
                            return 1500;
                        case 1:
                            return 3000;
                        case 2:
                            return 5000;
                        case 3:
                            return 10000;
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Points added to the active pack when a kitten's fifth item is set. Any value outside the
        /// enum gives 0.
        /// </summary>
        public static int GetBonusPoints(this KittenType kitten)
        {
            switch (kitten)
            {
                case KittenType.Valentine:
                    return 50000;
                case KittenType.BirthDay:
                    return 60000;
                case KittenType.Halloween:
                    return 70000;
                case KittenType.HappyNewYear:
                    return 80000;
                
                case KittenType.Supercat:
                    return 100000;
                case KittenType.Apache:
                    return 150000;
                case KittenType.Mage:
                    return 120000;
                case KittenType.Lord:
                    return 160000;

                case KittenType.Pirate:
                    return 200000;
                case KittenType.Cowboy:
                    return 180000;

                case KittenType.Doctor:
                    return 250000;
                case KittenType.Cook:
                    return 300000;
                case KittenType.Fitness:
                    return 280000;

                case KittenType.Retro:
                    return 500000;
                case KittenType.Artist:
                    return 600000;
                case KittenType.Scientist:
                    return 550000;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// With ScoreStep S, the points are scaled to points * 2 / S, the square root is truncated
        /// to an int and divided by 4, and 1 is added. For example, 8S gives sqrt(16) = 4, and 4 /
        /// 4 = 1, so level 2. 31S gives sqrt(62) truncated to 7, and 7 / 4 = 1, which is also level
        /// 2. 32S gives sqrt(64) = 8, so level 3.
        /// </summary>
        public static int ConvertToLevel(long points)
        {
            return 1 + ((int)Math.Sqrt((double)(points * 2 / HardSchemas.ScoreStep))/4);
        }

        /// <summary>
        /// Gives the lowest point total of a level: ((level - 1) * 4)^2 * S / 2. Level 1 gives 0,
        /// level 2 gives 8S and level 3 gives 32S. These match the boundaries of ConvertToLevel,
        /// and levels below 1 are clamped to 0.
        /// </summary>
        public static long ConvertFromLevel(int level)
        {
            return Convert.ToInt64(Math.Pow((Math.Max(level-1, 0))*4,2)*HardSchemas.ScoreStep/2d);
        }
    }
}

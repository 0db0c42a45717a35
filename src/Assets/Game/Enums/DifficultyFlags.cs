using System;

namespace Assets.Game.Enums
{
    /// <summary>
    /// Unlocked modes of a pack, one bit per HardMode, kept as one byte in the signed save.
    /// </summary>
    [Flags]
    public enum DifficultyFlags : byte
    {
        Easy = 1,
        Medium = 2,
        Hard = 4,
        NightMare = 8
    }
}

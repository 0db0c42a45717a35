namespace Assets
{
    /// <summary>
    /// Kind of a ball, stored as one byte in saves. B1 to B7 are the plain colours 0..6; the
    /// specials start at StaticRenderer.ColorMax (7). Every value stays below 11 because it indexes
    /// the pack colour arrays, and PackActive3 to Electro are consecutive for the roulette.
    /// </summary>
    public enum BallType : byte
    {
        B1 = 0,
        B2 = 1,
        B3 = 2,
        B4 = 3,
        B5 = 4,
        B6 = 5,
        B7 = 6,
        Immortal = 7,
        Multi = 8,
        Bomb = 9,
        Electro = 10,
        PackActive3 = Multi,
        Default = B1
    }
}

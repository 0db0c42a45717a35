namespace Assets.Game.Enums
{
    /// <summary>
    /// Pose of the mascot; the canvas child "Mascots/&lt;packId&gt;_&lt;MascotType&gt;" shows it.
    /// </summary>
    public enum MascotType
    {
        None,
        Splash,
        Settings,
        Point,
        ThumbsUp,
        Sad
    }
}

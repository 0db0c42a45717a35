/*
 * Two device kinds, phone and tablet, as plain enum values.
 */
namespace Assets.Game.Enums
{
    public enum DriveType
    {
        Phone,
        Tablet
    }
}

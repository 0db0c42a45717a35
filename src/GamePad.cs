using UnityEngine;

/// <summary>
/// Touch input in world units, and the ids handed to new balls.
/// </summary>
public static class GamePad
{
    public static int NextId;

    /// <summary>
    /// True on the frame of a touch, with the touched point in world units.
    /// </summary>
    public static bool HitTest(out Vector2 coords)
    {
        coords = new Vector2();
        if (!Input.GetMouseButtonDown(0))
        {
            return false;
        }
        coords = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        return true;
    }

    public static int GetNextId()
    {
        return NextId++;
    }
}

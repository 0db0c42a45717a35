/*
 * Chooses whether the device is treated as a phone or a tablet and lays out the play field for
 * portrait or landscape. CheckOrientation uses the screen aspect in the editor or web player and
 * the physical diagonal on Android and iOS, locks autorotation, then calls ChangeOrientation.
 * ChangeOrientation sets the World size, the physics half extents and the camera size, then places
 * the next-ball slots, walls, floor, roof and GUI rectangles from those values.
 */
using System;
using System.Linq;
using Assets.Game;
using UnityEngine;
using Assets.Game.Enums;

public class OrientationManager : MonoBehaviour
{
    /// <summary>
    /// Set only when a phone-type device is wider than tall, in which case ChangeOrientation is not
    /// called.
    /// </summary>
    public static bool IsLandscapeOrientationCalc = false;

    public static bool WallSpriteEnabled = false;

    public static void CheckOrientation()
    {
        // Phone is the default, including on every platform other than the editor, web player,
        // Android and iOS.
        DriveType currentDriveType = DriveType.Phone;
        if (Application.isEditor || Application.isWebPlayer)
        {
            if (Screen.width > Screen.height)
            {
                currentDriveType = DriveType.Tablet;
            }
            else
            {
                currentDriveType = DriveType.Phone;
            }
        }
        else if (Application.platform == RuntimePlatform.Android ||
                 Application.platform == RuntimePlatform.IPhonePlayer)
        {
            try
            {
                // Diagonal in inches from pixel size and dpi. For example, 1080x1920 at 400 dpi is
                // 2.7 by 4.8 inches, about 5.5 diagonal, so a phone; 6 inches or more counts as a
                // tablet.
                var widthInches = Screen.width / Screen.dpi;
                var heightInches = Screen.height / Screen.dpi;
                double diagonalInches = Mathf.Sqrt(Mathf.Pow(widthInches, 2) + Mathf.Pow(heightInches, 2));
                if (diagonalInches >= 6)
                {
                    currentDriveType = DriveType.Tablet;
                }
                else
                {
                    currentDriveType = DriveType.Phone;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                currentDriveType = DriveType.Phone;
            }
        }
        // Tablets have all autorotation turned off and keep the orientation the screen currently
        // has; phones are forced to portrait.
        if (currentDriveType == DriveType.Tablet)
        {
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            if (Screen.width > Screen.height)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                ChangeOrientation(true);
            }
            else
            {
                Screen.orientation = ScreenOrientation.Portrait;
                ChangeOrientation(false);
            }
        }
        else
        {
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.orientation = ScreenOrientation.Portrait;

            // If the screen is not taller than wide, no layout is done here and only the flag is
            // set.
            if (Screen.width < Screen.height)
            {
                ChangeOrientation(false);
            }
            else
            {
                IsLandscapeOrientationCalc = true;
            }
        }
    }

    public static bool IsLandscapeOrientation = false;
    /// <summary>
    /// Landscape uses a play width of two thirds of the screen height. Half width is fixed at 160
    /// and the camera half height is 240 scaled by aspect / 1.5, so a 3:2 aspect gives 240 and a
    /// 16:9 one about 284.
    /// </summary>
    public static void ChangeOrientation(bool isLandscape)
    {
        IsLandscapeOrientation = isLandscape;

        float ratio;
        ratio = Camera.main.pixelHeight/(float) Camera.main.pixelWidth;
        if (isLandscape)
        {
            World.Width = (int)(Screen.height * 0.66f);
            World.Height = Screen.height;

        }
        else
        {
            World.Width = Screen.width;
            World.Height = Screen.height;
        }
        if (isLandscape)
        {
            ratio = Camera.main.pixelWidth/(float) Camera.main.pixelHeight;
        }
        float coef = ratio/1.5f;
        World.Phisics.HalfWidth = 160f;
        World.Phisics.HalfHeight = 240f*coef;
        Camera.main.orthographicSize = World.Phisics.HalfHeight;
        var leftIndent = 85;
            var wallIndent = 15;
            // Places the objects named NextBall1 to NextBall4 20 units apart, starting at x 85, at
            // y = -HalfHeight + 14. Single throws if a name is missing or repeated.
            for (int i = 0; i < 4; i++)
            {
                var nextBall = FindObjectsOfType<GameObject>().Single(p => p.name == "NextBall" + (i + 1));
                nextBall.transform.position = new Vector3(leftIndent + 20*i,
                    -World.Phisics.HalfHeight + 14,
                    nextBall.transform.position.z);
            }

        if (isLandscape)
        {
            wallIndent = 15;
            WallSpriteEnabled = true;
            // The offset is added to the current position, so each landscape call moves the
            // mascots another 50 units left.
            var mascots = World.Gui.Canvas.transform.FindChild("Mascots");
            mascots.transform.localPosition += new Vector3(-50, 0, 0);

        }
        else
        {
            WallSpriteEnabled = false;
        }

        // The walls sit HalfWidth + 20 from the centre, the roof half a ball beyond -HalfHeight,
        // and the floor a ball height minus 12 beyond HalfHeight; the y values are rounded to
        // whole units.
        World.Phisics.FloorTransform.position = new Vector3(World.Phisics.CameraTransform.position.x, Convert.ToInt32(World.Phisics.CameraTransform.position.y + World.Phisics.HalfHeight+ World.Phisics.BallSize.y -12), World.Phisics.CameraTransform.position.z);
        World.Phisics.WallR.transform.position = new Vector3(World.Phisics.HalfWidth + wallIndent + 5, Convert.ToInt32(World.Phisics.WallR.transform.position.y), World.Phisics.WallR.transform.position.z);
        World.Phisics.WallL.transform.position = new Vector3(-World.Phisics.HalfWidth - wallIndent - 5, Convert.ToInt32(World.Phisics.WallL.transform.position.y), World.Phisics.WallL.transform.position.z);
        World.Phisics.Roof.transform.position = new Vector3(0, Convert.ToInt32(-World.Phisics.HalfHeight - World.Phisics.BallSize.y / 2), World.Phisics.Roof.transform.position.z);

        // The GUI window is inset by a sixth of the play area on each side, so it spans two thirds
        // of it. In landscape it shifts right by the side margin, and the score X follows that
        // same margin.
        float x = World.Width/6f;
        float y = World.Height/6f;

        World.Gui.ScoreX = 10;
        if (isLandscape)
        {
            x += (Screen.width - World.Width)/2;
                World.Gui.ScoreX = (Screen.width - World.Width) / 2;

        }
        World.Gui.Offset = new Vector2(World.Width/32f, World.Height/32f);
        World.Gui.WindowRect = new Rect(x, y, World.Width - World.Width/3f, World.Height - y*2);

        World.Gui.Title = World.Gui.WindowRect.height/10f;
        // Button height splits what remains of the window after the title and six offsets into
        // five equal parts.
        World.Gui.ButtonHeight = (World.Gui.WindowRect.height - 6*World.Gui.Offset.x - World.Gui.Title)/5f;

        World.StaticRenderer.EmptyBallTransform.position = new Vector3(0, Convert.ToInt32(-World.Phisics.HalfHeight), World.StaticRenderer.EmptyBallTransform.position.z);
    }

 
}

/*
 * Picks the sprites and tint for balls and the playing field from the active pack and the
 * digit-ball setting, and builds ball objects from them. The sprite fields are assigned on the
 * component in the editor. The pack id and its colour table come from PackManager, which installs
 * the colours when a pack is applied. CreateBall ties these together: it instantiates the sphere
 * prefab, then sets the sprite from GetBallSprite and the tint from GetBallColor.
 */
using Assets.Packs;
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class PackFactoryScript : MonoBehaviour
    {
        public Sprite BackroundMagnet;
        public Sprite BackroundAll;
        public Font KorFont, MainFont;

        public Sprite ElectroOn,
            BombOn,
            BombOff,
            MagnetMediumField,
            MagnetHardField,
            MagnetNightmareField,
            MagnetField,
            MagnetBall,
            MagnaField,
            MagnaBall,
            ForestField,
            ForestBall,
            GlassField,
            GlassBall,
            Shadow,
            AspenField;

        public Sprite[] KittenItems;
        public Sprite[] Kittens;

        public Sprite ButtonOn, ButtonOff;

        public Sprite StarOn, StarOff;

        public Sprite BallsColors;
        public Sprite BallsDigits;

        /// <summary>
        /// Fetched from the main camera's components on the first CreateBall call, then reused for
        /// every later ball.
        /// </summary>
        private PrefubFactoryScript _prefubScript;
        
        /// <summary>
        /// In digit mode the tint is white, so a SpriteRenderer shows the sprite's own pixels
        /// unchanged. Otherwise the ball type's byte value indexes the colour table that the
        /// current pack installed, and each pack in PackManager installs 11 entries.
        /// </summary>
        public Color GetBallColor(BallType type)
        {
            if (GameCenterHelper.IsDigitsBalls())
                return Color.white;

            return Game.World.StaticRenderer.Colors[(byte)type];
        }

        public Sprite GetBallSprite(BallType type)
        {
            // Digit mode ignores the pack and takes sprites from NoColorBalls. The seven numbered
            // types use their own byte value as the index, bombs and immortals share entry 7,
            // electro balls use entry 9, and any other type falls back to entry 8.
            if (GameCenterHelper.IsDigitsBalls())
            {
                switch (type)
                {
                    case BallType.B1:
                    case BallType.B2:
                    case BallType.B3:
                    case BallType.B4:
                    case BallType.B5:
                    case BallType.B6:
                    case BallType.B7:
                        return Game.World.Prefabs.Factory.NoColorBalls[(byte)type];
                    case BallType.Bomb:
                    case BallType.Immortal:
                        return Game.World.Prefabs.Factory.NoColorBalls[7];
                    case BallType.Electro:
                        return Game.World.Prefabs.Factory.NoColorBalls[9];
                    default:
                        return Game.World.Prefabs.Factory.NoColorBalls[8];
                }
            }
            // Pack ids 1 to 3 each have their own ball sprite. Any other id, including 0 for the
            // forest pack and -1 before a pack is chosen, gets ForestBall.
            switch (PackManager.CurentPackId)
            {
                case 1:
                    return GlassBall;
                case 2:
                    return MagnaBall;
                case 3:
                    return MagnetBall;
                default:
                    return ForestBall;
            }
        }

        public Sprite GetFieldSprite()
        {
            switch (PackManager.CurentPackId)
            {
                case 1:
                    return GlassField;
                case 2:
                    return MagnaField;
                case 3:
                    // Only the magnetic pack changes its field with the last hard mode; any mode
                    // other than Easy, Medium or Hard gets the nightmare field.
                    switch (GameCenterHelper.GetLastHardMode())
                    {
                        case Helpers.Contracts.HardMode.Easy:
                            return MagnetField;
                        case Helpers.Contracts.HardMode.Medium:
                            return MagnetMediumField;
                        case Helpers.Contracts.HardMode.Hard:
                            return MagnetHardField;
                        default:
                            return MagnetNightmareField;
                    }
                default:
                    return ForestField;
            }
        }

        public GameObject CreateBall(BallType type)
        {
            if (_prefubScript == null)
            {
                lock (this)
                {
                    if (_prefubScript == null)
                    {
                        _prefubScript=Camera.main.GetComponent<PrefubFactoryScript>();
                    }
                }
            }
            // The prefab must carry a SpriteRenderer, because its sprite and colour are set right
            // after instantiation.
            var sphere = (GameObject)Instantiate(_prefubScript.SpherePrefab);
            var image = sphere.GetComponent<SpriteRenderer>();
            image.sprite = GetBallSprite(type);
            image.color = GetBallColor(type);
            return sphere;
        }
    }
}

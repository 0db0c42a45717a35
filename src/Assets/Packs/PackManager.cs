/*
 * Defines four visual and physics themes, called packs, and the static manager that switches
 * between them. Each IPack.Apply writes its settings into shared game state: the renderer colour
 * table, camera background, combo and splash colours, rate label, and ball mass and gravity.
 * PackManager keeps the list of PackInfo entries and holds the active id in CurentPackId.
 * ChangePack stores the id, looks up and applies its entry, saves the choice, refreshes existing
 * balls and the splash, and swaps the wall sprites. Sprites are read back through Factory, the
 * PackFactoryScript found on the main camera.
 */
using Assets.Game;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Packs
{
    public class DefaultPack : IPack
    {
        public int PackId { get { return 0; } }

        public void Apply()
        {
            // Eleven colours, indexed by a ball type's byte value in
            // PackFactoryScript.GetBallColor. Every pack uses the same count, so an index that is
            // valid in one pack is valid in all of them.
            World.StaticRenderer.Colors = new[] {Color.green, new Color(0.5294118f, 0.5294118f, 0.8627451f), new Color(1, 0.627451f, 0), new Color(0.92156863f, 0, 0), Color.magenta, Color.yellow,
                                          Color.cyan, Color.white, Color.gray, new Color(0.62352943f, 0.4745098f, 0.93333334f), Color.gray};
            Camera.main.backgroundColor = new Color(0.11764706f, 0.21960784f, 0.019607844f);
            World.StaticRenderer.ComboColor = Color.yellow;
            World.StaticRenderer.SplashColor = new Color(1, 1, 1, 0.15686275f);
            World.Gui.RateUsLabel = "RATE US";
            Ball.Mass = 4f;
            Ball.GravityScale = 4.5f;

            // Runs after Mass and GravityScale are assigned, so it works with this pack's values.
            Ball.ApplyChanges();
        }
    }

    public class GlassPack : IPack
    {
        public int PackId { get { return 1; } }

        public void Apply()
        {
            // Several entries have an alpha below 1, so balls in this pack are drawn partly
            // see-through.
            World.StaticRenderer.Colors = new[] { new Color(Color.green.r, Color.green.g, Color.green.b, 0.8627451f), new Color(0.227451f, 0.4901961f, 1, 0.9019608f), new Color(1, 0.5490196f, 0, 0.8627451f), new Color(1, 0.2117647f, 0.2117647f, 0.8627451f), Color.magenta, Color.yellow,
                                          new Color(0.6705883f, 1, 0.945098f, 0.8627451f), Color.white, Color.gray, new Color(0.62352943f, 0.4745098f, 0.93333334f), Color.gray };
            Camera.main.backgroundColor = new Color(0.1019608f, 0.3568627f, 0.4392157f);
            World.StaticRenderer.ComboColor = Color.red;
            World.StaticRenderer.SplashColor = new Color(0.9411765f, 0.9411765f, 0.9411765f);
            World.Gui.RateUsLabel = "RATE US";
            Ball.Mass = 4f;
            Ball.GravityScale = 7f;
            Ball.ApplyChanges();      
        }
    }

    public class MagmaPack : IPack
    {
        public int PackId { get { return 2; } }

        public void Apply()
        {
            World.StaticRenderer.Colors = new[] { Color.green, new Color(0.5294118f, 0.5294118f, 0.8627451f), new Color(1, 0.5490196f, 0), Color.red, Color.magenta, Color.yellow,
                                          new Color(0.5882353f, 1, 1, 1), Color.white, Color.gray, new Color(0.62352943f, 0.4745098f, 0.93333334f), Color.gray };
            Camera.main.backgroundColor = new Color(0.49803922f, 0.21960784f, 0.011764706f);
            World.StaticRenderer.ComboColor = Color.red;
            World.StaticRenderer.SplashColor = new Color(0.9411765f, 0.9411765f, 0.9411765f);
            World.Gui.RateUsLabel = "RATE US";
            Ball.Mass = 4f;
            Ball.GravityScale = 16f;
            Ball.ApplyChanges();
        }
    }

    public class MagnetPack : IPack
    {
        public int PackId { get { return 3; } }

        public void Apply()
        {
            World.StaticRenderer.Colors = new[] { Color.green, new Color(0.5294118f, 0.5294118f, 0.8627451f), new Color(1, 0.5490196f, 0), Color.red, Color.magenta, Color.yellow,
                                          new Color(0.5882353f, 1, 1, 1), Color.white, Color.gray, new Color(0.62352943f, 0.4745098f, 0.93333334f), Color.gray };
            Camera.main.backgroundColor = new Color(0.2588235f, 0.2588235f,0.2588235f);
            World.StaticRenderer.ComboColor = Color.red;
            World.StaticRenderer.SplashColor = new Color(0.5333334f, 0.627451f, 0.6745098f, 1);
            World.Gui.RateUsLabel = "RATE US";
            // Heavier balls than in the other three packs, which all use mass 4.
            Ball.Mass = 6f;
            Ball.GravityScale = 12f;
            Ball.ApplyChanges();
        }
    }

    public static class PackManager
    {
        private static PackFactoryScript _factory;
        private static object _lock=new object();

        /// <summary>
        /// Lookups ignore the order of this list, because CurrentPack matches on PackInfo.PackId,
        /// so each id must appear exactly once. The forest entry sets no PackId, so it keeps the
        /// default 0, which matches DefaultPack.PackId.
        /// </summary>
        public static List<PackInfo> Packs = new List<PackInfo>(new[]
        {
            new PackInfo
            {
                LocName = "Realms_Magnetic",
                PackId = 3,
                Pack = new MagnetPack(),
                WindowColor = new Color(0.2862745f, 0.2862745f, 0.2862745f, 0.7843137f),
                ButtonColor = new Color(0.5882353f, 0.5882353f, 0.5882353f, 1)
            },
            new PackInfo
            {
                LocName = "Realms_Forest",
                Pack = new DefaultPack(),
                WindowColor = new Color(0.2862745f, 0.2470588f, 0.03529412f,1),
                ButtonColor = new Color(0.5529412f, 0.4627451f, 0.2352941f,1)
            },
            new PackInfo
            {
                LocName = "Realms_Glass",
                PackId=1,
                Pack = new GlassPack(),
                WindowColor = new Color(0, 0.3529412f, 0.6117647f,1),
                ButtonColor = new Color(0, 0.6313726f, 0.9411765f,1)
            },
            new PackInfo
            {
                LocName = "Realms_Volcano",
                PackId=2,
                Pack = new MagmaPack(),
                WindowColor = new Color(0.4784314f, 0.1058824f, 0.03137255f,1),
                ButtonColor = new Color(0.9058824f, 0.2117647f, 0.1333333f,1)
            }
        });

        /// <summary>
        /// -1 means no pack has been chosen yet. In that state, the first read of CurrentPack
        /// switches to the magnetic pack, id 3.
        /// </summary>
        public static int CurentPackId = -1;

        /// <summary>
        /// Looked up from the main camera on first use and cached in _factory. A second null check
        /// inside the lock means only the first caller through the lock stores a value.
        /// </summary>
        public static PackFactoryScript Factory
        {
            get
            {
                if (_factory == null)
                {
                    lock (_lock)
                    {
                        if (_factory == null)
                        {
                            _factory = Camera.main.GetComponent<PackFactoryScript>();
                        }
                    }
                }
                return _factory;
            }
        }

        public static void SetPack()
        {
            // Reapplies the pack id that GameCenterHelper reports as current, which ChangePack
            // itself writes through SetCurrentMod.
            ChangePack(GameCenterHelper.GetCurrentMod());
        }

        public static bool IsDemoMode()
        {
            // True when the active pack id is not in the bought list. For example, if only pack 0
            // was bought and pack 3 is active, this returns true.
            return !GameCenterHelper.GetBuysMods().Contains(CurentPackId);
        }

        public static PackInfo CurrentPack
        {
            get
            {
                if (CurentPackId == -1)
                {
                    ChangePack(3);
                }
                // Single throws if no entry, or more than one entry, has the active id.
                return Packs.Single(p => p.PackId == CurentPackId);
            }
        }

        public static void SplashChanged()
        {
            // The field sprite depends on the active pack and hard mode, and the colour is the
            // SplashColor set by the pack's Apply, so Apply must run before this.
            World.StaticRenderer.Splash.sprite = Factory.GetFieldSprite();
            World.StaticRenderer.Splash.color = World.StaticRenderer.SplashColor;
        }

        public static void ChangePack(int id)
        {
            // Compared before the id is overwritten. Reselecting the active pack still reapplies
            // all visuals but skips the audio change.
            bool packChanged = id != CurentPackId;
            // Stored before CurrentPack is read, so the lookup finds the new entry and not the old
            // one.
            CurentPackId = id;
            CurrentPack.Pack.Apply();
            GameCenterHelper.SetCurrentMod(id);

            // When World.Balls is null, only the pack settings, saved id, audio and walls change;
            // existing balls, the current sphere and the splash are not touched.
            if (World.Balls != null)
            {
                lock (World.Balls)
                {
                    // Assigning each BallType to itself runs its setter again under the new pack
                    // settings. This is done while holding a lock on the collection being
                    // iterated.
                    foreach (var pair in World.Balls)
                        pair.Value.BallType = pair.Value.BallType;
                    World.StaticRenderer.SetCurrentSphere();
                    SplashChanged();
                }
            }
            if (packChanged)
                World.Audios.OnPackChanged();
            // The magnetic pack uses its own wall background; every other id shares BackroundAll.
            switch (id)
            {
                case 3:
                    Game.World.Phisics.WallR.GetComponent<SpriteRenderer>().sprite = Factory.BackroundMagnet;
                    Game.World.Phisics.WallL.GetComponent<SpriteRenderer>().sprite = Factory.BackroundMagnet;
                    break;
                default:
                    Game.World.Phisics.WallR.GetComponent<SpriteRenderer>().sprite = Factory.BackroundAll;
                    Game.World.Phisics.WallL.GetComponent<SpriteRenderer>().sprite = Factory.BackroundAll;
                    break;
            }

        }

        /// <summary>
        /// CurrentPack matches on this PackId, which is set separately from the IPack's own PackId.
        /// </summary>
        public class PackInfo
        {
            public string LocName;
            public int PackId;
            public IPack Pack;
            public Color WindowColor;
            public Color ButtonColor;
        }
    }
}

// Host: builds in code the scene Unity would load (the stand-in has no scene files); art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets;
using Assets.Game;
using Assets.Game.Enums;
using Assets.Helpers.Contracts;
using Assets.Resources.Prefabs.Scripts;
using Assets.UI;
using Assets.UI.Controls;
using Assets.UI.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The scene of the game: camera with the asset factories and the launcher, floor, event
    /// system, canvas with the HUD, mascots and every GUI_* form, and the prefabs the game copies.
    /// Names and children are the ones the game's code looks up.
    /// </summary>
    public static class Scene
    {
        /// <summary>Sizes of the factories' sprite and clip arrays; any other array gets 4.</summary>
        private static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>
        {
            ["Combos"] = 10, ["ElectricityAnimation"] = 4, ["NoColorBalls"] = 10,
            ["Levels"] = 0, // no level pictures: Level.GenerateLevel falls back to random rows
            ["Kittens"] = 16, ["KittenItems"] = 80,
        };

        /// <summary>Assumes Engine.Reset() has just run. World is added last, once everything exists.</summary>
        public static void Build()
        {
            // The camera is made first because it parents the launcher parts, roof, walls and
            // Canvas built below, so all of them move with it. It also carries both asset
            // factories, which Fill stocks right away.
            var camera = Obj("Main Camera", null, typeof(Camera), typeof(PrefubFactoryScript), typeof(PackFactoryScript));
            // Z of -1 puts the camera one unit back from the z = 0 plane. Children placed at local
            // zero below sit at that same z unless moved.
            camera.transform.position = new Vector3(0, 0, -1);
            var cam = camera.transform;
            var prefabs = camera.GetComponent<PrefubFactoryScript>();
            // Fill sets each public sound, sprite, font and material field of the factory, and
            // their sound and sprite arrays, sized from ArraySizes.
            Fill(prefabs);
            Fill(camera.GetComponent<PackFactoryScript>());

            var emptyBall = Obj("EmptyBall", cam, typeof(SpriteRenderer));
            emptyBall.GetComponent<SpriteRenderer>().enabled = false; // World.EnableRendering turns it on
            Obj("ElectricityChildBall", emptyBall.transform, typeof(ParticleSystem));
            Obj("BombChildBall", emptyBall.transform, typeof(ParticleSystem));
            // Four renderers, NextBall1 to NextBall4, counted from 1, each a direct child of the
            // camera.
            for (int i = 1; i <= 4; i++) Obj("NextBall" + i, cam, typeof(SpriteRenderer));
            var roof = Obj("Roof", cam, typeof(BoxCollider2D), typeof(RoofScript)).GetComponent<BoxCollider2D>();
            roof.isTrigger = true; // placed by OrientationManager half a ball below the launcher:
            roof.size = new Vector2(400, 1); // a board ball reaching it ends the game (RoofScript)
            // The walls and the cover get renderers that start disabled, so nothing draws for
            // them.
            foreach (var name in new[] { "WallL", "WallR", "Cover" })
                Obj(name, cam, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().enabled = false;

            // Floor is a root object with nothing but its transform at the world origin.
            Obj("Floor", null);
            // EventSystem is a root object. Session.Click writes the clicked button into
            // EventSystem.current before invoking it.
            Obj("EventSystem", null, typeof(EventSystem));

            // The stand-in has no screen-space canvas: as a child of the camera, canvas-local units
            // are world units and the HUD follows the camera when it scrolls.
            var canvas = Obj("Canvas", cam, typeof(RectTransform), typeof(Canvas), typeof(ScreenResolutionManager));
            // With the camera at z -1 and no rotation or scale set, local z 1 puts the canvas at
            // world z 0.
            canvas.transform.localPosition = new Vector3(0, 0, 1);
            var resolution = canvas.GetComponent<ScreenResolutionManager>();
            // SetField reaches non-public fields by reflection. These two values give an 800 by
            // 600 reference resolution at scale 1.
            SetField(resolution, "_ReferenceResolution", new Vector2(800f, 600f));
            SetField(resolution, "_GuiScale", 1f);
            // The HUD is built before the forms, so its objects come first among Canvas's
            // children. Session.OpenForm scans those children for the first active one named GUI_.
            BuildHud(canvas.transform);
            BuildForms(canvas.transform);

            // Prefab fields are assigned only here, after the scene and before World is added
            // below.
            prefabs.SpherePrefab = SpherePrefab();
            prefabs.MoneyPrefab = Prefab("MoneyPrefab", typeof(RectTransform), typeof(Text), typeof(Rigidbody2D), typeof(DestroyManager));
            // Only the money prefab gets a DestroyMillisecond value, 1000, and copies made from it
            // carry that value.
            prefabs.MoneyPrefab.GetComponent<DestroyManager>().DestroyMillisecond = 1000;
            prefabs.ElectricityChildBallPrefab = Prefab("ElectricityChildBallPrefab", typeof(ParticleSystem));
            prefabs.BombChildBallPrefab = Prefab("BombChildBallPrefab", typeof(ParticleSystem));
            prefabs.ElectricityPrefab = Prefab("ElectricityPrefab", typeof(SpriteRenderer));

            // Moving this above the prefab assignments would add World while SpherePrefab and the
            // other prefab fields are still unset.
            camera.AddComponent<World>();
        }

        /// <summary>Canvas children outside the forms: splash card, effects, counters, bomb and gift buttons, digits, mascots.</summary>
        private static void BuildHud(Transform canvas)
        {
            Off("Pegi", canvas, typeof(Image), typeof(AudioSource)); // shown for 3 s at start, then destroyed
            Obj("Effect_Fire", canvas);
            // Effect_Snow has no components, so turning it off after creation matches building it
            // with Off.
            Obj("Effect_Snow", canvas).SetActive(false);
            // Both counters sit at height 230, mirrored at x -110 and 110 in canvas units, and
            // each holder's only child is its label.
            var timer = Obj("TimerScoreCoins", canvas).transform; // in game: "mm:ss\nscore(target)\ncoins"
            timer.localPosition = new Vector3(-110, 230);
            Label("Text", timer);
            var coins = Obj("Coins", canvas).transform; // in menus: the coin count
            coins.localPosition = new Vector3(110, 230);
            Label("CoinsCount", coins);

            var detonate = Off("DetonateButton", canvas, typeof(Image), typeof(DetonateButton));
            detonate.transform.localPosition = new Vector3(-125, -235); // 50-unit tap target (World.Update)
            Label("Count", detonate.transform, "7");
            Off("GiftExistButton", canvas, typeof(Image)).transform.localPosition = new Vector3(125, -180); // 30-unit tap target
            // ComboText is disabled at once. Session.Show lists only enabled Text components, so
            // it stays out of that listing until something enables it.
            Label("ComboText", canvas).enabled = false;

            var digits = Obj("Digits", canvas).transform;
            // Twelve digit objects, Digit_0 to Digit_11, each a kinematic body so forces and
            // gravity do not move it, and each with labels Digital1 to Digital4.
            for (int i = 0; i < 12; i++)
            {
                var digit = Obj("Digit_" + i, digits, typeof(TextDigitScript), typeof(Rigidbody2D));
                digit.GetComponent<Rigidbody2D>().isKinematic = true;
                for (int d = 1; d <= 4; d++) Label("Digital" + d, digit.transform);
            }

            var mascots = Obj("Mascots", canvas).transform;
            // MascotType has five values besides None, so four packs give twenty inactive objects,
            // named such as 2_ThumbsUp or 0_Sad.
            for (int pack = 0; pack < 4; pack++)
                foreach (MascotType type in Enum.GetValues(typeof(MascotType)))
                    if (type != MascotType.None) Off(pack + "_" + type, mascots, typeof(Image), typeof(Button));
        }

        /// <summary>Every GUI_* form, inactive, with its manager on the root.</summary>
        private static void BuildForms(Transform canvas)
        {
            // Each form root is inactive, so its manager does not wake now and its children,
            // though active themselves, stay hidden. Session.Click finds buttons with
            // GetComponentsInChildren, which skips objects inside an inactive form.
            var splash = Form(canvas, "GUI_Splash", typeof(SplashManager));
            Buttons(splash, "PlayButton", "LevelsButton", "RealmsButton", "GiftsButton", "KittensButton", "VacationButton",
                "SettingsButton", "StoreButton", "StarsRaitingButton", "CoinsRatingButton", "RateUsButton", "MoreButton", "PowerButton");
            // FindChild looks at direct children of the splash form, where Buttons just put
            // GiftsButton and StoreButton.
            Label("Count", splash.FindChild("GiftsButton"));
            Label("Menu_Store", splash.FindChild("StoreButton")); // translated by its name

            var hardMode = Form(canvas, "GUI_HardMode", typeof(HardModeManager));
            Fill(hardMode.GetComponent<HardModeManager>()); // MediumSprite, HardSprite, NightMareSprite, BlockedSprite
            foreach (var mode in Enum.GetNames(typeof(HardMode))) // button names are parsed as HardMode
            {
                // Each mode button is named by its HardMode value and carries a Count label, an
                // Image and a Fill image.
                var button = Button(mode, hardMode);
                Label("Count", button);
                Obj("Image", button, typeof(Image));
                Obj("Fill", button, typeof(Image));
            }
            Buttons(hardMode, "BackButton", "RealmsButton");
            // Blob and its children give paths such as Blob/Mode/Image, Blob/Description/Price and
            // Blob/Buy/BuyDescription.
            var blob = Off("Blob", hardMode, typeof(Image)).transform; // the buy-a-mode popup
            Obj("Image", Obj("Mode", blob).transform, typeof(Image));
            var description = Obj("Description", blob).transform;
            Label("Difficulty", description);
            Label("Price", description);
            Label("BuyDescription", Button("Buy", blob));

            var selectLevel = Form(canvas, "GUI_SelectLevel", typeof(LevelSelectorManager));
            // Level buttons run from Level1 up to LevelOnPage. Each is labelled with its number
            // and holds Star1 to Star3 and an inactive Selected image.
            for (int i = 1; i <= LevelSelectorManager.LevelOnPage; i++)
            {
                var level = Button("Level" + i, selectLevel, typeof(LevelButton), typeof(SelectedControl));
                Label("Level", level, i.ToString());
                for (int s = 1; s <= 3; s++) Obj("Star" + s, level, typeof(Image));
                Off("Selected", level, typeof(Image));
            }
            Buttons(selectLevel, "PlayButton", "Replay", "ArcadeButton", "BackButton", "PrevButton", "NextButton");

            var selectMod = Form(canvas, "GUI_SelectMod", typeof(ModSelectManager));
            // Four realm buttons, Realm_0 to Realm_3, each with a Count label.
            for (int i = 0; i < 4; i++) Label("Count", Button("Realm_" + i, selectMod));
            Buttons(selectMod, "BackButton");

            var endLevel = Form(canvas, "GUI_EndLevel", typeof(LevelEndManager));
            Buttons(endLevel, "ReplayButton", "BackButton", "NextButton");
            Labels(endLevel, "Title", "NoBonus", "BonusTitleObject", "ExpText", "CoinsText");
            var stars = Obj("Stars", endLevel).transform;
            // Star_i and BurstEffect_i for i from 0 to 2 are siblings under Stars, so each star
            // has the effect with its index.
            for (int i = 0; i < 3; i++)
            {
                Obj("Star_" + i, stars, typeof(Image));
                Obj("BurstEffect_" + i, stars, typeof(ParticleSystem));
            }
            // Vacation adds an ExpirienceButton named VacationButton here, while the failed and
            // infinity end screens below name theirs Vacation.
            Vacation("VacationButton", endLevel);
            var kittenImage = Obj("KittenImage", endLevel).transform;
            var kittens = Obj("Kittens", kittenImage).transform;
            // Sixteen kitten buttons, the same count ArraySizes gives the Kittens sprite array.
            for (int i = 0; i < 16; i++) Button("Kitten_" + i, kittens);
            Obj("WinPart", kittenImage, typeof(ParticleSystem));
            Label("Text", kittenImage);
            Button("ItemImage", endLevel);
            var progress = Obj("ProgressBar", endLevel, typeof(ProgressBarControl)).transform; // player level; OnEnable with the form
            Label("LevelText", progress, "0");
            // Star gets an Image and a child Fill image, the same Image-plus-Fill pair as the mode
            // buttons.
            Obj("Fill", Obj("Star", progress, typeof(Image)).transform, typeof(Image));
            Obj("WinPart", progress, typeof(ParticleSystem));

            var failed = Form(canvas, "GUI_FailedLevel", typeof(LevelFailedManager));
            // This form names its buttons Back and Replay, unlike BackButton and ReplayButton on
            // GUI_EndLevel.
            Labels(failed, "Title", "ScoreRequeredValue");
            Buttons(failed, "Back", "Replay");
            Vacation("Vacation", failed);

            var endInfinity = Form(canvas, "GUI_EndInfinity", typeof(InfinityEndManager));
            Labels(endInfinity, "WellDone", "Title", "ScoreValue");
            // Coins and Timer are holders whose only child is a label, CoinsCount and TimerValue.
            Label("CoinsCount", Obj("Coins", endInfinity).transform);
            Label("TimerValue", Obj("Timer", endInfinity).transform);
            Buttons(endInfinity, "Back", "RateUs", "Replay");
            Vacation("Vacation", endInfinity);

            var infinity = Form(canvas, "GUI_Infinity", typeof(InfinityManager));
            Labels(infinity, "LastScore", "BestDayScore", "BestScore");
            Buttons(infinity, "Back", "Play", "Replay");

            var gifts = Form(canvas, "GUI_Gifts", typeof(GiftsManager));
            // Each gift button holds its Take label as a child, while the two descriptions are
            // direct children of the form.
            Label("TakeVideo", Button("ShowVideoButton", gifts));
            Label("TakeDay", Button("DayGiftButton", gifts));
            Label("TakeLevel", Button("ReachLevelButton", gifts));
            Label("TakeKitten", Button("CollectKittensButton", gifts));
            Labels(gifts, "ReachLevelDescription", "CollectKittensDescription");
            Buttons(gifts, "InstallButton", "BackButton");

            // GUI_Kittens alone gets a LocalizationScript beside its manager, and both stay asleep
            // while the form is inactive.
            var kittensForm = Form(canvas, "GUI_Kittens", typeof(KittenManager), typeof(LocalizationScript));
            var kittenButtons = Obj("Kittens", kittensForm).transform;
            var points = Obj("Points", kittensForm).transform;
            // Index i builds Kittens/Kitten_i and Points/Point_i for i from 0 to 15, each point a
            // label with an Image child.
            for (int i = 0; i < 16; i++)
            {
                Button("Kitten_" + i, kittenButtons);
                Obj("Image", Label("Point_" + i, points).transform, typeof(Image));
            }
            var booble = Off("Booble", kittensForm, typeof(Image)).transform; // RectTransform: tap-outside test
            Label("Text", Button("SellKittensButton", booble));
            var images = Obj("Images", booble).transform;
            // Five images, Image_0 to Image_4, under Booble/Images.
            for (int i = 0; i < 5; i++) Obj("Image_" + i, images, typeof(Image));
            Buttons(booble, "BoobleClose");
            Buttons(kittensForm, "Back");

            var aspen = Form(canvas, "GUI_Aspen", typeof(AspenManager));
            Obj("Image", Button("Upgrade", aspen), typeof(Image));
            var bonus = Obj("BoobleBonusHp", aspen, typeof(Image)).transform; // AspenManager hides both popups
            Label("BonusHpText", bonus);
            Buttons(bonus, "GetBonus");
            // Unlike the kittens Booble, this one is built active with Obj.
            var upgrades = Obj("Booble", aspen, typeof(Image)).transform;
            foreach (var name in new[] { "EnvUpgrade", "HospitalUpgrade", "CafeUpgrade", "HotelUpgrade" })
                Label("Text", Button(name, upgrades));
            var items = Obj("Items", aspen).transform;
            // Stage counts 5, 3, 3 and 4 give fifteen images, such as Hospitals_2 for the last
            // hospital stage.
            foreach (var (group, stages) in new[] { ("Envs", 5), ("Hospitals", 3), ("Cafes", 3), ("Hotels", 4) })
            {
                var parent = Obj(group, items).transform; // child i = building stage i+1
                for (int i = 0; i < stages; i++) Obj(group + "_" + i, parent, typeof(Image));
            }
            Buttons(aspen, "Exit");

            var cloud = Form(canvas, "GUI_Cloud", typeof(CloudManager));
            Label("CloudText", cloud);
            Buttons(cloud, "RestoreButton", "SaveButton", "BackButton");

            var language = Form(canvas, "GUI_Language", typeof(LanguageFormManager));
            foreach (var name in new[] { "English", "Russian", "Polish" }) // SystemLanguage names
                Off("Selected", Button(name, language, typeof(SelectedControl)), typeof(Image));
            Buttons(language, "BackButton");

            var settings = Form(canvas, "GUI_Settings", typeof(SettingsManager));
            foreach (var name in new[] { "SoundButton", "MusicButton", "DigitsBallsButton" }) // on/off toggles
                Fill(Button(name, settings, typeof(StatesControl)).GetComponent<StatesControl>()); // StateOn, StateOff
            Buttons(settings, "LanguageButton", "CloudButton", "BackButton");

            var store = Form(canvas, "GUI_Store", typeof(StoreManager));
            // There is one SellButton per PurchaseType value, named by the value. Its Type is set
            // before Fill, which leaves Type alone because Fill writes only clip, sprite, font and
            // material fields.
            foreach (PurchaseType type in Enum.GetValues(typeof(PurchaseType)))
            {
                var button = Button(type.ToString(), store, typeof(SellButton));
                var sell = button.GetComponent<SellButton>();
                sell.Type = type;
                Fill(sell); // BuySprite, SoldSprite
                Label("Price", button);
                Obj("Image", button, typeof(Image));
            }
            Buttons(store, "BackButton");
        }

        /// <summary>The ball: its parts are looked up by name in Ball.cs; the root is renamed to the ball id.</summary>
        private static GameObject SpherePrefab()
        {
            // The root collider has radius 22.5 and the trigger child 24. Two balls' solid
            // colliders meet at 45 units between centres, while each trigger reaches the other's
            // root at 46.5, 1.5 units earlier.
            var sphere = Prefab("SpherePrefab", typeof(Ball), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D));
            sphere.GetComponent<CircleCollider2D>().radius = 22.5f;
            var ball = sphere.transform;
            var radius = Obj("Radius", ball, typeof(CircleCollider2D), typeof(JointScript)).GetComponent<CircleCollider2D>();
            radius.isTrigger = true; // touching another ball's root collider joins the two (JointScript)
            radius.radius = 24f;
            Obj("Shadow", ball, typeof(SpriteRenderer));
            // BurstEffect alone among the ball's children also gets a ParticleSystemRenderer.
            Obj("BurstEffect", ball, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
            // Electricity and Bomb start inactive, while the four DeadBall effects below are built
            // active.
            Off("Electricity", ball, typeof(SpriteRenderer), typeof(Electrecity));
            Off("Bomb", ball, typeof(SpriteRenderer));
            foreach (var name in new[] { "DeadBall", "DeadBall_Bomb", "DeadBall_Leaves", "DeadBall_Star" })
                Obj(name, ball, typeof(ParticleSystem));
            return sphere;
        }

        // ---- helpers ----

        private static GameObject Obj(string name, Transform parent, params Type[] components) => Make(name, parent, true, components);

        /// <summary>An inactive object: made inactive before its components, so none of them wakes now.</summary>
        private static GameObject Off(string name, Transform parent, params Type[] components) => Make(name, parent, false, components);

        /// <summary>
        /// Components go on last, after activity, parent and position are set. On an active object
        /// each component's Awake already sees its final parent and position, and on an inactive
        /// one none wakes.
        /// </summary>
        private static GameObject Make(string name, Transform parent, bool active, Type[] components)
        {
            var go = new GameObject(name);
            // The test follows the parent, so once Canvas has a RectTransform every object built
            // under it gets one too, for example Canvas/Digits/Digit_0/Digital1. Canvas itself, a
            // child of the plain camera transform, gets its RectTransform from its own component
            // list.
            if (parent is RectTransform) go.AddComponent<RectTransform>(); // everything under Canvas is UI
            go.SetActive(active);
            if (parent != null)
            {
                go.transform.SetParent(parent);
                // SetParent keeps the world position, here the origin, so under the camera at z -1
                // the child's local z would be 1. Zeroing puts it on its parent instead.
                go.transform.localPosition = Vector3.zero;
            }
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>Out of the scene before anything is added, so nothing on it ever runs; Instantiate copies it.</summary>
        private static GameObject Prefab(string name, params Type[] components)
        {
            // Prefabs never get a parent or an automatic RectTransform, so MoneyPrefab lists
            // RectTransform itself.
            var go = new GameObject(name);
            Engine.MakePrefab(go);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Form returns the root transform, which callers pass to Button, Label and Obj as the
        /// parent.
        /// </summary>
        private static Transform Form(Transform canvas, string name, params Type[] managers) => Off(name, canvas, managers).transform;

        /// <summary>
        /// Text defaults to empty. The Text is returned so a caller can disable it or take its
        /// transform as a parent.
        /// </summary>
        private static Text Label(string name, Transform parent, string text = "")
        {
            var label = Obj(name, parent, typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// Each name becomes a direct child of parent, in the order given.
        /// </summary>
        private static void Labels(Transform parent, params string[] names)
        {
            foreach (var name in names) Label(name, parent);
        }

        /// <summary>A clickable object: Image + Button (+ extra components), matched by name in the managers' OnClick.</summary>
        private static Transform Button(string name, Transform parent, params Type[] extra) =>
            Obj(name, parent, new[] { typeof(Image), typeof(Button) }.Concat(extra).ToArray()).transform;

        /// <summary>
        /// Each name becomes a plain button with no extra components, a direct child of parent.
        /// </summary>
        private static void Buttons(Transform parent, params string[] names)
        {
            foreach (var name in names) Button(name, parent);
        }

        /// <summary>The end screens' vacation button: its ExpirienceButton shows the bonus countdown.</summary>
        private static void Vacation(string name, Transform form)
        {
            var button = Button(name, form, typeof(ExpirienceButton));
            // Every vacation button sits at (0, -150) in its form's local units, whatever its
            // name.
            button.localPosition = new Vector3(0, -150);
            Label("TimeHpBonus", button);
        }

        private static Sprite Blank(string name)
        {
            // Builds a fresh 1 by 1 RGBA32 texture without mipmaps, with a rect covering it all
            // and a centred pivot, so each call makes a new texture and sprite.
            var sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), new Vector2(.5f, .5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>Gives every public clip, sprite, font and material field (and their arrays) a blank placeholder named after the field.</summary>
        private static void Fill(Component component)
        {
            // Only public instance fields are visited, so properties, statics and non-public
            // fields keep their values.
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Array length comes from the field name: Combos gives 10 sprites named Combos_0
                // to Combos_9, Levels gives an empty array, and a name not in ArraySizes gives 4.
                int count = ArraySizes.TryGetValue(field.Name, out var size) ? size : 4;
                var type = field.FieldType;
                // Types must match exactly, so a List of sprites or a Texture2D field falls
                // through to null.
                object value =
                    type == typeof(AudioClip) ? new AudioClip { name = field.Name } :
                    type == typeof(Sprite) ? Blank(field.Name) :
                    type == typeof(Font) ? new Font { name = field.Name } :
                    type == typeof(Material) ? new Material { name = field.Name } :
                    type == typeof(AudioClip[]) ? Enumerable.Range(0, count).Select(i => new AudioClip { name = field.Name + "_" + i }).ToArray() :
                    type == typeof(Sprite[]) ? Enumerable.Range(0, count).Select(i => Blank(field.Name + "_" + i)).ToArray() :
                    null;
                // Fields of other types are left as they were rather than being set to null.
                if (value != null) field.SetValue(component, value);
            }
        }

        /// <summary>
        /// GetField returns null for a name it does not find, and the SetValue call then throws
        /// NullReferenceException.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}

/*
 * Holds editor-assigned audio clips, prefabs, sprite sets and splash materials; the class has no
 * behaviour of its own. PackFactoryScript finds it on the main camera to instantiate SpherePrefab,
 * and digit-mode ball sprites are read from NoColorBalls.
 */
using UnityEngine;

namespace Assets
{
    public class PrefubFactoryScript : MonoBehaviour
    {
        public AudioClip MechanicClickClip;
        public AudioClip Star1Clip;
        public AudioClip Star2Clip;
        public AudioClip Star3Clip;
        public AudioClip LevelUpClip;
        public AudioClip YouWinItemClip;
        public AudioClip YouWinClip;
        public AudioClip BombTick;
        public AudioClip NextFloorAudio;
        public AudioClip LossAudio;
        public AudioClip DeadElectricityAudio;
        public AudioClip DeadAudio;
        public AudioClip SplashAudio;
        public AudioClip NoMoneyAudio;

        public AudioClip MagnetSplashAudio;
        public AudioClip ForestIntroAudio;
        public AudioClip VolcanoIntroAudio;
        public AudioClip GlassIntroAudio;
        public AudioClip MagnetIntroAudio;
        public AudioClip MagnetSplash1Audio;
        public AudioClip GlassBoomAudio;
        public AudioClip GlassSplash1Audio;
        public AudioClip VolcanoSplash1Audio;
        public AudioClip VolcanoBoomAudio;
        public AudioClip GetCoinsAudio;
        public AudioClip[] Combos;


        public GameObject MoneyPrefab;
        /// <summary>
        /// Must have a SpriteRenderer, because PackFactoryScript.CreateBall sets its sprite and
        /// colour after instantiating it.
        /// </summary>
        public GameObject SpherePrefab;
        public GameObject ElectricityPrefab, ElectricityChildBallPrefab;
        public GameObject BombChildBallPrefab;

        public Sprite[] ElectricityAnimation;
        public Sprite[] Stars,BigStars;
        public Sprite[] Levels;

        /// <summary>
        /// GetBallSprite reads this array at indexes up to 9, so it needs at least ten sprites.
        /// </summary>
        public Sprite[] NoColorBalls;

        public Sprite CardOn;
        public Sprite CardOff;

        public Material MetalSplashMaterial, ForestSplashMaterial,
            CircusSplashMaterial, VolcanoSplashMaterial;
    }
}

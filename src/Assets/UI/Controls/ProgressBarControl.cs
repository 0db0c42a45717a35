/*
 * Animates a progress bar toward SecureItems.PointResiduePercent, stepping the shown fill by two
 * points every 30 ms, and plays WinParticle and World.Audios.PlayLevelUp when PointLevel changes.
 * The shown value is kept in static slots keyed by pack id, so it outlives any one instance being
 * disabled or destroyed. RefreshControl, called from OnEnable, sets the target in
 * _currentFillAmount. It either snaps straight to the new value or, when the percentage dropped,
 * targets 100 first. Update then walks the stored value up to that target.
 */
using Assets.Game;
using Assets.Helpers;
using static Assets.Helpers.SecurePrefs;
using Assets.Packs;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI.Controls
{
    public class ProgressBarControl : MonoBehaviour
    {
        #region CacheFields

        /// <summary>
        /// One shown fill value per pack: ids 0, 1 and 2 each get their own slot, and every other
        /// id shares the fourth. Null means nothing has been shown yet for that pack.
        /// </summary>
        private static int? _prevFillAmount_0 = null;
        private static int? _prevFillAmount_1 = null;
        private static int? _prevFillAmount_2 = null;
        private static int? _prevFillAmount_3 = null;

        private static int? GetPrevFillAmount()
        {
            switch (PackManager.CurentPackId)
            {
                case 0: return _prevFillAmount_0;
                case 1: return _prevFillAmount_1;
                case 2: return _prevFillAmount_2;
                default: return _prevFillAmount_3;
            }
        }
        private static void SetPrevFillAmount(int amount)
        {
            switch (PackManager.CurentPackId)
            {
                case 0: _prevFillAmount_0 = amount; break;
                case 1: _prevFillAmount_1 = amount; break;
                case 2: _prevFillAmount_2 = amount; break;
                default: _prevFillAmount_3 = amount; break;
            }
        }
        private static void AppendPrevFillAmount(int amount)
        {
            switch (PackManager.CurentPackId)
            {
                case 0: _prevFillAmount_0 = _prevFillAmount_0 + amount; break;
                case 1: _prevFillAmount_1 = _prevFillAmount_1 + amount; break;
                case 2: _prevFillAmount_2 = _prevFillAmount_2 + amount; break;
                default: _prevFillAmount_3 = _prevFillAmount_3 + amount; break;
            }
        }
        /// <summary>
        /// Last level number recorded; null until first set, so that first assignment never
        /// triggers the level-up effects.
        /// </summary>
        private int? _prevLevel = null;
        private Text _levelText = null;
        /// <summary>
        /// Percentage the animation climbs toward; it is 100 while a rollover is being shown.
        /// </summary>
        private int _currentFillAmount = 0;
        private Image _fillImage = null;
        private System.DateTime _prevUpdate;
        private ParticleSystem _winParticle = null;

        private Image FillImage
        {
            get
            {
                if (_fillImage == null)
                {
                    _fillImage = gameObject.transform.FindChild("Star").FindChild("Fill").GetComponent<Image>();
                }
                return _fillImage;
            }
        }
        private Text LevelText
        {
            get
            {
                if (_levelText == null)
                {
                    _levelText = gameObject.transform.FindChild("LevelText").GetComponent<Text>();
                }
                return _levelText;
                
            }
        }

        private ParticleSystem WinParticle
        {
            get
            {
                if (_winParticle == null)
                {
                    _winParticle = gameObject.transform.FindChild("WinPart").GetComponent<ParticleSystem>();
                }
                return _winParticle;
            }
        }

        #endregion
        #region MonoBehaviour

        private void Update()
        {
            if (GetPrevFillAmount() == null)
                return;
            if (GetPrevFillAmount().Value == _currentFillAmount)
                return;

            // One step per 30 ms of wall-clock time, so the speed does not depend on frame rate.
            if ((System.DateTime.Now - _prevUpdate).TotalMilliseconds < 30)
                return;
            _prevUpdate = System.DateTime.Now;
            AppendPrevFillAmount(2);
            // Once the stored value reaches or passes the target, it is replaced by the real
            // percentage. Example: stored 80 and target 100 step through 82, 84 … 100, then become
            // the new residue such as 30. An odd start like 81 ends at 101, which also passes.
            if (_currentFillAmount <= GetPrevFillAmount())
            {
                _currentFillAmount = SecureItems.PointResiduePercent;
                SetPrevFillAmount(_currentFillAmount);
                LevelText.text = SecureItems.PointLevel.ToString();

                // Effects play only when a level was already recorded and it differs from the
                // current one.
                if (_prevLevel != null)
                {
                    if (_prevLevel != SecureItems.PointLevel)
                    {
                        WinParticle.Play();
                        World.Audios.PlayLevelUp();
                    }
                }
                _prevLevel = SecureItems.PointLevel;
            }

            // Capped at 1 because the two-point step can overshoot to 101.
            FillImage.fillAmount = System.Math.Min((float)GetPrevFillAmount() / 100, 1);
        }

        public void OnEnable()
        {
            RefreshControl();
        }

        #endregion

        #region Public

        public void RefreshControl()
        {
            int newFill = SecureItems.PointResiduePercent;
            // First show for this pack, or nothing changed: bar and label snap without animating.
            if (GetPrevFillAmount() == null || GetPrevFillAmount() == newFill)
            {
                _currentFillAmount = newFill;
                SetPrevFillAmount(newFill);

                LevelText.text = SecureItems.PointLevel.ToString();
                FillImage.fillAmount = _currentFillAmount / 100f;
                _prevLevel = SecureItems.PointLevel;
            }
            else
            {
                // A percentage lower than the one on screen is treated as a rollover, so the bar
                // first fills to 100 before Update drops it to the new value. The label is set
                // here only while it still reads "0".
                if (newFill < GetPrevFillAmount())
                {
                    if (LevelText.text == "0")
                    {
                        LevelText.text = (SecureItems.PointLevel - 1).ToString();
                        _prevLevel = SecureItems.PointLevel - 1;
                    }
                    _currentFillAmount = 100;
                }
                else
                {
                    if (LevelText.text == "0")
                    {
                        LevelText.text = SecureItems.PointLevel.ToString();
                        _prevLevel = SecureItems.PointLevel;
                    }
                    _currentFillAmount = newFill;
                }
            }
        }

        #endregion
    }
}

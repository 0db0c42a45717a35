/*
 * Shows the money-bonus state on a button and detects gamepad hits on it. Each frame, a GamePad
 * hit inside a box around the button's position sets IsPseudoClicked, which this class never
 * clears. At most every 500 ms the label then either blinks the available bonus amount or counts
 * down six hours from the last collection.
 */
using System;
using Assets.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI.Controls
{
    public class ExpirienceButton : MonoBehaviour
    {
        private static readonly Color _activeHpBonus = new Color(1f, 0.7647059f, 0f, 1f);
        private static readonly Color _notActiveHpBonus = new Color(1f, 1f, 1f, 1f);
        private Text _timeToHpText;
        private DateTime _prevUpdateDateTime;
        public bool IsPseudoClicked;

        private Text TimeToHpText
        {
            get
            {
                if (_timeToHpText == null)
                {
                    _timeToHpText = gameObject.transform.FindChild("TimeHpBonus").GetComponent<Text>();
                }
                return _timeToHpText;
            }
        }

        private void Update()
        {
            Vector2 coords;
            if (GamePad.HitTest(out coords))
            {
                // Distance is position minus hit, so the box reaches from 15 units left to 64
                // right of the position and from 9 below to 37 above.
                var distance = (Vector2) gameObject.transform.position - coords;

                //Проверяю, что попали в кнопку
                if (distance.x < 15 && distance.x > -64 && distance.y < 9 && distance.y > -37)
                {
                    IsPseudoClicked = true;
                }
            }

            // Reading the property performs the lazy lookup on first use.
            if (TimeToHpText == null)
            {
                return;
            }

            if ((DateTime.Now - _prevUpdateDateTime).TotalMilliseconds < 500)
            {
                return;
            }
            _prevUpdateDateTime = DateTime.Now;
            if (SecurePrefs.SecureItems.IsGetHp)
            {
                TimeToHpText.text = "+ $" + SecurePrefs.SecureItems.CalcMoneyBonus();
                if (TimeToHpText.color == _notActiveHpBonus)
                {
                    TimeToHpText.color = _activeHpBonus;
                }
                else
                {
                    TimeToHpText.color = _notActiveHpBonus;
                }
            }
            else
            {
                var calcTime = new TimeSpan(6, 0, 0);//Количество часов для восполнения
                var fillTime = DateTime.Now - SecurePrefs.SecureItems.HpLastGet;
                // Remaining time is 6 h minus time since HpLastGet; collected 4 h 30 min ago shows
                // 01:30:00. Only the Hours, Minutes and Seconds components are printed, so whole
                // days are dropped.
                var dif = calcTime - fillTime;
                TimeToHpText.text = dif.Hours.ToString("D2") + ":" + dif.Minutes.ToString("D2") + ":" + dif.Seconds.ToString("D2");
                TimeToHpText.color = _notActiveHpBonus;
            }
        }
    }
}

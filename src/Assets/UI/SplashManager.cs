using System;
using Assets.Game;
using Assets.Game.Enums;
using Assets.Helpers;
using Assets.Packs;
using Assets.UI.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
	public class SplashManager : MonoBehaviour, IManager
	{
		private static readonly Color _activeColor = new Color(1, .7647059f, 0, 1);
		private static readonly Color _notActiveColor = new Color(1, 1, 1, 1);

		private Text _storeText;
		private Text _giftCountText;
		private DateTime _prevTime;

		public void Update()
		{
			if ((DateTime.Now - _prevTime).TotalMilliseconds < 500)
			{
				return;
			}
			_prevTime = DateTime.Now;
			if (!_giftCountText)
			{
				_giftCountText = gameObject.transform.FindChild("GiftsButton")
					.FindChild("Count")
					.GetComponent<Text>();
			}
			if (!_storeText)
			{
				_storeText = gameObject.transform.FindChild("StoreButton")
					.FindChild("Menu_Store")
					.GetComponent<Text>();
			}

			if (QuestHelper.CompletedCount > 0)
			{
				_giftCountText.enabled = true;
				_giftCountText.text = QuestHelper.CompletedCount.ToString();
				if (_giftCountText.color == _activeColor)
				{
					_giftCountText.color = _notActiveColor;
				}
				else
				{
					_giftCountText.color = _activeColor;
				}
			}
			else
			{
				_giftCountText.enabled = false;
			}

			if (_storeText.color == _activeColor)
			{
				_storeText.color = _notActiveColor;
			}
			else
			{
				_storeText.color = _activeColor;
			}
		}

		public void RefreshManager()
		{
			UnityUiHelper.Subscribe(gameObject, OnClick);
			UnityUiHelper.SetColor(gameObject);
			TranslateHelper.Translate(gameObject, true);

			QuestHelper.RecalculateCompletedCount();
		}

		public void OnClick(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			switch (obj.name)
			{
				case "VacationButton":
					World.Instance.Cicle.StateChange(GameState.Aspen);
					break;
				case "SettingsButton":
					World.Instance.Cicle.StateChange(GameState.Settings);
					break;
				case "MoreButton":
					AdHelper.ShowMoreApps();
					break;
				case "GiftsButton":
					World.Instance.Cicle.StateChange(GameState.Gifts);
					break;
				case "KittensButton":
					World.Instance.Cicle.StateChange(GameState.Kittens);
					break;
				case "RateUsButton":
					GameCenterHelper.RateUs();
					break;
                case "PowerButton":
#if UNITY_EDITOR
                    Debug.Break();
#else
					Application.Quit();
#endif
					break;
				case "LevelsButton":
					World.Instance.Cicle.StateChange(GameState.HardMode);
					break;
				case "RealmsButton":
					World.Instance.Cicle.StateChange(GameState.SelectGame, false);
					break;
				case "PlayButton":
					World.Instance.Cicle.StateChange(GameState.GameStarted, GameCenterHelper.GetLastHardMode());
					break;
				case "StoreButton":
					World.Instance.Cicle.StateChange(GameState.Store);
					break;
				case "StarsRaitingButton":
					GooglePlayServicesHelper.ShowLeaderboards(LeaderBoardType.Stars);
					break;
				case "CoinsRatingButton":
					GooglePlayServicesHelper.ShowLeaderboards(LeaderBoardType.Coins);
					break;
		    }
        }
    }
}

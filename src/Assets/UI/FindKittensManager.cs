/*
 * Runs a card-flip mini game in which nine face-down cards hide three copies each of kitten
 * sprites 4, 5 and 6 in random order. After the player opens three cards, the end panel reports a
 * result based on how many different kittens were found. RefreshManager caches the cards and the
 * end panel once, hooks clicks to OnClick and deals a fresh game. OnClick flips cards and counts
 * the opens, calling GameEnd on the third.
 */
using Assets.Game;
using Assets.Helpers;
using Assets.Helpers.Contracts;
using Assets.Packs;
using Assets.UI.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.UI
{
    public class FindKittensManager : MonoBehaviour, IManager
    {
        #region MonoBehaviour

        /// <summary>
        /// _cards and _kittens are parallel lists: entry i holds a card's background and the kitten
        /// image inside that card.
        /// </summary>
        private List<Image> _cards = new List<Image>();
        private List<Image> _kittens = new List<Image>();
        private Text _coinsText;
        private GameObject _gameEndPanel;
        private Text _gameResult;
        /// <summary>
        /// Kitten sprite index dealt to each card position.
        /// </summary>
        private List<int> _kittensIndexes = new List<int>();
        private int openCount;
        private HardMode _gameMode = HardMode.Easy;
        private int _coinsBet = 500;
        /// <summary>
        /// Kitten index of each card opened this round, in opening order.
        /// </summary>
        private List<int> _kittensResult = new List<int>();

        #endregion

        #region Public

        public void RefreshManager()
        {
            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            // Children are scanned only on the first call; later calls reuse the cached lists.
            if (_cards.Count == 0)
            {
                foreach (Transform item in gameObject.transform)
                {
                    if (item.name.StartsWith("Card"))
                    {
                        _cards.Add(item.GetComponent<Image>());
                        _kittens.Add(item.FindChild("Image").GetComponent<Image>());
                    }
                    if (item.name == "EndGamePanel")
                    {
                        _gameEndPanel = item.gameObject;
                        _coinsText = _gameEndPanel.transform.FindChild("Coins").GetComponent<Text>();
                        _gameResult = _gameEndPanel.transform.FindChild("GameResult").GetComponent<Text>();
                    }
                }
            }

            UnityUiHelper.SetColor(_gameEndPanel);

            UnityUiHelper.Subscribe(gameObject, OnClick);

            NewGame();
        }

        #endregion

        #region Private

        private void NewGame()
        {
            foreach (var item in _cards)
            {
                item.sprite = World.Prefabs.Factory.CardOff;
            }
            foreach (var item in _kittens)
            {
                item.enabled = false;
            }

            _gameEndPanel.SetActive(false);

            openCount = 0;
            _kittensResult.Clear();

            // Each row holds three copies of one kitten index, and a randomly chosen row gives up
            // its first item until all nine are dealt. A draw from an emptied row adds nothing and
            // the loop draws again, so every deal has three 4s, three 5s and three 6s.
            var row1 = new List<int>();
            row1.Add(4); row1.Add(4); row1.Add(4);
            var row2 = new List<int>();
            row2.Add(5); row2.Add(5); row2.Add(5);
            var row3 = new List<int>();
            row3.Add(6); row3.Add(6); row3.Add(6);
            _kittensIndexes.Clear();
            while (_kittensIndexes.Count < 9)
            {
                List<int> row = null;
                switch (World.StaticRenderer.Rand.Next(0, 3))
                {
                    case 0: row = row1; break;
                    case 1: row = row2; break;
                    case 2: row = row3; break;
                    default: continue;
                }
                if (row.Count > 0)
                {
                    _kittensIndexes.Add(row[0]);
                    row.RemoveAt(0);
                }
            }
        }

        private void GameEnd()
        {
            _gameEndPanel.SetActive(true);

            // One distinct kitten means three of a kind, two means a pair, and three means all
            // different, which is a loss.
            switch (_kittensResult.Distinct().Count())
            {
                case 1:
                    _gameResult.text = "YOU WIN";
                    _coinsText.text = "Collection item 4-5";
                    _coinsText.gameObject.SetActive(true);
                    break;
                case 2:
                    _gameResult.text = "YOU WIN";
                    _coinsText.text = "Collection item 1-3";
                    _coinsText.gameObject.SetActive(true);
                    break;
                case 3:
                    _gameResult.text = "YOU LOSE";
                    _coinsText.gameObject.SetActive(false);
                    break;
            }
        }

        #endregion

        #region Implementation of IManager

        public void OnClick(GameObject obj)
        {
            if (obj == null)
                return;
            if (obj.name.StartsWith("Card"))
            {
                // The number after "Card_" is used directly as a list index, so the card children
                // must be listed in that numeric order starting at 0.
                int cardIndex = Convert.ToInt32(obj.name.Replace("Card_", string.Empty));
                var currentImage = _cards[cardIndex];
                // Only face-down cards react; clicking an opened card does nothing.
                if (currentImage.sprite == World.Prefabs.Factory.CardOff)
                {
                    openCount++;
                    var kittenIndex = _kittensIndexes[cardIndex];
                    currentImage.sprite = World.Prefabs.Factory.CardOn;
                    _kittens[cardIndex].sprite = PackManager.Factory.Kittens[kittenIndex];
                    _kittens[cardIndex].SetNativeSize();
                    _kittens[cardIndex].enabled = true;
                    _kittensResult.Add(kittenIndex);

                    if (openCount == 3)
                    {
                        GameEnd();
                    }
                }
            }
            // Card names match none of these cases, so a card click passes through untouched.
            switch (obj.name)
            {
                case "NewGame":
                    NewGame(); break;
                case "EndGame": break;
                case "Back": break;
            }
        }

        #endregion
    }
}

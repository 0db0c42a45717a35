/*
 * Shows the store form. Each refresh connects billing first, then sets up every SellButton,
 * inactive ones included, with its text, its sold mark and an enabled state read from the
 * connection. A click on a SellButton buys its product, and the only named button is Back.
 */
using Assets.Game;
using Assets.Game.Tools;
using Assets.Helpers;
using Assets.UI.Base;
using Assets.UI.Controls;
using UnityEngine;

namespace Assets.UI
{
    /// <summary>
    /// Store screen: one SellButton per product, bought through the store's billing.
    /// </summary>
    public class StoreManager : MonoBehaviour, IManager
    {
        public void RefreshManager()
        {
            PurchaseHelper.Connect();

            UnityUiHelper.Subscribe(gameObject, OnClick);
            UnityUiHelper.SetColor(gameObject);
            TranslateHelper.Translate(gameObject, true);

            foreach (var button in gameObject.GetComponentsInChildren<SellButton>(true))
            {
                button.CacheElements();
                button.TranslateButton();
                button.UpdateSoldState(PurchaseHelper.IsPurchased(button.Type));
                // The connection state is read once per refresh, right after Connect is called.
                button.SetEnabledState(PurchaseHelper.IsConnected);
            }
        }

        public void OnClick(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            // SellButton is checked before the name switch, so a product button is never handled
            // by its name.
            var sellButton = obj.GetComponent<SellButton>();
            if (sellButton != null)
            {
                PurchaseHelper.Purchase(sellButton.Type);
                return;
            }
            switch (obj.name)
            {
                case "BackButton":
                    World.Instance.Cicle.StateChange(GameState.Splash);
                    break;
            }
        }
    }
}

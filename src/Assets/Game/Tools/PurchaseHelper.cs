/*
 * Tracks in-app purchases in the static Purchases list through a chain of
 * AndroidInAppPurchaseManager events. Connect starts billing setup, OnBillingConnected asks for
 * product details, and OnRetriveProductsFinised marks the helper connected, rebuilds Purchases
 * from the inventory and passes the ownership of five products to SecureItems. Purchase starts a
 * buy, and OnProductPurchased records it and refreshes an open store screen. Product SKUs are the
 * PurchaseType names, converted both ways by ToString and Enum.Parse.
 */
using System.Collections.Generic;
using static Assets.Helpers.SecurePrefs;
using Assets.UI;
using Assets.UI.Enums;
using System;
using UnityEngine;

namespace Assets.Game.Tools
{
    public static class PurchaseHelper
    {
        public static bool IsConnected = false;

        public static List<PurchaseType> Purchases = new List<PurchaseType>();

        public static bool IsPurchased(PurchaseType type)
        {
            return Purchases.Contains(type);
        }

        /// <summary>
        /// Returns false without contacting billing when the type is already owned; true means only
        /// that the request was sent.
        /// </summary>
        public static bool Purchase(PurchaseType type)
        {
            if (IsPurchased(type)) return false;

            // Removing the handler before adding it keeps it registered once, however often this
            // runs.
            AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
            AndroidInAppPurchaseManager.Client.Purchase(ConvertToSku(type));

            return true;
        }

        public static void Connect()
        {
            // Does nothing once product retrieval has succeeded; until then, each call restarts
            // setup.
            if (!IsConnected)
            {
                AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
                AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
                AndroidInAppPurchaseManager.Client.Connect();
            }
        }

        private static void OnProductPurchased(BillingResult result)
        {
            if (result.IsSuccess)
            {
                var type = FromSku(result.Purchase.SKU);
                if(!Purchases.Contains(type))
                    Purchases.Add(type);

                SecureItems.OnPurchaseSell(type);
                if (World.Gui.CurrentManager is StoreManager)
                {
                    World.Gui.CurrentManager.RefreshManager();
                }
            }
        }

        private static void OnBillingConnected(BillingResult result)
        {
            if (result.IsSuccess)
            {
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
                AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
            }
        }

        private static void OnRetriveProductsFinised(BillingResult result)
        {
            if (result.IsSuccess)
            {
                IsConnected = true;

                // Purchases is replaced by the inventory, so a type added earlier but missing
                // there is dropped.
                Purchases.Clear();
                foreach (var purchase in AndroidInAppPurchaseManager.Client.Inventory.Purchases)
                {
                    var type = FromSku(purchase.SKU);
                    Purchases.Add(type);
                }

                SecureItems.CheckPurchases(
                    IsPurchased(PurchaseType.mbdisableads),
                    IsPurchased(PurchaseType.mbbuy1500),
                    IsPurchased(PurchaseType.mbbuy5000),
                    IsPurchased(PurchaseType.mbbuy25000),
                    IsPurchased(PurchaseType.mbbuy50000)
                    );
              
            }
        }

        private static PurchaseType FromSku(string sku)
        {
              // Enum.Parse throws ArgumentException for a SKU that is not a PurchaseType name.
              return (PurchaseType)Enum.Parse(typeof(PurchaseType), sku);
        }

        private static string ConvertToSku(PurchaseType type)
        {
            return type.ToString();
        }
    }
}

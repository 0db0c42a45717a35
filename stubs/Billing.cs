// Replacement of the Android native plug-in's in-app billing part (global namespace): the billing service
// connects, owns nothing and answers every purchase unpaid. Only a test that sets
// AndroidInAppPurchaseClient.AnswerPaidForTests itself gets a paid answer.
using System;
using System.Collections.Generic;

/// <summary>One bought (or asked-for) product.</summary>
public class BillingPurchase
{
    internal BillingPurchase(string sku)
    {
        SKU = sku;
    }

    public string SKU { get; }
}

public class BillingResult
{
    internal BillingResult(bool isSuccess, BillingPurchase purchase)
    {
        IsSuccess = isSuccess;
        Purchase = purchase;
    }

    public bool IsSuccess { get; }

    /// <summary>The product a purchase answer is about; null for connect and product-list answers.</summary>
    public BillingPurchase Purchase { get; }
}

/// <summary>The products the player owns.</summary>
public class BillingInventory
{
    private readonly List<BillingPurchase> _purchases = new List<BillingPurchase>();

    internal BillingInventory()
    {
    }

    public IEnumerable<BillingPurchase> Purchases => _purchases;

    internal void Add(string sku)
    {
        if (!_purchases.Exists(p => p.SKU == sku))
        {
            _purchases.Add(new BillingPurchase(sku));
        }
    }
}

public class AndroidInAppPurchaseClient
{
    internal AndroidInAppPurchaseClient()
    {
    }

    /// <summary>
    /// For tests only: when true, Purchase answers paid and the product is owned from then on.
    /// Nothing in the game or the host sets it.
    /// </summary>
    public bool AnswerPaidForTests { get; set; }

    /// <summary>Starts empty: the player owns nothing.</summary>
    public BillingInventory Inventory { get; } = new BillingInventory();

    public void Connect() => AndroidInAppPurchaseManager.RaiseBillingSetupFinished(new BillingResult(true, null));

    public void RetrieveProducDetails() =>
        AndroidInAppPurchaseManager.RaiseRetrieveProducsFinished(new BillingResult(true, null));

    public void Purchase(string sku)
    {
        if (AnswerPaidForTests)
        {
            Console.WriteLine("[billing] purchase " + sku + ": paid (test)");
            Inventory.Add(sku);
            AndroidInAppPurchaseManager.RaiseProductPurchased(new BillingResult(true, new BillingPurchase(sku)));
            return;
        }
        Console.WriteLine("[billing] purchase " + sku + ": not paid");
        AndroidInAppPurchaseManager.RaiseProductPurchased(new BillingResult(false, new BillingPurchase(sku)));
    }
}

public static class AndroidInAppPurchaseManager
{
    public static event Action<BillingResult> ActionProductPurchased;

    public static event Action<BillingResult> ActionBillingSetupFinished;

    public static event Action<BillingResult> ActionRetrieveProducsFinished;

    public static AndroidInAppPurchaseClient Client { get; } = new AndroidInAppPurchaseClient();

    internal static void RaiseProductPurchased(BillingResult result) => ActionProductPurchased?.Invoke(result);

    internal static void RaiseBillingSetupFinished(BillingResult result) => ActionBillingSetupFinished?.Invoke(result);

    internal static void RaiseRetrieveProducsFinished(BillingResult result) => ActionRetrieveProducsFinished?.Invoke(result);
}

// Stand-in for the Google Play billing plugin: no store is reached. Connect connects, the inventory
// holds the purchases owned on this machine, Consume removes one, and each raises its event at once.
// Purchase only remembers what was asked and takes no payment: the store answers unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchaseTemplate
{
    public string OrderId;
    public string SKU;
    public string DeveloperPayload;
    public string OriginalJson;
    public string Token;
    public string Signature;
    public int State;
}

public class BillingResult
{
    public int Response;
    public string Message;
    public GooglePurchaseTemplate Purchase;

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        Response = response;
        Message = message;
        Purchase = purchase;
    }

    public bool IsSuccess
    {
        get { return Response == 0; }
    }
}

public class GoogleInventory
{
    public List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();
}

public class AndroidInAppPurchaseManager
{
    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;
    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionProductConsumed;

    public static AndroidInAppPurchaseManager Client = new AndroidInAppPurchaseManager();

    public bool IsConnected = false;
    public bool IsInventoryLoaded = false;
    // A read of the inventory ends inside RetrieveProducDetails, before its event is raised.
    public bool IsProductRetrievingInProcess = false;
    public GoogleInventory Inventory = new GoogleInventory();

    /// <summary>The last purchase asked for: "sku|payload".</summary>
    public string lastPurchaseRequest = null;

    public void Connect()
    {
        IsConnected = true;
        Debug.Log("Google billing connected");
        if (ActionBillingSetupFinished != null)
        {
            ActionBillingSetupFinished(new BillingResult(0, "Billing service connected"));
        }
    }

    public void RetrieveProducDetails()
    {
        IsInventoryLoaded = true;
        if (ActionRetrieveProducsFinished != null)
        {
            ActionRetrieveProducsFinished(new BillingResult(0, Inventory.Purchases.Count + " owned purchases"));
        }
    }

    public void Purchase(string sku, string payload)
    {
        lastPurchaseRequest = sku + "|" + payload;
        Debug.Log("Google Purchase " + lastPurchaseRequest + ": no payment is taken here");
    }

    public void Consume(string sku)
    {
        GooglePurchaseTemplate owned = Inventory.Purchases.Find(p => p.SKU == sku);
        BillingResult result = owned == null ? new BillingResult(8, "Item not owned: " + sku) : new BillingResult(0, "Consumed", owned);
        Inventory.Purchases.Remove(owned);
        if (ActionProductConsumed != null)
        {
            ActionProductConsumed(result);
        }
    }
}


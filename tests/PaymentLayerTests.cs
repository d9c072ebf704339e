/*
 * Runs the payment layer channelSDK from start to finish against the store, payment and analytics
 * classes, with the game's Lua side replaced by functions that record each call in a global
 * string. The constructor clears all static state and the storage folder, then reruns
 * GameManager.Start, so no test sees another's orders or purchases. Parallel runs are off because
 * that state is static. The assertions read the recorded Lua calls, the store's last request and
 * inventory, and the last recorded SDK and analytics requests. PlatformLayer reaches the Alipay
 * and WeChat paths and the protected order list.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A platform layer as a game build would add one: it picks the pay type in StartPay and keeps
/// pending orders.
/// </summary>
public class PlatformLayer : channelSDK
{
    /// <summary>
    /// StartPay reads this, so Platform sets it after InitSDK and before any buy.
    /// </summary>
    public PayType payType = PayType.ALIPAY;

    /// <summary>
    /// The fixed order ID and URLs are set before Pay, so the Alipay and WeChat tests can expect
    /// T100 and these URLs in the SDK requests.
    /// </summary>
    public override void StartPay()
    {
        curPayType = payType;
        curOrderId = "T100";
        m_AliPayURL = "https://localhost/alipay";
        m_WeXinPayURL = "https://localhost/wechat";
        Pay();
    }

    /// <summary>
    /// The storage test shows that ("t1") becomes "t1:42,third-t1,gold_600,6.0,1005,1,0;" in the
    /// record, with 42 as curUserID, taken from the Lua UserData.
    /// </summary>
    public void AddOrder(string key)
    {
        AddOrderInfoToList(key, "third-" + key, curUserID, "gold_600", "6.0", "1005", "1", "0");
    }

    public void RemoveOrder(string key)
    {
        RemoveOrderInfo(key);
    }
}

public class PaymentLayerTests
{
    // The game's Lua side: each function the layer calls records what it gets in 'calls'.
    const string GameLua = @"
UserData = { id = 42 }
calls = ''
local function record(name)
    return function(...) calls = calls .. name .. '(' .. table.concat({...}, ',') .. ');' end
end
call_message_box = record('call_message_box')
close_pay_ui = record('close_pay_ui')
CheckUIByPayResult = record('CheckUIByPayResult')
sendPorductToServer = record('sendPorductToServer')
function GetGoldByGiftPack(giftPackageID) return 600 end
";

    /// <summary>
    /// The constructor gives this object to GameManager, and Platform adds the platform layers to
    /// the same object.
    /// </summary>
    GameObject gameObject;

    /// <summary>
    /// Starts as the program does, from a clean state: the static state of the layer and the
    /// plug-ins is reset and no order is stored.
    /// </summary>
    public PaymentLayerTests()
    {
        // Every static field, private ones included, goes back to its default value, which also
        // drops handlers that earlier tests attached to the store's events. xUnit builds a new
        // instance for each test, so this runs before every test.
        foreach (Type type in new[] { typeof(channelSDK), typeof(AndroidInAppPurchaseManager), typeof(AlipaySdk), typeof(WeChatSdk), typeof(TDGAVirtualCurrency) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }
        // The reset above set Client to null, so a fresh store is made: disconnected, with an
        // empty inventory.
        AndroidInAppPurchaseManager.Client = new AndroidInAppPurchaseManager();
        // DBManager recreates the folder in Start, so the next Start begins with no userProduct
        // record.
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
        gameObject = new GameObject("GameManager");
        gameObject.AddComponent<GameManager>().Start();
        // This has to come after Start, because Start creates the Lua state.
        GameManager.lua.DoString(GameLua);
    }

    /// <summary>
    /// Each recorder appends "name(args joined by commas);", so the order of the calls can be
    /// asserted as one string.
    /// </summary>
    static string Calls
    {
        get { return (string)GameManager.lua["calls"]; }
    }

    static AndroidInAppPurchaseManager Store
    {
        get { return AndroidInAppPurchaseManager.Client; }
    }

    /// <summary>
    /// The purchase counts as already owned. Its JSON, token and signature come from the SKU, so
    /// Sent can predict them.
    /// </summary>
    static GooglePurchaseTemplate Owned(string orderId, string sku, string payload)
    {
        GooglePurchaseTemplate purchase = new GooglePurchaseTemplate { OrderId = orderId, SKU = sku, DeveloperPayload = payload, OriginalJson = "{\"productId\":\"" + sku + "\"}", Token = "token-" + sku, Signature = "signature-" + sku };
        Store.Inventory.Purchases.Add(purchase);
        return purchase;
    }

    /// <summary>
    /// This is the recorded entry expected for an upload: the JSON, token and signature as Base64
    /// of their UTF-8 bytes, with count 1. For example, ("gold_600", 1005, 7) gives
    /// "sendPorductToServer(&lt;json&gt;,gold_600,&lt;token&gt;,&lt;signature&gt;,1005,1,7);".
    /// </summary>
    static string Sent(string sku, int giftPackageID, int toUser)
    {
        Func<string, string> base64 = text => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        return "sendPorductToServer(" + base64("{\"productId\":\"" + sku + "\"}") + "," + sku + "," + base64("token-" + sku) + "," + base64("signature-" + sku) + "," + giftPackageID + ",1," + toUser + ");";
    }

    /// <summary>
    /// The payload expected afterwards is "1,1005,42,7": the player ID 42 from Lua plus this 7,
    /// which also comes back as the upload's last argument.
    /// </summary>
    static void Buy(channelSDK layer, string priceID = "gold_600")
    {
        layer.ProcessBuy(1, 1005, "600 Gold", 1, priceID, "6.0", 0, 7, false);
    }

    static void BuyAndPay(string orderId)
    {
        channelSDK.instance.LoadOrderInfoInLocal();
        Buy(channelSDK.instance);
        // The store's Purchase takes no payment, so the paid result is raised directly, with a
        // payload that matches Buy's.
        channelSDK.OnProductPurchased(new BillingResult(0, "OK", Owned(orderId, "gold_600", "1,1005,42,7")));
    }

    /// <summary>
    /// This is the first "|" field of the charge request; for Google it looks like "42-" followed
    /// by digits.
    /// </summary>
    static string OpenEventID
    {
        get { return TDGAVirtualCurrency.lastChargeRequest.Split('|')[0]; }
    }

    PlatformLayer Platform(channelSDK.PayType payType)
    {
        PlatformLayer layer = gameObject.AddComponent<PlatformLayer>();
        layer.InitSDK(new AndroidJavaObject(), null);
        layer.payType = payType;
        return layer;
    }

    // 1. Start

    [Fact]
    public void StartSetsUpTheLayerWithTheActivity()
    {
        // Start's InitSDK leaves the instance on the constructor's object and keeps the activity
        // handle.
        Assert.Same(gameObject, channelSDK.instance.gameObject);
        Assert.NotNull(typeof(channelSDK).GetField("curActivity", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(channelSDK.instance));
        Assert.Equal("0", channelSDK.instance.GetChannel());
    }

    // 2. Start billing after login

    [Fact]
    public void LoginStartsBillingAndDeliversOwnedPurchasesOneByOne()
    {
        // Both payloads name player 42 with a last field of 0; starting billing connects the store
        // and delivers only the first purchase.
        Owned("GPA.1", "gold_600", "1,1005,42,0");
        Owned("GPA.2", "gold_1200", "1,1006,42,0");

        channelSDK.instance.LoadOrderInfoInLocal();
        Assert.True(Store.IsConnected);
        Assert.Equal("CheckUIByPayResult(1005);" + Sent("gold_600", 1005, 0), Calls);

        // The second purchase is uploaded only after BuyFinished for the first.
        channelSDK.instance.BuyFinished("gold_600");
        Assert.EndsWith("CheckUIByPayResult(1006);" + Sent("gold_1200", 1006, 0), Calls);
    }

    // 3. Buy through Google Play

    [Fact]
    public void BuyAsksTheStoreAndOpensTheChargeRequest()
    {
        // Billing has to start first. Price "6.0" shows up as 6 and the gold amount as 600, the
        // value GetGoldByGiftPack returns.
        channelSDK.instance.LoadOrderInfoInLocal();
        Buy(channelSDK.instance);

        Assert.Equal("close_pay_ui();", Calls);
        Assert.Equal("gold_600|1,1005,42,7", Store.lastPurchaseRequest);
        Assert.Matches(@"^42-\d+\|gold_600\|6\|CNY\|600\|GOOGLE$", TDGAVirtualCurrency.lastChargeRequest);
    }

    [Fact]
    public void BuyIsRefusedWithoutTheStoreOrWhileAnotherIsOpen()
    {
        // Billing has not started, so the buy is refused before any store request or charge event.
        Buy(channelSDK.instance);
        Assert.Contains("call_message_box(normal,Please LAUNCH your goolge play store!)", Calls);
        Assert.Null(Store.lastPurchaseRequest);
        Assert.Null(TDGAVirtualCurrency.lastChargeRequest);

        channelSDK.instance.LoadOrderInfoInLocal();
        Buy(channelSDK.instance);
        // A second buy while the first is open is refused, and the store keeps the first request.
        Buy(channelSDK.instance, "gold_1200");
        Assert.EndsWith("call_message_box(normal,You have an unprocessed order!);", Calls);
        Assert.Equal("gold_600|1,1005,42,7", Store.lastPurchaseRequest);
    }

    // 4. Google purchase result

    [Fact]
    public void PaidPurchaseOfThePlayerIsSentToTheServer()
    {
        BuyAndPay("GPA.1");

        Assert.Equal("close_pay_ui();CheckUIByPayResult(1005);" + Sent("gold_600", 1005, 7), Calls);
    }

    [Fact]
    public void PurchaseWithoutFourFieldsIsConsumedAndOneOfAnotherPlayerKeptNotSent()
    {
        channelSDK.instance.LoadOrderInfoInLocal();
        // A payload with three fields is consumed and never sent to Lua.
        channelSDK.OnProductPurchased(new BillingResult(0, "OK", Owned("GPA.1", "gold_600", "1,1005,42")));
        Assert.Empty(Store.Inventory.Purchases);

        // Player 99 is not UserData.id 42, so the purchase stays in the inventory and nothing is
        // sent.
        channelSDK.OnProductPurchased(new BillingResult(0, "OK", Owned("GPA.2", "gold_600", "1,1005,99,0")));
        Assert.Single(Store.Inventory.Purchases);
        Assert.Equal("", Calls);
    }

    [Fact]
    public void FailedPurchaseEndsItAndClearsTheEvent()
    {
        channelSDK.instance.LoadOrderInfoInLocal();
        Buy(channelSDK.instance);
        // After a failing response, BuyOK reports an empty order ID and a new buy goes through.
        channelSDK.OnProductPurchased(new BillingResult(-1005, "User canceled"));
        channelSDK.instance.BuyOK();
        Assert.Equal(string.Empty, TDGAVirtualCurrency.lastChargeSuccess);

        Buy(channelSDK.instance, "gold_1200");
        Assert.Equal("gold_1200|1,1005,42,7", Store.lastPurchaseRequest);

        // Already owned: the inventory is read again and the owned purchase delivered.
        Owned("GPA.2", "gold_1200", "1,1005,42,7");
        channelSDK.OnProductPurchased(new BillingResult(7, "Item already owned"));
        Assert.EndsWith(Sent("gold_1200", 1005, 7), Calls);
    }

    // 5. The server's verdict

    [Fact]
    public void BuyOkReportsTheOpenEventAndBuyFinishedConsumes()
    {
        BuyAndPay("GPA.1");

        channelSDK.instance.BuyOK();
        // BuyOK reports the order ID that the charge request opened.
        Assert.Equal(OpenEventID, TDGAVirtualCurrency.lastChargeSuccess);

        // BuyFinished consumes the owned purchase, which frees the layer for the next buy.
        channelSDK.instance.BuyFinished("gold_600");
        Assert.Empty(Store.Inventory.Purchases);
        Buy(channelSDK.instance, "gold_1200");
        Assert.Equal("gold_1200|1,1005,42,7", Store.lastPurchaseRequest);
    }

    [Fact]
    public void TestOrderGetsNoSuccessEvent()
    {
        // With the store order ID "test-1", BuyOK records no success event.
        BuyAndPay("test-1");

        channelSDK.instance.BuyOK();
        Assert.Null(TDGAVirtualCurrency.lastChargeSuccess);
    }

    // 6. Alipay and WeChat Pay

    [Fact]
    public void AlipayGetsTheOrderAndCodeOneCountsAsPaid()
    {
        PlatformLayer layer = Platform(channelSDK.PayType.ALIPAY);
        Buy(layer);
        // The request carries order T100, the pack name, a fixed body, price 6, the notify URL and
        // the payload.
        Assert.Equal("T100|600 Gold|购买礼包|6|https://localhost/alipay|1,1005,42,7", AlipaySdk.lastRequest);
        Assert.Matches(@"\|ALIPAY$", TDGAVirtualCurrency.lastChargeRequest);

        layer.ThirdPayResult("ALIPAY|1");
        Assert.Equal(OpenEventID, TDGAVirtualCurrency.lastChargeSuccess);
        Assert.EndsWith("CheckUIByPayResult(1005);", Calls);
    }

    [Fact]
    public void WeChatPayGetsThePriceInCentsAndAnyOtherCodeFails()
    {
        PlatformLayer layer = Platform(channelSDK.PayType.WeChat);
        // The time is taken before the buy, so the request's timestamp in seconds must fall within
        // five seconds after it.
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Buy(layer);
        string[] request = WeChatSdk.lastRequest.Split('|');
        // The fee is in cents: a price of 6.0 gives 600.
        Assert.Equal("600 Gold|T100|CNY|600|127.0.0.1|APP", string.Join("|", request, 0, 6));
        Assert.InRange(long.Parse(request[6]), now, now + 5);
        Assert.Equal("https://localhost/wechat", request[7]);

        // Code 0 counts as failed: there is no success event and no UI check, yet the next buy is
        // accepted.
        layer.ThirdPayResult("WECHAT|0");
        Assert.Null(TDGAVirtualCurrency.lastChargeSuccess);
        Assert.DoesNotContain("CheckUIByPayResult", Calls);
        Buy(layer, "gold_1200");
        Assert.Contains("|gold_1200|", TDGAVirtualCurrency.lastChargeRequest);
    }

    // 7. Pending orders in local storage

    [Fact]
    public void PendingOrdersAreStoredAndTheLastRemovalDeletesTheRecord()
    {
        PlatformLayer layer = Platform(channelSDK.PayType.ALIPAY);
        string record = Path.Combine(Application.persistentDataPath, "userProduct");
        layer.AddOrder("t1");
        layer.AddOrder("t2");
        // The pending orders are kept as one string in the order they were added.
        Assert.Equal("t1:42,third-t1,gold_600,6.0,1005,1,0;t2:42,third-t2,gold_600,6.0,1005,1,0;", File.ReadAllText(record));

        layer.RemoveOrder("t1");
        layer.RemoveOrder("t2");
        // Removing the last order deletes the file instead of leaving an empty record.
        Assert.False(File.Exists(record));
    }
}

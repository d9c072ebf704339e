/*
 * Drives in-game purchases for a channel. ProcessBuy stores the pending purchase in shared fields,
 * StartPay and Pay send it to Google Play billing, Alipay or WeChat, and BeginPay reports the
 * charge request to TDGAVirtualCurrency. Google Play results arrive through static billing
 * callbacks that forward to the static instance's GooglePayCompleted. That method checks the
 * comma-separated payload and hands the Base64-encoded receipt to a global method. The static
 * isPurchasing flag lets ProcessBuy refuse a second purchase until a result or failure path clears
 * it. Unconsumed Google purchases are worked through one at a time by reading the inventory again
 * after each consumption, and a pending order table can be saved to local storage and loaded from
 * it as a delimited UTF-8 string.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class channelSDK : Base
{
    /// <summary>
    /// Each value is a single bit, so values can be combined into a mask; EnablePayment tests
    /// supportPayType against them with a bitwise AND.
    /// </summary>
    public enum PayType
    {
        IOS = 0x0001,
        GOOGLE = 0x0002,
        ALIPAY = 0x0004,
        WeChat = 0x0008
    }

    /// <summary>
    /// One pending order as kept in OrderInfoList. Every field is a string, so it can be written
    /// and read back in the delimited format built by ParseOrderInfoListToByte.
    /// </summary>
    protected class OrderInfo
    {
        public string userID = null;
        public string thirdOrderID = null;
        public string priceID = null;
        public string price = null;
        public string giftPackageId = null;
        public string count = null;
        public string toUser = null;
    }

    /// <summary>
    /// Notify URLs passed unchanged as the last argument to WeChatSdk.Pay and AlipaySdk.Pay. The
    /// base class leaves them empty.
    /// </summary>
    protected string m_WeXinPayURL = string.Empty;
    protected string m_AliPayURL = string.Empty;

    protected string m_open_id = string.Empty;

    //---------------------------------------------------------------------------------------

    protected AndroidJavaObject curActivity;

    protected AndroidJavaClass curclass;


    //--------------------------------退出游戏----------------------------------

    protected bool bLogout = false;

    //--------------------------------登录游戏----------------------------------
    public static bool bLogined = false;

    protected bool bLogining = false;

	public static channelSDK instance = null;
    //----------------------------------服务器登录------------------------------
    private string strUserID = string.Empty;
    /// <summary>
    /// 玩家ID
    /// </summary>
    public string curUserID
    {
        // The id is cached after the first successful read. Until the user data holds an "id", the
        // getter returns empty and tries again on the next read. The value goes through Int64, so
        // a stored number 42 or string "42" both become "42".
        get
        {
            if(strUserID == string.Empty)
            {
                object obj = gamemager.GetUserDataByKey("id");
                if(obj != null)
                {
                    Int64 id = Convert.ToInt64(obj);
                    strUserID = id.ToString();
                }
            }
            return strUserID;
        }
    }

    #region --------------------------修改帐号--------------------------

    protected bool bChangeAccount = false;
    protected bool bChangeAccount1 = false;
    #endregion
    //--------------------------------切换账号----------------------------------

    #region --------------------------IOS IAP 相关--------------------------

    protected static IAPiOS iapiOS = null;

    /// <summary>
    /// State of the purchase in progress. ProcessBuy fills it, GooglePayCompleted overwrites it
    /// from the payload, and the payment calls and analytics reports read it.
    /// </summary>
    protected int curGiftPackageID = 0;
    protected int curCount = 0;
    protected long curToUserID = 0;
    protected double curPrice = 0;
    protected string curOrderId = string.Empty;

    //当前充值类型
    protected PayType curPayType = PayType.GOOGLE;

    /// <summary>
    /// Currency code passed to BeginPay, PayOK, PayFail and WeChatSdk.Pay.
    /// </summary>
    protected string curCurrencyType = "CNY";

    protected string curPriceID = string.Empty;
    protected int curSid = 1;

    /// <summary>
    /// Set by BeginPay and cleared by PayOK or PayFail, so that a success report names the same
    /// event as the earlier request.
    /// </summary>
    protected string eventID = string.Empty;

    protected string curGiftPackageName = string.Empty;


    //----------------------------------proces支付----------------------------------
    //--------------AndroidIAP-------------
    protected static bool isPurchasing = false;

    /// <summary>
    /// 未处理的订单表 (key=transactionIdentifier)
    /// </summary>
    protected Dictionary<string, OrderInfo> OrderInfoList = null;

    /// <summary>
    /// OnRetrieveProductsFinised and OnProductPurchased set this from the Google order id. While it
    /// is set, the next PayOK or PayFail clears it and eventID and skips the analytics call.
    /// </summary>
    static bool bGooglePayTest = false;
    #endregion--------------------------IOS IAP 相关--------------------------

    public virtual string GetChannel()
    {
        // Base channel id; it is virtual so a channel subclass can return its own.
        return "0";
    }

    //--------------------------------初始化SDK----------------------------------
    public virtual void InitSDK(AndroidJavaObject obj, AndroidJavaClass cur)
    {
        Util.Log("************************************************************************************Init SDK");
        curActivity = obj;
        curclass = cur;

		// Registers this object as the static instance. The static Google billing callbacks
		// forward purchases to it and return early while it is null.
		instance = this;
		if (instance == null)
		{
			Util.Log("************************************************************************************Init SDK instance is null");
		}
    }

    public virtual void InitUI() { }

    //-------------------------------获取登陆账户ID---------------------------
    public virtual string GetPlatformUID()
    {
        // Returns m_open_id, which stays empty in the base class unless something assigns it.
        return m_open_id;
    }

    public virtual void LoginSuccess()
    {

    }

    //--------------------------------注册函数----------------------------------
    public virtual void RegisterSuccess(string accountID)
    {

    }

    public virtual void BeginPay(string strorder, string paytype, string Cy, string priceID, float fPrice)
    {
        // The event id created here is the one PayOK later reports as successful.
        eventID = GeneratorEventID();
        // Asks a global method for the coin amount of the current gift package. The first returned
        // value is used, or 0 when nothing comes back.
        object[] coin = Util.CallGlobalMethod("GetGoldByGiftPack", curGiftPackageID);  
        int ncoin = 0;
        if(coin != null && coin.Length > 0)
        {
           ncoin = Convert.ToInt32(coin[0]);
        }

        TDGAVirtualCurrency.OnChargeRequest(eventID, priceID, fPrice, Cy, ncoin, paytype);
    }
    public virtual void PayOK(string strorder, string paytype, string Cy, float fPrice)
    {
        // A test order skips the success report once and resets the flag, so the next real order
        // is reported again.
        if (bGooglePayTest)
        {
            bGooglePayTest = false;
            eventID = string.Empty;
            return;
        }
        TDGAVirtualCurrency.OnChargeSuccess(eventID);
        eventID = string.Empty;
    }

    public virtual void PayFail(string strorder, string paytype, string Cy, float fPrice)
    {
        if (bGooglePayTest)
        {
            bGooglePayTest = false;
            eventID = string.Empty;
            return;
        }
        // Failure only drops the pending event id; no failure call is sent to analytics.
        eventID = string.Empty;
    }

    //--------------------------------统计SDK----------------------------------
    public virtual void SetEvent(string strEvent)
    {

    }

    //--------------------------------登录服务器----------------------------------
    public virtual void LoginToServer()
    {

    }

    //--------------------------------登出函数----------------------------------
    public virtual void LoginOut()
    {

    }

    //--------------------------------退出游戏----------------------------------
    public virtual void ExitGame()
    {

    }

    public virtual void Tracking(int eventID) { }

    public virtual string GetPayTypeStr(PayType pt)
    {
        // Only single-flag values have a name; a combined mask such as IOS|GOOGLE falls to default
        // and returns empty.
        switch(pt)
        {
            case PayType.IOS:
                return "IOS";
            case PayType.GOOGLE:
                return "GOOGLE";
            case PayType.ALIPAY:
                return "ALIPAY";
            case PayType.WeChat:
                return "WECHAT";
            default:
                return string.Empty;
        }
    }

    //---------------------------------支付相关--------------------------------

    protected int supportPayType = 3;
    //--------------------------------EnablePayment----------------------------------
    public bool EnablePayment(PayType p)
    {
        // Worked example with supportPayType 3 (IOS|GOOGLE): GOOGLE gives 3 & 2 = 2, which is
        // true; ALIPAY gives 3 & 4 = 0, which is false.
        if ((supportPayType & (int)p) != 0)
        {
            return true;
        }
        return false;
    }

    //---------------------------------生成自定义的事件Id--------------------------------
    public string GeneratorEventID()
    {
        // Uses local time at one-second resolution. The parts are appended without padding or
        // separators and prefixed with curUserID and a hyphen, so user "42" gives "42-" followed
        // by the digits.
        DateTime dt = DateTime.Now;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(dt.Year.ToString());
        sb.Append(dt.Month.ToString());
        sb.Append(dt.Day.ToString());
        sb.Append(dt.Hour.ToString());
        sb.Append(dt.Minute.ToString());
        sb.Append(dt.Second.ToString());
        return curUserID + "-" + sb.ToString();
    }
    //---------------------------------proces支付--------------------------------

    public void ProcessBuy( int sid, int giftPackageID, string giftPackageName,  int count, string priceID, string priceBySDK, int nSDKPackID,long toUser, bool isSubscription)
    {
        // Only one purchase may run at a time; the flag is shared through a static field.
        if(isPurchasing == true )
        {
            Util.CallGlobalMethod("call_message_box","normal","You have an unprocessed order!");
            return;
        }
        curSid = sid;
        curPriceID = priceID;
        // An unparsable priceBySDK leaves curPrice at 0, because TryParse sets its out value to 0
        // on failure.
        double.TryParse(priceBySDK, out curPrice);
        curGiftPackageID = giftPackageID;
        curGiftPackageName = giftPackageName;
        curToUserID = toUser;
        curCount = count;
        Util.Log("****************************************************************curPriceId="+curPriceID + " curPrice="+curPrice);
        // StartPay sets isPurchasing only when a payment request actually starts. For example,
        // GooglePay returns early when billing is not connected, and then no charge request is
        // reported.
        StartPay();
        if (isPurchasing)
        {
            BeginPay(string.Empty, GetPayTypeStr(curPayType), curCurrencyType, curPriceID, (float)curPrice);
        }
    }

    public virtual void StartPay()
    {
        // The base class always picks Google Play; a channel subclass can override this to choose
        // another type.
        curPayType = PayType.GOOGLE;
        Pay();
    }

    /// <summary>
    /// 玩家支付
    /// </summary>
    public virtual void Pay()
    {
        // Closes the pay UI before dispatching. The IOS branch starts no payment here, so
        // isPurchasing stays false for it.
        Util.CallGlobalMethod("close_pay_ui");
        if (curPayType == PayType.IOS)
        {
        }
        else if (curPayType == PayType.GOOGLE)
        {
            //1-安卓谷歌支付
            GooglePay(curPriceID);
        }
        else if (curPayType == PayType.ALIPAY)
        {
            //2 -支付宝支付
            Alipay(curOrderId);
        }
        else if (curPayType == PayType.WeChat)
        {
            //3-微信支付
            WeChatPay(curOrderId);
        }
    }

    /// <summary>
    /// 第三方支付宝
    /// </summary>
    /// <param name="transID"></param>
    protected virtual void Alipay(string transID)
    {
        //-----------------------------游戏内购买礼包信息-----------------------------

        //url格式：sid,giftid,userid,touserid
        string url = curSid.ToString() + "," + curGiftPackageID.ToString() + "," + curUserID + "," + curToUserID.ToString();

        // Uses the package name as the subject, or "礼包订单:" plus the order id when the name is
        // null. The price goes as curPrice.ToString(), and the comma-joined url is passed last.
        AlipaySdk.Pay(transID, curGiftPackageName == null ? "礼包订单:" + transID : curGiftPackageName, "购买礼包", curPrice.ToString(), m_AliPayURL, url);
        isPurchasing = true;
    }


    protected virtual void WeChatPay(string transID)
    {
        // The amount is passed in the smallest unit, rounded to the nearest one: curPrice 6.0
        // becomes 600. The timestamp converts server milliseconds to seconds.
        WeChatSdk.Pay(curGiftPackageName == null ? "礼包订单:" + transID : curGiftPackageName, transID, curCurrencyType, (int)Math.Round(curPrice * 100), "127.0.0.1", "APP", (gamemager.GetCurServerTime() / 1000).ToString(), m_WeXinPayURL);
        // The flag is set after the SDK call, so ProcessBuy then reports the charge request.
        isPurchasing = true;
    }

    protected virtual void GooglePay(string priceID)
    {
        // When billing is not connected, the player gets a message and isPurchasing stays
        // unchanged.
        if (!AndroidInAppPurchaseManager.Client.IsConnected)
        {
            Util.CallGlobalMethod("call_message_box", "normal", "Please LAUNCH your goolge play store!");
            return;
        }
        Util.Log("**********************google pay priceID="+priceID);
        // This developer payload is read back by GooglePayCompleted in the same order. For
        // example, sid 1, gift 5, user "42" and toUser 0 give "1,5,42,0".
        string url = curSid.ToString() + "," + curGiftPackageID.ToString() + "," + curUserID + "," + curToUserID.ToString();
        AndroidInAppPurchaseManager.Client.Purchase(priceID, url);
        isPurchasing = true;
    }


    //--------------AndroidIAP-------------

    protected void AddOrderInfoToList(string transationIdentifier, string thirdOrderID , string userID, string priceID, string price, string giftPackageId, string count, string toUser)
    {
        // Creates the table lazily. An id that is already present is ignored and nothing is saved.
        if (OrderInfoList == null)
        {
            OrderInfoList = new Dictionary<string, OrderInfo>();
        }
        else
        {
            if (OrderInfoList.ContainsKey(transationIdentifier))
                return;
        }
        OrderInfo order = new OrderInfo();
        order.userID = userID;
        order.thirdOrderID = thirdOrderID;
        order.priceID = priceID;
        order.price = price;
        order.giftPackageId = giftPackageId;
        order.count = count;
        order.toUser = toUser;
        OrderInfoList.Add(transationIdentifier, order);
        // The whole table is written again on each add, not just the new entry.
        SaveOrderInfoToLocal();
    }

    protected byte[] ParseOrderInfoListToByte()
    {
        // Each entry becomes "id:userID,thirdOrderID,priceID,price,giftPackageId,count,toUser;".
        // Null fields append as empty, and no value may contain ':', ',' or ';' if
        // LoadOrderInfoInLocal is to read the string back.
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, OrderInfo> kv in OrderInfoList)
        {
            sb.Append(kv.Key + ":");
            sb.Append(kv.Value.userID + ",");
            sb.Append(kv.Value.thirdOrderID + ",");
            sb.Append(kv.Value.priceID + ",");
            sb.Append(kv.Value.price + ",");
            sb.Append(kv.Value.giftPackageId + ",");
            sb.Append(kv.Value.count + ",");
            sb.Append(kv.Value.toUser + ";");
        }
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    protected void SaveOrderInfoToLocal()
    {
        // An empty table deletes the stored record instead of writing empty bytes. OrderInfoList
        // must not be null here.
        if (OrderInfoList.Count == 0)
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Del, "userProduct");
        }
        else
        {
            dbmager.SetDBCtr(DBCtrlType.Type_Updata, "userProduct", ParseOrderInfoListToByte());
        }
    }

    public void LoadOrderInfoInLocal()
    {
        Util.Log("***********************************LoadOrderInfoInLocal");
        if (!EnablePayment(PayType.GOOGLE) || EnablePayment(PayType.GOOGLE))
        {
            if (EnablePayment(PayType.GOOGLE))
            {
                // Registers the billing handlers and connects to Google Play when that payment
                // type is enabled in supportPayType.
                InitGoogleIAP();
            }
            return;
        }
        // Replaces the table before the read; the callback fills it when the stored bytes arrive.
        // Missing data leaves it empty.
        OrderInfoList = new Dictionary<string, OrderInfo>();
        dbmager.SetDBCtr(DBCtrlType.Type_Get, "userProduct", null,
            (data) =>
            {
                if (data == null || data.ByteData == null)
                {
                    return;
                }
                string infos = Encoding.UTF8.GetString(data.ByteData);
                // The trailing ';' produces an empty last item, which is skipped.
                string[] strInfos = infos.Split(';');
                for (int i = 0; i < strInfos.Length; i++)
                {
                    if (strInfos[i] == string.Empty)
                        continue;
                    string[] strOrders = strInfos[i].Split(':');
                    string transationIdentifier = strOrders[0];
                    // When an id repeats, the first entry read is kept.
                    if (OrderInfoList.ContainsKey(transationIdentifier))
                        continue;
                    // Fields are taken by position in write order, so each entry needs all seven
                    // comma-separated values.
                    string[] strOrder = strOrders[1].Split(',');
                    OrderInfo order = new OrderInfo();
                    order.userID = strOrder[0];
                    order.thirdOrderID = strOrder[1];
                    order.priceID = strOrder[2];
                    order.price = strOrder[3];
                    order.giftPackageId = strOrder[4];
                    order.count = strOrder[5];
                    order.toUser = strOrder[6];
                    OrderInfoList.Add(strOrders[0], order);
                }
            }, null, false);
    }

    OrderInfo FindOrderInfo(string transactionIdentifier)
    {
        Util.Log("*******************************************FindOrderInfo");
        // Returns null both when no table exists and when the id is absent.
        if (OrderInfoList == null)
        {
            Util.Log("*******************************************FindOrderInfo is null");
            return null;
        }
        if (OrderInfoList.ContainsKey(transactionIdentifier))
        {
            return OrderInfoList[transactionIdentifier];
        }
        return null;
    }

    protected void RemoveOrderInfo(string transactionIdentifier)
    {
        // Saves after removing. Removing the last entry deletes the stored record through
        // SaveOrderInfoToLocal.
        OrderInfoList.Remove(transactionIdentifier);
        SaveOrderInfoToLocal();
    }

    public void BuyFinished(string transactionID)
    {       
        // Clears the purchase flag and asks Google Play to consume the purchase. The result
        // arrives in OnProductConsumed.
        isPurchasing = false;        
        AndroidInAppPurchaseManager.Client.Consume(transactionID);
    }

    public static void InitiOSIAP()
    {
    }

    protected void IAPiOSCallBack(string msg)
    {
        isPurchasing = false;
    }

    protected virtual void IOSPayCompleted(string transID, string receipt)
    {
    }

    public static void InitGoogleIAP()
    {
        // The handlers are attached before Connect so the setup result reaches OnBillingConnected.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.Client.Connect();
    }

    protected static void CheckGoogleConnect()
    {
        if (!AndroidInAppPurchaseManager.Client.IsConnected)
        {
            Util.Log("Google is not Connected ,ReConnect");
            // Detaches the handlers first so that InitGoogleIAP does not attach them a second
            // time.
            AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;
            InitGoogleIAP();
        }
    }

    static void OnBillingConnected(BillingResult result)
    {
        // A null result is treated as connected, and the handler stays attached.
        if (result == null)
        {
            OnBillingConnectFinished();
            return;
        }
        // Detaches once a real result arrives. A failure is only logged, and nothing here retries.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
        if (result.IsSuccess)
        {
            OnBillingConnectFinished();
        }
        else
        {            
            Util.Log("OnBillingConnected Failed");
        }
    }

    static void OnBillingConnectFinished()
    {
        Util.Log("****************google OnBillingConnected COMPLETE*********************");
        // Requests product details only when the inventory is not loaded and no request is already
        // running. The result goes to OnRetrieveProductsFinised.
        if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
        {
            Util.Log("********google IsInventoryLoaded COMPLETE************************");
        }
        else if (!AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess)
        {
            Util.Log("***************google RetrieveProducDetails*****************");
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }
    }


    /// <summary>
    /// Handles the Google Play inventory. Only the first owned purchase is processed per call,
    /// because of the break. OnProductConsumed asks for the inventory again while
    /// unconsumedProducts &gt; 0, which works through the rest up to a purchase of another player,
    /// as that one is not consumed.
    /// </summary>
    public static void OnRetrieveProductsFinised(BillingResult result)
    {
        Util.Log("***************google OnRetrieveProductsFinised*****************");
        // The handler detaches itself, so every later inventory read attaches it again first, as
        // OnProductPurchased and OnProductConsumed do.
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
        if (result.IsSuccess)
        {
            for (int i = 0; i < AndroidInAppPurchaseManager.Client.Inventory.Purchases.Count; i++)
            {
                GooglePurchaseTemplate p = AndroidInAppPurchaseManager.Client.Inventory.Purchases[i];
                Util.Log("****************************Purchase data****************************************");
                Util.Log("json:" + p.OriginalJson);
                Util.Log("SKU:" + p.SKU);
                Util.Log("state:" + p.State);
                Util.Log("OrderId:" + p.OrderId);
                Util.Log("payload:" + p.DeveloperPayload);
                
                // An order id without "GPA." marks the purchase as a test order for the next PayOK
                // or PayFail.
                bGooglePayTest = p.OrderId.IndexOf("GPA.") == -1;
                string developerPayload = p.DeveloperPayload;
                string orderId = p.OrderId;
                string gJson = p.OriginalJson;
                string gToken = p.Token;
                string gSignature = p.Signature;
                string gSku = p.SKU;
                if(instance == null)
                {
                    Util.Log("************google OnRetrieveProductsFinised error instance is null********************");
                    return;
                }
                instance.GooglePayCompleted(orderId, developerPayload, gJson, gSku, gToken, gSignature);
                // Sets the counter to the number of owned purchases. With three purchases owned it
                // becomes 3, so reading stops only after three consumptions.
                unconsumedProducts = AndroidInAppPurchaseManager.Client.Inventory.Purchases.Count;
                Util.Log("*********************************************************************************");
                break;
            }
            Util.Log("Connection Response: " + result.Response.ToString() + " " + result.Message);
        }
        else
        {
            Util.Log("Connection Failed Response: " + result.Response.ToString() + " " + result.Message);
        }
    }

    /// <summary>
    /// Number of Google purchases not yet consumed. It goes up with each successful purchase, is
    /// reset from the inventory, and goes down with each consumption.
    /// </summary>
    private static int unconsumedProducts = 0;
    public static void OnProductPurchased(BillingResult result)
    {
        if (result.IsSuccess)
        {
            Util.Log("google pay success " + result.Purchase.SKU);
            // Counts the new purchase so that its consumption brings the counter back down.
            unconsumedProducts++;

            bGooglePayTest = result.Purchase.OrderId.IndexOf("GPA.") == -1;
            
            string developerPayload = result.Purchase.DeveloperPayload;
            string orderId = result.Purchase.OrderId;
            string gJson = result.Purchase.OriginalJson;
            string gToken = result.Purchase.Token;
            string gSignature = result.Purchase.Signature;
            string gSku = result.Purchase.SKU;

            if(instance == null)
            {
                Util.Log("************google OnRetrieveProductsFinised error instance is null********************");
                return;
            }
            instance.GooglePayCompleted(orderId, developerPayload, gJson, gSku, gToken, gSignature);
        }
        else
        {
            // Every failure clears the purchase flag so that ProcessBuy accepts a new purchase.
            isPurchasing = false;            
            Util.Log("****************************************google purchase error:" + result.Message);            
			switch(result.Response){
			case -1005:      // Sets the current payment as user cancele.
                Util.Log(" -1005 usercancle");
				break;
			case 7:         // Sets the current payment as item already owned.
                    Util.Log("****************************支付结果2**********************************************");
                    if (result.Purchase != null)
                    {
                        Util.Log("sku:" + result.Purchase.SKU);
                        Util.Log("json:" + result.Purchase.OriginalJson);
                        Util.Log("Token:" + result.Purchase.Token);
                        Util.Log("Signature:" + result.Purchase.Signature);
                    }
                    else
                    {
                        Util.Log("Purchase is null.");
                    }
                    Util.Log("Responese:" + result.Response +" Message:"+ result.Message);
                // Response 7 means the item is already owned. The inventory is read again so the
                // unconsumed purchase goes through GooglePayCompleted.
                if (AndroidInAppPurchaseManager.Client.IsConnected && !AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess)
                {
                    Util.Log("****************************************************************************");
                    Util.Log("RetrieveProducDetails");
                    Util.Log("****************************************************************************");
                    AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
                    AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
                }
                break;
			}
                // Runs for every failure code: it reports the failed payment, then reconnects
                // billing if the connection dropped.
                instance.BuyFail();
            CheckGoogleConnect();
        }
    }

    //消耗调用的事件回调
    public static void OnProductConsumed(BillingResult result)
    {
        Util.Log("*******************google OnProductConsumed*********************************");
        if (result.IsSuccess)
        {
            Util.Log("Consumed ok " + result.Purchase.SKU);
            switch (result.Purchase.SKU)
            {
                case "CONIS_PACK":
                    break;
            }
            // For example, a counter of 3 drops to 2 and starts another inventory read. When it
            // reaches 0, the reads stop.
            unconsumedProducts--;
            if (unconsumedProducts > 0 && !AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess)
            {
                AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
                AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
            }
        }
        else
        {
            Util.Log("Consumed false");
        }
        Util.Log("Purchased Responce: " + result.Response.ToString() + " " + result.Message);
    }

    protected virtual void GooglePayCompleted(string gOrderId, string gDeveloperPayload, string gJson, string gSku, string gToken, string gSignature)
    {
        Util.Log("*****************GooglePayCompleted******************************payload=" + gDeveloperPayload);
        // The payload is the "sid,gift,user,toUser" string built by GooglePay. Any other number of
        // parts consumes the purchase, clears the flag and stops.
        string[] pData = gDeveloperPayload.Split(',');//curSid+","+curGiftPackageID+","+curUserID+","+curToUserID;
        if (pData == null)
        {
            Util.Log("google error payload*********************payload=" + gDeveloperPayload +" sku="+gSku);
            AndroidInAppPurchaseManager.Client.Consume(gSku);
            isPurchasing = false;
            return;
        }
        if (pData.Length != 4)
        {
            Util.Log("google error payload*********************len=" + pData.Length + " sku="+gSku);
            AndroidInAppPurchaseManager.Client.Consume(gSku);
            isPurchasing = false;
            return;
        }
        for (int i = 0; i < pData.Length - 1; i++)
        {
            Util.Log("*********---------------------------"+pData[i]);
        }

        // Int32.Parse and Int64.Parse throw on parts that are not numbers.
        curSid = Int32.Parse(pData[0]);
        curGiftPackageID = Int32.Parse(pData[1]);
        string uid = pData[2];
        curToUserID = Int64.Parse(pData[3]);
        // Each Google purchase counts as one package.
        curCount = 1;
        curPriceID = gSku; //curPriceID是本地配表用的，必须覆盖为AndroidInAppPurchaseManager.Client.Purchase(priceID,url)中第一个参数priceID
        Double.TryParse(curPriceID, out curPrice);
        // The purchase must belong to the signed-in player. Otherwise it is neither delivered
        // nor consumed, so a later inventory read of its player can still deliver it.
        if (uid != curUserID)
        {
            isPurchasing = false;
            return;
        }
        Util.CallGlobalMethod("CheckUIByPayResult", curGiftPackageID);
        gJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(gJson)); //需编码一下避免C#bugg
        gToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(gToken));
        gSignature = Convert.ToBase64String(Encoding.UTF8.GetBytes(gSignature));
        // Sends the Base64 strings together with package, count and recipient through a global
        // method. isPurchasing is not cleared on this path.
        Util.CallGlobalMethod("sendPorductToServer", gJson, gSku, gToken, gSignature, curGiftPackageID, curCount, curToUserID);
    }

    //-------------------------------------服务器返回支付状态-----------------------------------
    public void BuyOK()
    {
        Util.Log("Buy ok ,Get Item Form Server!");
        // Reports success for the stored order state; PayOK then sends the analytics success
        // report for eventID.
        PayOK(curOrderId, GetPayTypeStr(curPayType), curCurrencyType, (float)curPrice);
    }
    public void BuyFail()
    {
        PayFail(curOrderId, GetPayTypeStr(curPayType), curCurrencyType, (float)curPrice);
    }

    //-------------------------------------------第三方支付结果---------------------------------
    public void ThirdPayResult(string payResult)
    {
       		isPurchasing = false;
            // Expects "type|code". For example, "ALIPAY|1" succeeds and "ALIPAY|0" fails. A string
            // without '|' throws IndexOutOfRangeException at pData[1].
            string[] pData = payResult.Split('|');
            string payType = pData[0];
            string resultCode = pData[1];

            if (resultCode == "1")
            {
                BuyOK();
                // Refreshes the UI for the purchased package after the success report.
                Util.CallGlobalMethod("CheckUIByPayResult", curGiftPackageID);
            }
            else
            {
                BuyFail();
            }       
    }
}

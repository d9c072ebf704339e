// Stand-in for the WeChat Pay SDK: remembers the request and never pays. The payment app's answer
// comes back through channelSDK.ThirdPayResult("WECHAT|code"), which the host calls.
using UnityEngine;

public static class WeChatSdk
{
    public static string lastRequest = null;

    public static void Pay(string body, string orderId, string currency, int totalFee, string clientIp, string tradeType, string timeStamp, string notifyUrl)
    {
        lastRequest = string.Join("|", body, orderId, currency, totalFee, clientIp, tradeType, timeStamp, notifyUrl);
        Debug.Log("WeChatSdk.Pay " + lastRequest);
    }
}

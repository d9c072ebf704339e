// Stand-in for the Alipay SDK: remembers the request and never pays. The payment app's answer
// comes back through channelSDK.ThirdPayResult("ALIPAY|code"), which the host calls.
using UnityEngine;

public static class AlipaySdk
{
    public static string lastRequest = null;

    public static void Pay(string orderId, string subject, string body, string price, string notifyUrl, string extra)
    {
        lastRequest = string.Join("|", orderId, subject, body, price, notifyUrl, extra);
        Debug.Log("AlipaySdk.Pay " + lastRequest);
    }
}

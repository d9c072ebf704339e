// Stand-in for the TalkingData analytics SDK: records and logs the charge events, sends nothing.
using UnityEngine;

public static class TDGAVirtualCurrency
{
    public static string lastChargeRequest = null;
    public static string lastChargeSuccess = null;

    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
    {
        lastChargeRequest = string.Join("|", orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType);
        Debug.Log("TDGAVirtualCurrency.OnChargeRequest " + lastChargeRequest);
    }

    public static void OnChargeSuccess(string orderId)
    {
        lastChargeSuccess = orderId;
        Debug.Log("TDGAVirtualCurrency.OnChargeSuccess " + orderId);
    }
}

// Stands in for the game's wrappers around the GameAnalytics, Facebook and AppsFlyer analytics SDKs,
// which are not available here: nothing is sent anywhere.
using System;

namespace Questland
{
    /// <summary>
    /// The GameAnalytics wrapper: purchases and design events are dropped.
    /// </summary>
    public class AnalyticsGameAnalytics
    {
        public void Initialize()
        {
        }

        public void BusinessEvent(string currency, decimal amount, string itemType, string itemId, string cartType,
            string googlePlayReceipt, string googlePlaySignature)
        {
        }

        public void DesignEvent(string[] segments)
        {
        }

        public void DesignEvent(string[] segments, float value)
        {
        }
    }

    /// <summary>
    /// The Facebook wrapper: the SDK counts as ready at once, and no install came from a deep link.
    /// </summary>
    public class AnalyticsFacebook
    {
        public void Initialize(Action onInitialized)
        {
            onInitialized?.Invoke();
        }

        public string DeferredDeepLink()
        {
            return null;
        }
    }

    /// <summary>
    /// The AppsFlyer wrapper: the user id and purchases are dropped.
    /// </summary>
    public static class AnalyticsAppsFlyer
    {
        public static void Initialize()
        {
        }

        public static void SetUserID(uint heroID)
        {
        }

        public static void BusinessEvent(string currency, decimal amount)
        {
        }
    }
}

/*
 * Reads a player's subscription status from a data entity: its type, expiry timestamp and purchase
 * platform. From these it derives the time left, whether the subscription is active, whether it
 * was ever bought, and whether it belongs to the running mobile platform.
 */
using System;

namespace Questland
{
    public class SubscriptionState
    {
        private readonly DataEntity.InterEntity _entity;

        public SubscriptionState(DataEntity.InterEntity entity)
        {
            _entity = entity;
        }

        public SubscriptionType SubscriptionType
        {
            get
            {
                int id = _entity.Value<int>(false, "id");
                if (id < (int) SubscriptionType.Basic || id >= (int) SubscriptionType.Count)
                {
                    return SubscriptionType.Unknown;
                }

                return (SubscriptionType) id;
            }
        }

        private double ExpireTimestamp
        {
            get { return _entity.Value<double>(false, "expire"); }
        }

        private string Platform
        {
            get { return _entity.Value<string>(false, "platform"); }
        }

        /// <summary>
        /// Rounded up, so 0.2 seconds before expiry still gives 1, and IsActive stays true until
        /// the expiry time passes.
        /// </summary>
        public int SecondsLeft
        {
            get { return (int) Math.Ceiling(Math.Max(0, ExpireTimestamp - Timer.Timestamp())); }
        }

        public bool IsActive()
        {
            return SecondsLeft > 0;
        }

        /// <summary>
        /// Any expiry above 0.01 counts as a past purchase, even one that ran out long ago.
        /// </summary>
        public bool WasBoughtBefore()
        {
            return ExpireTimestamp > 0.01;
        }

        /// <summary>
        /// Only Android and iOS players can match; any other runtime platform gives false.
        /// </summary>
        public bool IsSubscribedOnCurrentPlatform()
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
            {
                return Platform == "android";
            }

            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                return Platform == "ios";
            }

            return false;
        }
    }
}

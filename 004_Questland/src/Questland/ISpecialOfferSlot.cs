/*
 * Offer slot that takes a store product and an end callback, and can be activated or deactivated.
 */
using System;

namespace Questland
{
    public interface ISpecialOfferSlot
    {
        void Set( PremiumStoreProduct product, Action onOfferEnd );

        void Deactivate();

        void Activate();
    }
}

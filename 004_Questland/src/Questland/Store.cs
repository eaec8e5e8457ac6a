namespace Questland
{
    /// <summary>
    /// Holds the shared store enums.
    /// </summary>
    public class Store
    {
        /// <summary>
        /// Together with the sub ID, this type is the match key for products, and it is also the
        /// key used to look up platform prices in GetPrice.
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// dummy value used when the type is not available
            /// </summary>
            Unknown,
            Gems1,
            Gems2,
            Gems3,
            Gems4,
            Gems5,
            Gems6,
            Gems7,
            Gems8,
            /// <summary>
            /// Monthly card 
            /// </summary>
            MonthlyCard,
            /// <summary>
            /// Starter pack of gems, gold and energy
            /// </summary>
            StarterPack,
            /// <summary>
            /// Special offered monthly card
            /// </summary>
            MonthlyCardSale,
            /// <summary>
            /// Special offered starter pack
            /// </summary>
            StarterPackSale,
            /// <summary>
            /// Mid pack of gems, gold and energy
            /// </summary>
            MidPack,
            /// <summary>
            /// Special offered mid pack
            /// </summary>
            MidPackSale,
            /// <summary>
            /// First special offer
            /// </summary>
            SpecialOffer1,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS1,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS2,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS3,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS5,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS8,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS10,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS15,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS20,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS25,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS30,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS50,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS70,
            /// <summary>
            /// Server based store sale. Configured via the server.
            /// </summary>
            OfferS100,
            /// <summary>
            /// Auto-renewable Subscription test product
            /// </summary>
            AutoRenewableSubscriptionTest,
            /// <summary>
            /// Auto-renewable Subscription
            /// </summary>
            AutoRenewableSubscription_1
        }

        /// <summary>
        /// Normal products sort by ascending price. Flash products go through the flash and rotator
        /// lists, and Special products through GetSpecialOffers.
        /// </summary>
        public enum SaleType
        {
            Normal,
            Flash,
            Special
        }

        /// <summary>
        /// An Item reward uses a 1-based index into the product items. The other types map to the
        /// gold, premium and energy amounts.
        /// </summary>
        public enum RewardType
        {
            Item,
            Gold,
            Premium,
            Energy
        }

        /// <summary>
        /// Outcome codes for a store transaction attempt.
        /// </summary>
        public enum TransactionResult
        {
            Unknown,
            Ok,
            CommunicationError,
            NoResponse,
            ProductNotFound,
            EmptyProductList
        }
    }
}

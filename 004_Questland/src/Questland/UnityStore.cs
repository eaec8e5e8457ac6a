/*
 * Wraps Unity IAP for the game's premium store: it registers a fixed set of products, starts a
 * purchase for a product type, and holds every delivered purchase as pending until the game server
 * verifies it. Init hands this object to UnityPurchasing, which later calls back OnInitialized,
 * ProcessPurchase and OnPurchaseFailed. Delivered purchases wait in _notConfirmedTransactions;
 * Validate sends the receipt data and the stored sub ids to a platform-specific confirmation
 * request. OnTransactionResult then confirms the verified products with the controller, raises
 * game events and logs analytics. BuyProduct must set the bought type and sub id before the
 * purchase so Validate can save them.
 */
using Tornelia.Stone;
using System;
using System.Collections.Generic;
using System.Globalization;
using DataEntity;
using Tornelia.Stone.Network;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace Questland
{
    public class UnityStore : IStoreListener
    {
        /// <summary>
        /// Static description of one store product; the id it yields depends on the build
        /// environment, so the ids registered in Init and those matched later are computed the same
        /// way on every call.
        /// </summary>
        private class ProductSetting
        {
            public string Id;

            /// <summary>
            /// False means the product is registered as a consumable.
            /// </summary>
            public bool IsSubscription = false;

            /// <summary>
            /// Returns the raw Id in production; otherwise the result depends on the bundle
            /// identifier, as the inner comment explains.
            /// </summary>
            public string GetId()
            {
                if (GameplaySettings.IsProd())
                {
                    return Id;
                }
                else
                {
                    // Outside prod, a bundle id ending in ".dev" maps to dev store ids. For
                    // example, "com.tornelia.questland.gems_1" becomes
                    // "com.tornelia.dev.questland.gems_1". The id must contain PRODUCT_SUFFIX for
                    // the replacement to happen.
                    return GameMaster.BundleIdentifier.EndsWith(".dev") ? Id.Replace(PRODUCT_SUFFIX, PRODUCT_SUFFIX + PRODUCT_DEV_ADDITION) : Id;
                }              
            }

            /// <summary>
            /// Maps the flag to a Unity IAP product type: the monthly card entries set it only when
            /// running on iPhone, so they are consumables on other platforms.
            /// </summary>
            public ProductType ProductType()
            {
                return IsSubscription == true ? UnityEngine.Purchasing.ProductType.Subscription : UnityEngine.Purchasing.ProductType.Consumable;
            }

            public override string ToString()
            {
                return "Product:  Id ( " + GetId() + "), IsSubscription (" + IsSubscription + ")";
            }
        }

        private static Action<bool> _actionIOS;
        private static Action _actionError;

        /// <summary>
        /// Time.frameCount of the last Refresh, used to let only one re-initialization run per
        /// frame.
        /// </summary>
        private int _frameCount;

        /// <summary>
        /// Sub id of the purchase started by BuyProduct; -1 together with ProductType.Unknown means
        /// no purchase info is waiting to be saved.
        /// </summary>
        private int _boughtProductSubID = -1;
        /// <summary>
        /// Origin label passed to analytics; it stays set until LogAnalytics or Refresh clears it,
        /// so one value covers every purchase logged in between.
        /// </summary>
        private string _buyOrigin;

        private const string PRODUCT_SUFFIX = ".questland.";
        private const string PRODUCT_DEV_ADDITION = "dev.";

        private readonly List<StoreProduct> _storeProducts = new List<StoreProduct>();
        /// <summary>
        /// Purchases delivered by ProcessPurchase that are not yet confirmed with the controller;
        /// entries are removed in ConfirmTransactions and ConfirmAllTransactions.
        /// </summary>
        private readonly HashSet<PurchaseEventArgs> _notConfirmedTransactions = new HashSet<PurchaseEventArgs>();

        private Store.ProductType _bougthProductType = Store.ProductType.Unknown;

        /// <summary>
        /// Null until OnInitialized runs and again after Refresh, which is what
        /// IsPurchasingSupported checks.
        /// </summary>
        private IStoreController _controller;
        private IExtensionProvider _extensions;
        /// <summary>
        /// Kept from Init so GetTransactionData can read the app receipt on iOS.
        /// </summary>
        private IAppleConfiguration _appleConfiguration;

        /// <summary>
        /// The single mapping between game product types and store ids, used forward for purchases
        /// and backwards by GetTypeForId; a new product needs an entry here with an id no other
        /// entry shares, or the reverse lookup returns the first match.
        /// </summary>
        private readonly Dictionary<Store.ProductType, ProductSetting> _typeToProduct = new Dictionary<Store.ProductType, ProductSetting>
        {
            { Store.ProductType.Gems1, new ProductSetting {Id = "com.tornelia.questland.gems_1"}},
            { Store.ProductType.Gems2, new ProductSetting {Id = "com.tornelia.questland.gems_2"}},
            { Store.ProductType.Gems3, new ProductSetting {Id = "com.tornelia.questland.gems_3"}},
            { Store.ProductType.Gems4, new ProductSetting {Id = "com.tornelia.questland.gems_4"}},
            { Store.ProductType.Gems5, new ProductSetting {Id = "com.tornelia.questland.gems_5"}},
            { Store.ProductType.Gems6, new ProductSetting {Id = "com.tornelia.questland.gems_6"}},
            { Store.ProductType.Gems7, new ProductSetting {Id = "com.tornelia.questland.gems_7"}},
            { Store.ProductType.Gems8, new ProductSetting {Id = "com.tornelia.questland.gems_8"}},
            { Store.ProductType.StarterPack, new ProductSetting {Id = "com.tornelia.questland.starter_pack"}},
            { Store.ProductType.StarterPackSale, new ProductSetting {Id = "com.tornelia.questland.starter_pack_sale"}},
            { Store.ProductType.MidPack, new ProductSetting {Id = "com.tornelia.questland.mid_pack"}},
            { Store.ProductType.MidPackSale, new ProductSetting {Id = "com.tornelia.questland.mid_pack_sale"}},
            { Store.ProductType.SpecialOffer1, new ProductSetting {Id = "com.tornelia.questland.special_offer_1"}},
            { Store.ProductType.OfferS1, new ProductSetting {Id = "com.tornelia.questland.offer_s1"}},
            { Store.ProductType.OfferS2, new ProductSetting {Id = "com.tornelia.questland.offer_s2"}},
            { Store.ProductType.OfferS3, new ProductSetting {Id = "com.tornelia.questland.offer_s3"}},
            { Store.ProductType.OfferS5, new ProductSetting {Id = "com.tornelia.questland.offer_s5"}},
            { Store.ProductType.OfferS8, new ProductSetting {Id = "com.tornelia.questland.offer_s8"}},
            { Store.ProductType.OfferS10, new ProductSetting {Id = "com.tornelia.questland.offer_s10"}},
            { Store.ProductType.OfferS15, new ProductSetting {Id = "com.tornelia.questland.offer_s15"}},
            { Store.ProductType.OfferS20, new ProductSetting {Id = "com.tornelia.questland.offer_s20"}},
            { Store.ProductType.OfferS25, new ProductSetting {Id = "com.tornelia.questland.offer_s25"}},
            { Store.ProductType.OfferS30, new ProductSetting {Id = "com.tornelia.questland.offer_s30"}},
            { Store.ProductType.OfferS50, new ProductSetting {Id = "com.tornelia.questland.offer_s50"}},
            { Store.ProductType.OfferS70, new ProductSetting {Id = "com.tornelia.questland.offer_s70"}},
            { Store.ProductType.OfferS100, new ProductSetting {Id = "com.tornelia.questland.offer_s100"}},
            { Store.ProductType.MonthlyCard, new ProductSetting {Id = "com.tornelia.questland.monthly_card_2", IsSubscription = Application.platform == RuntimePlatform.IPhonePlayer}},
            { Store.ProductType.MonthlyCardSale, new ProductSetting {Id = "com.tornelia.questland.monthly_card_2_sale", IsSubscription = Application.platform == RuntimePlatform.IPhonePlayer}},
            { Store.ProductType.AutoRenewableSubscription_1, new ProductSetting {Id = "com.tornelia.questland.subscription_1", IsSubscription = true}},
        };

        /// <summary>
        /// Starts Unity IAP initialization at once; the object is not usable for purchases until
        /// OnInitialized arrives asynchronously.
        /// </summary>
        public UnityStore()
        {
            Init();
        }

        public bool IsPurchasingSupported
        {
            get
            {
                return _controller != null;
            }
        }

        /// <summary>
        /// Drops the controller, the cached products and any remembered purchase info, then
        /// initializes again; until OnInitialized runs, IsPurchasingSupported is false and
        /// purchases are refused.
        /// </summary>
        public void Refresh()
        {
            // A second call in the same frame returns here, so callers that miss a product several
            // times per frame start only one initialization.
            if (_frameCount == Time.frameCount)
            {
                GLog.Stat("Skipping refresh because unity store have been refreshed in this frame already");
                return;
            }

            _frameCount = Time.frameCount;

            _storeProducts.Clear();
            _appleConfiguration = null;
            _controller = null;
            _extensions = null;
            _buyOrigin = null;
            _bougthProductType = Store.ProductType.Unknown;
            _boughtProductSubID = -1;

            Init();
        }

        /// <summary>
        /// Builds the Unity IAP configuration from _typeToProduct and starts initialization with
        /// this object as the listener.
        /// </summary>
        private void Init()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Configure must run on the builder before Initialize so the Apple configuration
            // object is the one later holding the app receipt.
            _appleConfiguration = builder.Configure<IAppleConfiguration>();

            builder.AddProducts(GetProductDefinitions());

            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Turns each table entry into a ProductDefinition with its environment-dependent id and
        /// its consumable or subscription type.
        /// </summary>
        private List<ProductDefinition> GetProductDefinitions()
        {
            List<ProductDefinition> definitions = new List<ProductDefinition>();

            foreach(var item in _typeToProduct)
            {
                definitions.Add(new ProductDefinition(item.Value.GetId(), item.Value.ProductType()));
            }

            return definitions;
        }

        /// <summary>
        /// Unity IAP callback on success; storing the controller makes IsPurchasingSupported true,
        /// and the product cache is rebuilt from the store metadata.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _controller = controller;
            _extensions = extensions;

            PrepareAllProducts();
        }

        /// <summary>
        /// On failure the controller stays null, so every purchase and product lookup afterwards
        /// returns early.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            GLog.Stat("Purchasing is not supported: " + error);
        }

        /// <summary>
        /// Unity IAP callback for each delivered purchase. It always returns Pending, so the store
        /// keeps the transaction open until ConfirmPendingPurchase is called after server
        /// verification.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;

            Log("Added product purchase to the list of notConfirmedProducts and is marked as pending: TransactionId(" + product.transactionID + "), ProductId(" + product.definition.id + ")");
            // Recorded before any early return, so a purchase delivered while the game is still
            // loading can later be validated by CheckUnverifiedTransaction or confirmed by
            // ConfirmAllTransactions.
            _notConfirmedTransactions.Add(e);

            // While not playing, validation is not started here; it has to come later from
            // CheckUnverifiedTransaction.
            if(GameMaster.IsPlaying == false)
            {
                Log("Product purchase processing is waiting for loading to end: TransactionId(" + product.transactionID + "), ProductId(" + product.definition.id + ")");
                return PurchaseProcessingResult.Pending;
            }

            Validate(e.purchasedProduct);
            Log("Product purchase processing istarted: TransactionId(" + product.transactionID + "), ProductId(" + product.definition.id + ")");

            // With this flag on, analytics are sent on delivery; with it off, LogAnalytics sends
            // them after verification, so each purchase is logged once either way.
            if(GameMaster.Flags.SendPurchaseInfoInstantly)
            {
                LogPurchase(product);
            }

            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Sends a business analytics event; on Android it also pulls the receipt data and
        /// signature out of the Unity receipt JSON, passing null for either one it can't read.
        /// </summary>
        private void LogPurchase(Product product)
        {
            if (product == null)
            {
                GLog.Error("store product to log is null");
                return;
            }

            string googleReceipt = null;
            string googleSignature = null;

            if (Application.platform == RuntimePlatform.Android)
            {
                Payload payload = null;
                
                try
                {
                    // A malformed receipt is caught below and logged; the event is still sent,
                    // with null receipt and signature.
                    UnityReceipt ur = JsonConvert.DeserializeObject<UnityReceipt>(product.receipt);
                    payload = ur?.GetAndroidPayload();
                }
                catch (Exception e)
                {
                    GLog.Error("purchase get payload error", string.IsNullOrEmpty(product.receipt) ? "<missing receipt>" : product.receipt, "\n", e.Message);
                }
                
                googleReceipt = payload?.Data;
                googleSignature = payload?.Signature;

                if (googleReceipt == null)
                {
                    GLog.Warning("cannot get receipt from google play purchase");
                }

                if (googleSignature == null)
                {
                    GLog.Stat("cannot get signature from google play purchase");
                }
            } 

            // Uses _buyOrigin, so this must run before LogAnalytics clears it.
            GameMaster.Analytics.BusinessEvent(
                product.metadata.isoCurrencyCode,
                product.metadata.localizedPrice,
                product.definition.id,
                product.definition.id,
                _buyOrigin ?? "unknown",
                googleReceipt,
                googleSignature
            );
        }

        private void LogPurchaseAfterVerification(Product product)
        {
            GameMaster.Analytics.BusinessEventAfterVerification(product.metadata.isoCurrencyCode, product.metadata.localizedPrice);
        }

        /// <summary>
        /// Unity IAP callback when a purchase fails; the transaction input block is lifted before
        /// anything else, so the UI is unblocked for every reason, including cancellation.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            InputBlocker.EndBlocking(BlockGroup.Transaction);

            // A user cancel ends silently, with no log.
            if (p == PurchaseFailureReason.UserCancelled)
            {
                return;
            }

            if (p == PurchaseFailureReason.SignatureInvalid)
            {
                GLog.Error("SIGNATURE NOT VALID !!!!");
                return;
            }

            GLog.Warning("Purchase have failed because of: " + p, "Purchase failed, Product details: Id (" + i.definition.id + ")");
        }

        /// <summary>
        /// Refuses when the store isn't initialized or the product can't be resolved, and in that
        /// case input is never blocked.
        /// </summary>
        private void BuyProductInternal(Store.ProductType type, int subId)
        {

            if (IsPurchasingSupported == false)
            {
                GLog.Stat("Purchasing is not supported can't buy product");
                return;
            }

            Product product = GetUnityProduct(type);

            if (product == null)
            {
                return;
            }

            GLog.Stat("INITIATING PURCHASE",
                "PURCHASE INITIATION: product( " + product.definition.id + " ), subId: ( " + subId 
                + " ), heroName: " + GameMaster.Hero.Stats.Name + " heroID: " + GameMaster.Hero.ID);

            Log("InitiatePurchase: product( " + product.definition.id + " ), subId: ( " + subId + " )");
            GameMaster.World.AppReview.SetPaymentStatus(AppReview.PaymentStatus.Initied);

            // Input stays blocked until OnPurchaseFailed, OnTransactionResult, or a validation or
            // request error ends the block.
            InputBlocker.StartBlocking(BlockGroup.Transaction);

            // The sub id travels as the purchase payload string, for example subId 12 becomes
            // "12".
            _controller.InitiatePurchase(product, subId.ToString());
        }

        /// <summary>
        /// Resolves a game product type in two steps, table entry then controller product by id; it
        /// returns null when either step fails.
        /// </summary>
        private Product GetUnityProduct(Store.ProductType type)
        {
            if (IsPurchasingSupported == false)
            {
                GLog.Stat("Purchasing is not supported can't get product from unity store");
                return null;
            }

            ProductSetting setting;

            if (_typeToProduct.TryGetValue(type, out setting) == false)
            {
                GLog.Error("Purchasing is supported but didn't find product setting definition in defined dictionary");
                return null;
            }

            Product product = _controller.products.WithID(setting.GetId());

            if (product == null)
            {
                GLog.Error("Purchasing is supported but no product was found in received controller by id: " + setting.GetId());
            }

            return product;
        }

        /// <summary>
        /// Returns a copy of the cached product for the type, so callers can't change the cache
        /// through it.
        /// </summary>
        public StoreProduct GetProduct(Store.ProductType type)
        {
            if (IsPurchasingSupported == false)
            {
                GLog.Stat("Can't get product the store wasn't initialized yet.");
                return null;
            }

            for (int i = 0, count = _storeProducts.Count; i < count; i++)
            {
                if (_storeProducts[i].ProductType == type)
                {
                    return _storeProducts[i].Copy();
                }
            }

            // A miss re-initializes the store through Refresh, which also clears any remembered
            // bought type, sub id and buy origin; the caller gets null this time.
            Refresh();

            GLog.Stat("Didn't found store product in the _storeProducts");
            return null;
        }

        #region Validation & confitmation

        /// <summary>
        /// Builds and sends the server confirmation for a delivered purchase; the parameter is a
        /// Product despite its name.
        /// </summary>
        private void Validate(Product purchaseEventArgs)
        {
            // Retries itself every second through the job system until the game is playing.
            if (GameMaster.IsPlaying == false)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, () => { Validate(purchaseEventArgs); }, this));
                return;
            }

            // On iOS this is the whole app receipt rather than data for this product alone.
            string transactionData = GetTransactionData(purchaseEventArgs);

            // Without data nothing is sent, so the user is alerted and the input block lifted
            // here.
            if (string.IsNullOrEmpty(transactionData))
            {
                LogWarning("empty transaction data");
                AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_CANT_VERIFY_TRANSACTION);
                InputBlocker.EndBlocking(BlockGroup.Transaction);
                StoreLogger.SendStatIfContainingError();
                return;
            }

            // The last bought product is resolved before the fields below are reset, so the
            // request can carry its id, price string and currency.
            Product lastProudctBought = _bougthProductType != Store.ProductType.Unknown ? GetUnityProduct(_bougthProductType) : null;

            /* add info that product is boutht here 
             */
            if (_boughtProductSubID >= 0 && _bougthProductType != Store.ProductType.Unknown)
            {
                // The pair saved by BuyProduct is stored at the front of the persisted list and
                // the fields are reset, so only the first validation after a purchase stores it.
                GameplaySettings.TransactionSubIDs.Modify((saved) =>
                {
                    saved.Insert(0, new StoredTransactionData(_bougthProductType, _boughtProductSubID));
                    return saved;
                });

                _bougthProductType = Store.ProductType.Unknown;
                _boughtProductSubID = -1;
            }

            // Every stored sub id with a value above zero is sent, not only the current one; for
            // example saved entries with SubID 5, 0 and 9 produce the list [5, 9].
            List<int> transactionSubIDs = new List<int>();
            List<StoredTransactionData> storedData = GameplaySettings.TransactionSubIDs.Get();

            for (int i = 0; i < storedData.Count; i++)
            {
                StoredTransactionData data = storedData[i];

                if (data != null && data.SubID > 0)
                {
                    transactionSubIDs.Add(data.SubID);
                }
            }

            SendRequest(transactionData, transactionSubIDs, lastProudctBought?.definition.id, lastProudctBought?.metadata.localizedPriceString, lastProudctBought?.metadata.isoCurrencyCode);
        }

        /// <summary>
        /// Picks the Android or Apple confirmation request by platform; on any other platform no
        /// request is sent.
        /// </summary>
        private void SendRequest(string transactionData, List<int> transactionSubIDs, string id, string price, string currencyCode)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                GameMaster.Network.SendRequest<PaymentsAndroidConfirmRequest>(new PaymentsAndroidConfirmRequest(transactionData, transactionSubIDs, id, price, currencyCode), OnRequestFinished, false, true);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameMaster.Network.SendRequest<PaymentsAppleConfirmRequest>(new PaymentsAppleConfirmRequest(transactionData, transactionSubIDs, id, price, currencyCode), OnRequestFinished, false, true);
            }
        }

        /// <summary>
        /// Only the error path is handled here: the user is alerted and the transaction input block
        /// lifted.
        /// </summary>
        private void OnRequestFinished(HTTPRequest request)
        {
            if (request.IsSucces())
            {
                // success response is being handled separately
                return;
            }

            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_CANT_VERIFY_TRANSACTION);
            InputBlocker.EndBlocking(BlockGroup.Transaction);
            LogWarning("Request for payment confrimation returned with error.");
            StoreLogger.SendStatIfContainingError();
        }

        /// <summary>
        /// Returns the string the server verifies, or null when it can't be built.
        /// </summary>
        private string GetTransactionData(Product product)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (_appleConfiguration == null)
                {
                    LogWarning("_appleConfiguration is null");
                    return null;
                }

                // The app receipt is returned without checking the product's own receipt.
                string result = _appleConfiguration.appReceipt;

                return result;
            }

            // On other platforms the product receipt is parsed into an Android verification object
            // and sent as JSON.
            if (product.hasReceipt == false)
            {
                LogWarning("Purchased product do not have receipt");
                return null;
            }

            try
            {
                // Any exception from parsing or from a missing payload lands in the catch below
                // and yields null.
                UnityReceipt receipt = JsonConvert.DeserializeObject<UnityReceipt>(product.receipt);
                Payload payload = receipt.GetAndroidPayload();
                AndroidPurchaseVerificationObject apvo = payload.GetPurchaseVerificationObject();

                if(apvo == null)
                {
                    return null;
                }

                string result = JsonConvert.SerializeObject(apvo);

                return result;
            }
            catch
            {
                LogWarning("Cannot return transaction data exception was thrown");
            }

            return null;
        }

        /// <summary>
        /// Writes to the game log and the store logger; the false flag marks it as non-error,
        /// unlike LogWarning.
        /// </summary>
        private void Log(string msg)
        {
            string logMsg = string.Format("--UNITY STORE-- INFO: {0}", msg);

            GLog.Info(logMsg);
            StoreLogger.Log(logMsg, false);
        }

        private void LogWarning(string msg)
        {
            string logMsg = string.Format("--UNITY STORE-- WARNING: {0}", msg);

            GLog.Warning(logMsg);
            StoreLogger.Log(logMsg, true);
        }

        /// <summary>
        /// Handles the server's verdict. On Ok, the order is: confirm with the store, raise
        /// purchase events, then log analytics.
        /// </summary>
        public void OnTransactionResult(Store.TransactionResult result, List<PremiumStoreProduct.Verified> products)
        {
            // An empty list on Ok is only logged; the calls below then skip their work for it.
            if (result == Store.TransactionResult.Ok)
            {
                if ((products == null || products.Count <= 0))
                {
                    LogWarning("Returned products from server are null or products count = 0");
                }
            }

            InputBlocker.EndBlocking(BlockGroup.Transaction);

            if (result == Store.TransactionResult.Ok)
            {
                GameMaster.World.AppReview.SetPaymentStatus(AppReview.PaymentStatus.Finished);

                // A purchase finished away from the World or SpecialOffer screens is marked
                // Distracted instead of Finished.
                if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.World && GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.SpecialOffer)
                {
                    GameMaster.World.AppReview.SetPaymentStatus(AppReview.PaymentStatus.Distracted);
                }

                ConfirmTransactions(products);
                NotifyProductsBought(products);
                LogAnalytics(products);
                StoreLogger.SendStatIfContainingError();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer && result == Store.TransactionResult.EmptyProductList && GameMaster.Flags.RefreshTransaction)
            {
                // On iOS an empty product list can mean a stale app receipt; the popup offers to
                // refresh it.
                InputBlocker.EndBlocking(BlockGroup.Transaction);

                PopupManager.Instance.ShowPopup(PopupType.Info, new QLInfoPopup.InfoPopupSetup
                {
                    AlertInfo = new AlertInfo
                    {
                        Title = Lexicon.GetByTextTag("T_EMPTY_TRANSACTION"),
                        Message = Lexicon.GetByTextTag("I_EMPTY_TRANSACTION_MESSAGE"),
                        Buttons = new[] { Lexicon.GetByTextTag("B_OK"), Lexicon.GetByTextTag("B_CANCEL") },
                        ButtonColors = new[] { PaletteColors.Button_Confirm, PaletteColors.Button_Cancel },
                        AlertDelegate = delegate (AlertButtonType button)
                        {
                            // Only the first button acts: after the receipt refresh succeeds,
                            // every pending purchase is validated again.
                            if (button == AlertButtonType.Button1)
                            {
                                RestoreTransactionData(
                                    () =>
                                    {
                                        GameMaster.Alerts.AddAlert(new AlertInfo
                                        {
                                            Title = Lexicon.GetByTextTag("I_ERROR_RESTORING_TRANSACTION"),
                                            Message = Lexicon.GetByTextTag("I_ALERT_CANT_VERIFY_TRANSACTION"),
                                            Buttons = new[] { Lexicon.GetByTextTag("B_OK") },
                                            ButtonColors = new PaletteColors[1]
                                        });
                                    },
                                    (receipt) =>
                                    {
                                        CheckUnverifiedTransaction();
                                    });
                            }
                        },
                    }
                }, null, null);

                StoreLogger.SendStatIfContainingError();
            }
            else
            {
                StoreLogger.SendStatIfContainingError();
                AlertManager.Instance.ShowAlert("I_ALERT_CANT_VERIFY_TRANSACTION");
            }
        }

        /// <summary>
        /// Closes each verified purchase with the store and drops one matching pending entry for
        /// it.
        /// </summary>
        private void ConfirmTransactions(List<PremiumStoreProduct.Verified> products)
        {
            if (products == null || products.Count <= 0)
            {
                LogWarning("Can't confirm any product, givent products list is null or count is <= 0");
                StoreLogger.SendStatIfContainingError();
                return;
            }

            for (int i = 0, length = products.Count; i < length; i++)
            {
                // Products are matched by game type, so a verified type missing from the table or
                // the controller is skipped and its purchase stays pending.
                Product product = GetUnityProduct(products[i].Type);

                if (product == null)
                {
                    LogWarning("Can't get product from store but it was received as confirmed from server. Product type: " + products[i].Type);
                    continue;
                }

                Log("Confirming product: " + product.definition);
                _controller.ConfirmPendingPurchase(product);

                // Removes only the first pending entry with the same product id; for example two
                // pending gems_1 purchases and one verified gems_1 leave one entry in the set.
                TryRemoveFromNotVerifiedTransactions(product);
            }

            StoreLogger.SendStatIfContainingError();
        }

        /// <summary>
        /// Searches the pending set by product id, not by transaction, and removes at most one
        /// entry.
        /// </summary>
        private void TryRemoveFromNotVerifiedTransactions(Product product)
        {
            if (product == null)
            {
                LogWarning("Given product, which is requested to been removed from not verified transactions, is null");
                return;
            }

            PurchaseEventArgs notVerifiedProductArgs = null;

            // The match is stored and removed after the loop because a HashSet can't be changed
            // while it is being enumerated.
            foreach (PurchaseEventArgs purchaseEventArgs in _notConfirmedTransactions)
            {
                string id = purchaseEventArgs.purchasedProduct.definition.id;

                if (id != product.definition.id)
                {
                    continue;
                }

                notVerifiedProductArgs = purchaseEventArgs;
                break;
            }

            Log("Trying to remove: " + product.definition.id + " from the not confirmed products");

            if (notVerifiedProductArgs != null)
            {
                _notConfirmedTransactions.Remove(notVerifiedProductArgs);
                Log(notVerifiedProductArgs.purchasedProduct.definition.id + " product is succesfully removed from list of not Confirmed transactions");
            }
            else
            {
                Log(product.definition.id + " product was not removed from list of not Confirmed transactions");
            }
        }

        /// <summary>
        /// Confirms every pending purchase with the store without server verification and then
        /// empties the set.
        /// </summary>
        public void ConfirmAllTransactions()
        {
            Log("Starting confirmation of the products on iOS");

            foreach (PurchaseEventArgs productArgs in _notConfirmedTransactions)
            {
                Product purchasedProduct = productArgs.purchasedProduct;

                if (purchasedProduct == null)
                {
                    GLog.Error("Purchased not verified product is null");
                    continue;
                }

                _controller.ConfirmPendingPurchase(purchasedProduct);
                Log("Confirming pending transaction" + purchasedProduct.definition.id);
            }

            // Cleared after the loop, since removing entries while enumerating would throw.
            _notConfirmedTransactions.Clear();
        }

        #endregion

        #region Give products

        /// <summary>
        /// Sends analytics for each verified product and then clears the buy origin, so the origin
        /// covers the whole batch.
        /// </summary>
        private void LogAnalytics(List<PremiumStoreProduct.Verified> products)
        {
            if (products == null || products.Count == 0)
            {
                return;
            }

            for (int i = 0; i < products.Count; i++)
            {
                Product product = GetUnityProduct(products[i].Type);

                if (product == null)
                {
                    GLog.Warning("cannot send analytics event, unknown product purchased: ", "Product type: " + products[i].Type);
                }
                else
                {
                    // When the flag is on, ProcessPurchase has already sent this event, so it is
                    // skipped here.
                    if (GameMaster.Flags.SendPurchaseInfoInstantly == false)
                    {
                        LogPurchase(product);
                    }

                    LogPurchaseAfterVerification(product);
                }
            }

            _buyOrigin = null;
        }

        /// <summary>
        /// Raises one ProductPurchased event for each verified product, in server order.
        /// </summary>
        private void NotifyProductsBought(List<PremiumStoreProduct.Verified> products)
        {
            if (products == null || products.Count == 0)
            {
                return;
            }

            for (int i = 0; i < products.Count; i++)
            {
                GameMaster.Events.Rise(GameEventType.ProductPurchased, products[i]);
            }
        }

        /// <summary>
        /// Asks the Apple extension to refresh the app receipt, with result called on success and
        /// errorCallback on failure; both callbacks are required, and on other platforms neither is
        /// called.
        /// </summary>
        private void RestoreTransactionData(Action errorCallback, Action<string> result)
        {
            if (errorCallback == null || result == null)
            {
                GLog.Error("Callbacks were not provided correctly");
                return;
            }

            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }

            // _extensions is set in OnInitialized, so this relies on the store having initialized.
            IAppleExtensions appleExtensions = _extensions.GetExtension<IAppleExtensions>();

            if (appleExtensions == null)
            {
                GLog.Error("Can't restore transaction data because apple extensions are null");
                errorCallback();
                return;
            }

            appleExtensions.RefreshAppReceipt(result, errorCallback);
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Starts an iOS restore of previous purchases; Unity IAP delivers restored purchases
        /// through ProcessPurchase, which adds them to the pending set.
        /// </summary>
        public void RestoreTransactions()
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }

            IAppleExtensions appleExtensions = _extensions.GetExtension<IAppleExtensions>();

            if (appleExtensions == null)
            {
                Log("Can't restore transactions because apple extensions are null");
                return;
            }

            // The callback only logs; its success flag is not checked.
            appleExtensions.RestoreTransactions((result) =>
            {
                GLog.Stat("Restoration of the transactions have been initiated");
            });
        }

        /// <summary>
        /// Sends a new validation for each pending purchase, but only once a hero id, a device
        /// token and no active tutorial are all present.
        /// </summary>
        public void CheckUnverifiedTransaction()
        {
            if(GameMaster.Hero.ID == 0 || GameplaySettings.DeviceToken.Exists() == false || QLTutorialManager.Instance.IsAnyTutorialActive())
            {
                return;
            }

            foreach(PurchaseEventArgs item in _notConfirmedTransactions)
            {
                Validate(item.purchasedProduct);
            }
        }

        #endregion

        /// <summary>
        /// Entry point for buying; the type and sub id are saved first so the next Validate can
        /// persist them, even if the purchase below is refused.
        /// </summary>
        public void BuyProduct(Store.ProductType type, int subID)
        {
            StoreLogger.SendStatIfContainingError();
            Log(string.Format("Trying to buy product with: SubID: {0} | ProductType: {1}", subID, type));

            _bougthProductType = type;
            _boughtProductSubID = subID;

            BuyProductInternal(type, subID);
        }

        /// <summary>
        /// Origin label attached to the next analytics events, until LogAnalytics or Refresh clears
        /// it.
        /// </summary>
        public void SetBuyOrigin(string origin)
        {
            _buyOrigin = origin;
        }

        /// <summary>
        /// Rebuilds the product cache from the controller's products, turning each one into a
        /// StoreProduct with its game type, texts and prices.
        /// </summary>
        public void PrepareAllProducts()
        {
            if (_controller == null || _controller.products == null)
            {
                GLog.Info("Can't prepare all products controller is null");
                return;
            }

            _storeProducts.Clear();
            
            Product[] products = _controller.products.all;
            for (int i = 0, length = products.Length; i < length; i++)
            {
                Product p = products[i];
                if (p == null)
                {
                    GLog.Warning("Product from controller is null");
                    continue;
                }

                // Ids not in _typeToProduct get ProductType.Unknown; with the scaling below, a
                // localizedPrice of 34000000 gives a Price of "34".
                _storeProducts.Add(
                    new StoreProduct
                    {
                        ProductType = GetTypeForId(p.definition.id),
                        ID = p.definition.id,
                        Name = p.metadata.localizedTitle,
                        Description = p.metadata.localizedDescription,
                        // hack since our logic for transition products need decimals and U3D will return values as 34 000 000
                        Price = ((double)p.metadata.localizedPrice / 1000000).ToString(CultureInfo.InvariantCulture),
                        CurrencyCode = p.metadata.isoCurrencyCode,
                        FormattedPrice = p.metadata.localizedPriceString
                    });
            }

            // Send update about products
            if (GameMaster.IsPlaying)
            {
                // Listeners are told only while the game is playing; products loaded earlier raise
                // no event.
                GameMaster.Events.RiseNextFrame(GameEventType.RealProductsDownloaded);
            }
      }

        /// <summary>
        /// Rebuilds the cache when it is empty and returns a new list, so callers can't add or
        /// remove cache entries.
        /// </summary>
        public List<StoreProduct> GetAllProducts()
        {
            if (_storeProducts.Count <= 0)
            {
                PrepareAllProducts();
            }

            return new List<StoreProduct>(_storeProducts);
        }

        /// <summary>
        /// Reverse lookup through the whole table, comparing each environment-dependent id; the
        /// first match wins.
        /// </summary>
        private Store.ProductType GetTypeForId(string id)
        {
            Dictionary<Store.ProductType, ProductSetting> types = _typeToProduct;

            foreach (KeyValuePair<Store.ProductType, ProductSetting> pair in types)
            {
                if (pair.Value.GetId() == id)
                {
                    return pair.Key;
                }
            }

            GLog.Info("Can't find product type for id: " + id);
            return Store.ProductType.Unknown;
        }

        /// <summary>
        /// Only the cache is emptied; the next GetAllProducts rebuilds it from the controller.
        /// </summary>
        public void DeleteProducts()
        {
            _storeProducts.Clear();
        }
    }

}

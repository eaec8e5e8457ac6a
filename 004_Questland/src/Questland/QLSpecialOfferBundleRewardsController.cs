/*
 * Lays out a special offer prefab. It fills configured parent slots with item icons for main, bold
 * and extra rewards, sets the discount, old price, normal price and timer texts, and loads
 * optional badge and buy-button graphics from asset bundles. The icon lists line up with reward
 * indexes and are filled lazily. A later spawn call reuses an icon that already exists at an index
 * and does not change its item. Optional text fields may be left unassigned, and their setters
 * return early in that case. DeactivateParentsWithoutChildren is meant to run after the spawn
 * calls.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
    [Serializable]
    public class ExtraItemSpawnData
    {
        /// <summary>
        /// The item is created locally with amount 1, placed under Parent, and shown as an icon or
        /// as a preview depending on IsIcon.
        /// </summary>
        public uint ItemId;
        public RectTransform Parent;
        public bool IsIcon;
    }

    public class QLSpecialOfferBundleRewardsController : MonoBehaviour
    {
        /// <summary>
        /// Read by the offer panel to decide whether this controller or the panel itself lays out
        /// the main and bold rewards.
        /// </summary>
        [SerializeField] private bool _useNewRewardsSystem;

        /// <summary>
        /// Cast to int for the icon size, which drops any fraction: 96.7 becomes 96.
        /// </summary>
        [SerializeField] private float _mainRewardsSize;
        /// <summary>
        /// One parent per main reward index. When there are more rewards than parents, the extra
        /// ones go through the catch below.
        /// </summary>
        [SerializeField] private List<RectTransform> _mainRewardsParents;

        [SerializeField] private float _boldRewardsSize;
        [SerializeField] private List<RectTransform> _boldRewardsParents;
        
        [SerializeField] private TextMeshProUGUI _percentDiscountText;

        [SerializeField] private List<ExtraItemSpawnData> _extraItems;
        
        [Header("FakeOldPrice")]
        [SerializeField] private TextMeshProUGUI _fakeOldPrice;
        
        [Header("CustomBuyButton")]
        [SerializeField] private RectTransform _buttonGraphicParent;

        [Header("Normal Price")]
        [SerializeField] private TextMeshProUGUI _normalPrice;

        [Header("Custom Timer")]
        [SerializeField] private TextMeshProUGUI _customTimer;
        [SerializeField] private bool _isTimerFormated;
        
        [Header("Custom Badge")]
        [SerializeField] private RectTransform _customBadgeParent;
        private List<QLItemIcon> _mainRewardsIcons = new List<QLItemIcon>();
        private List<QLItemIcon> _boldRewardsIcons = new List<QLItemIcon>();
        private List<QLItemIcon> _extraIcons = new List<QLItemIcon>();
        private GameObject _customButtonGameObject;
        private GameObject _customBadge;

        public bool UseNewRewardsSystem 
        {
            get => _useNewRewardsSystem;
        }

        public TextMeshProUGUI NormalPrice
        {
            get => _normalPrice;
        }

        public RectTransform ButtonGraphicParent
        {
            get => _buttonGraphicParent;
        }

        public void SpawnMainRewards(List<GearItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // The loop visits i in order, so growing the list by one when Count equals i
                // always makes index i valid.
                if (_mainRewardsIcons.Count == i)
                {
                    _mainRewardsIcons.Add(null);
                }

                // An icon that already exists at this index is kept as it is and is not
                // reconfigured with the new item.
                if (_mainRewardsIcons[i] == null)
                {

                    QLItemIcon rewardIcon = null;
                    
                    try
                    {
                           // An index past the parents list throws here. The warning is logged and
                           // break stops spawning every remaining reward.
                           rewardIcon = ResourceLoader.CreateIconOptimizedRewardInfo(_mainRewardsParents[i]);
                    }
                    catch (Exception e)
                    {
                        GLog.Warning("Number of place for main reward are different than number of rewards on server", e);
                        break;
                    }

                    var item = items[i];

                    var newItemConfig = new QLItemIcon.Config
                    {
                        Item = item,
                        IconSize = (int)_mainRewardsSize,
                        ElementsToRemove = QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                        OnItemSelected = itemId => item.ShowPopup()
                    };

                    _mainRewardsIcons[i] = rewardIcon;
                    _mainRewardsIcons[i].Set(newItemConfig);
                }
            }
        }

        public void SetDiscountText(string value)
        {
            if (_percentDiscountText == null)
                return;
            
            _percentDiscountText.text = value;
        }

        public void SpawnBoldRewards(List<GearItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // This <= test has the same effect as the equality test used for the main rewards.
                if (_boldRewardsIcons.Count <= i)
                {
                    _boldRewardsIcons.Add(null);
                }

                if (_boldRewardsIcons[i] == null)
                {
                    QLItemIcon rewardIcon;
                    
                    try
                    {
                        rewardIcon = ResourceLoader.CreateIcon(_boldRewardsParents[i]);
                    }
                    catch (Exception e)
                    {
                        GLog.Warning("Number of place for bold reward are different than number of rewards on server", e);
                        break;
                    }

                    var item = items[i];
                    
                    var newItemConfig = new QLItemIcon.Config
                    {
                        Item = item,
                        IconSize = (int)_boldRewardsSize,
                        ElementsToRemove = QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                        OnItemSelected = itemId =>
                        {
                            // Guards the popup against a null item.
                            if (item != null) item.ShowPopup();
                        }
                    };

                    _boldRewardsIcons[i] = rewardIcon;
                    _boldRewardsIcons[i].Set(newItemConfig);
                }
            }    
        }

        public void DeactivateParentsWithoutChildren()
        {
            // Parents with no child are the slots left unused when fewer rewards arrived than were
            // configured, and hiding them removes the empty frames.
            for (int i = 0; i < _mainRewardsParents.Count; i++)
            {
                var parent = _mainRewardsParents[i];

                if (parent.transform.childCount == 0)
                {
                    parent.gameObject.Deactivate();                
                }
            }
            
            for (int i = 0; i < _boldRewardsParents.Count; i++)
            {
                var parent = _boldRewardsParents[i];

                if (parent.transform.childCount == 0)
                {
                    parent.gameObject.Deactivate();                
                }
            }
        }

        public void SpawnExtraItems()
        {
            if (_extraItems.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < _extraItems.Count; i++)
            {
                if (_extraIcons.Count <= i)
                {
                    _extraIcons.Add(null);
                }

                if (_extraIcons[i] == null)
                {
                    // Extra items come from serialized data rather than from the offer, and each
                    // one is created with amount 1.
                    var item = GearItem.CreateItem(_extraItems[i].ItemId, 1);
                    var extraIcon = ResourceLoader.CreateIconOptimized(_extraItems[i].Parent, QLItemIconElements.None);
                    var iconConfig = new QLItemIcon.Config
                    {
                        Item = item,
                        IconSize = (int) _extraItems[i].Parent.sizeDelta.x,
                        ElementsToRemove = QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                        IconType = _extraItems[i].IsIcon ? IconType.Icon : IconType.Preview,
                        OnItemSelected = itemId =>
                        {
                            if (item != null) item.ShowPopup();
                        }
                    };
                    
                    _extraIcons[i] = extraIcon;
                    _extraIcons[i].Set(iconConfig);
                }
            }
        }

        public void SetOldFakePrice(PremiumStoreProduct product)
        {
            if (_fakeOldPrice == null || product == null)
            {
                return; 
            }
            // The old price is the store price for the old premium product's type. The text is
            // left unchanged when no store product is found.
            StoreProduct storeProduct = GameMaster.Store.GetProduct(product.Type);
            if (storeProduct != null)
            {
                _fakeOldPrice.text = storeProduct.FormattedPrice;
            }

        }

        public void SetupCustomButton(UnityAction onClickAction, int graphicId)
        {
            // Once a custom button has been created, later calls do nothing. A graphic id of 0 or
            // less means no custom button.
            if (_customButtonGameObject != null || onClickAction == null || graphicId <= 0)
                return;

            var ainfo = GameMaster.Resources.GetAssetBundleInfo(graphicId);
            if (ainfo == null)
            {
                GLog.Warning("AssetBundleInfo is null in SpecialOfferPanel. Check panel " );
                return;
            }

            ResourceLoader.LoadGameObjectOrTexture(ainfo, (obj, texture) =>
            {
                if (obj != null)
                {
                    // The prefab instance is placed as it is. onClickAction is only attached in
                    // the texture branch below.
                    _customButtonGameObject = Instantiate(obj, _buttonGraphicParent);
                    return;
                }

                if (texture != null)
                {
                    _customButtonGameObject = new GameObject("CustomButton");
                    // Setting transform.parent keeps the world placement, so the local values are
                    // reset afterwards to put the graphic at the parent's origin with unit scale.
                    _customButtonGameObject.transform.parent = _buttonGraphicParent;
                    _customButtonGameObject.transform.localScale = Vector3.one;
                    _customButtonGameObject.transform.localRotation = Quaternion.identity;
                    _customButtonGameObject.transform.localPosition = Vector3.zero;
                    var imageParent = _customButtonGameObject.AddComponent<RawImage>();
                    var cusstomButton = _customButtonGameObject.AddComponent<Button>();
                    imageParent.texture = texture;
                    // The click goes to the given action, which the offer panel passes as
                    // BuyOffer.
                    cusstomButton.onClick.AddListener(onClickAction);
                }
            });
        }

        public void SetCustomBadge(int graphicId)
        {
            // A graphic id of 0 or less, or a missing parent, means no badge is shown.
            if (_customBadgeParent == null || graphicId <= 0)
                return;
            
            var ainfo = GameMaster.Resources.GetAssetBundleInfo(graphicId);
            if (ainfo == null)
            {
                GLog.Warning("AssetBundleInfo is null in SpecialOfferPanel. Check panel " );
                return;
            }
            ResourceLoader.LoadGameObjectOrTexture(ainfo, (obj, texture) =>
            {
                if (obj != null)
                {
                    _customBadge = Instantiate(obj, _customBadgeParent);
                    return;
                }

                if (texture != null)
                {
                    _customBadge = new GameObject("CustomBadge");
                    // As with the button, the local transform is reset after parenting so the
                    // badge sits at the parent's origin.
                    _customBadge.transform.parent = _customBadgeParent;
                    _customBadge.transform.localScale = Vector3.one;
                    _customBadge.transform.localRotation = Quaternion.identity;
                    _customBadge.transform.localPosition = Vector3.zero;
                    var imageParent = _customBadge.AddComponent<RawImage>();
                    imageParent.texture = texture;
                }
            });
                  
        }

        public void SetupNormalPrice(string value)
        {
            if (_normalPrice == null)
                return;
            
            _normalPrice.text = value;
        }

        public void SetupCustomTimer(PremiumStoreProduct premiumStoreProduct)
        {
            // Called every frame from the offer panel's Update, so the text counts down live.
            if(premiumStoreProduct == null || _customTimer == null)
                return;
            
            // The formatted mode wraps the time in the localized "ends in" template, while the
            // other mode shows only the time.
            if(_isTimerFormated)
                _customTimer.text = string.Format(Lexicon.GetByTextTag("T_SPECIAL_OFFER_ENDS_IN",
                    StringFormatter.TimeWithSymbols(premiumStoreProduct.GetSecondsLeft())));
                
            else
                _customTimer.text = string.Format(StringFormatter.TimeWithSymbols(premiumStoreProduct.GetSecondsLeft()));
        }
        
        
    }
}

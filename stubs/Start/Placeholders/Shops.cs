// Part of the start program: the placeholders of the shops (the barter shops, the chest opening, the
// premium shops and the gem shop, the daily bonus) with what their layouts hold; the other shops'
// screens and popups are bare (Remaining.cs).
using System.Collections.Generic;
using System.Linq;
using Questland;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Shops()
        {
            // The barter shops: a page and a tab button for each of the four shops; a page's offer
            // prefab holds the offer slot, its level requirement line in a box of its own.
            Panel<QLBarterShopMainPanelBehaviour>(SceneSwitcher.GameplayScreen.BarterShop, shop =>
            {
                var pages = Enumerable.Range(0, 4).Select(i => ChildOf<QLBarterShopPanelBehaviour>(shop)).ToList();
                foreach (var page in pages)
                    Set(Get(page, "_page"), "_offerPrefab", Template<QLBarterShopOfferSlot>(offer =>
                    {
                        var box = new GameObject("_requirementBox").AddComponent<RectTransform>();
                        box.SetParent(offer.transform, false);
                        offer.transform.Find("_buttonLimit").SetParent(box, false);
                    }).gameObject);
                Set(shop, "_barterShops", pages);
                Set(shop, "_barterBottomButtons", Enumerable.Range(0, 4).Select(i => ChildOf<QLBarterShopBottomButttonBehaviour>(shop)).ToList());
            });
            // The chest opening: the belt's slot prefab holds the slot script; the belt's curves
            // ease it to the drawn item.
            Panel<QLChestOpeningPanel>(SceneSwitcher.GameplayScreen.ChestOpening, panel =>
            {
                Set(panel, "_slotPrefab", Template<QLChestOpeningSlot>().gameObject);
                var belt = (QLDrawTween)Get(panel, "_drawTween");
                belt.ACFast = belt.ACSlow = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
            Panel<GemShopPanel>(SceneSwitcher.GameplayScreen.PremiumItemsShop, GemShopLayout);
            // The premium shops: the scroll, snapping to its pages, holds in its view the four pages
            // of the tabs (premium items, chests, the special offers' panel, the gem shop).
            Panel<QLPremiumShopsBehaviour>(SceneSwitcher.GameplayScreen.PremiumShops, shops =>
            {
                var scroll = (ScrollRectEx)Get(shops, "_scroll");
                Object.DestroyImmediate(((Component)Get(shops, "_snap")).gameObject);
                Set(shops, "_snap", scroll.gameObject.AddComponent<ScrollRectSnap>());
                scroll.viewport = ChildOf<RectTransform>(scroll);
                scroll.content = ChildOf<RectTransform>(scroll.viewport);
                ChildrenOf<RectTransform>(scroll.content, 2);
                ((Component)Get(shops, "_offersPanel")).transform.SetParent(scroll.content, false);
                GemShopLayout(ChildOf<GemShopPanel>(scroll.content));
            });
            // The item shop: its six slots, each with its sold mark, and their price labels.
            Panel<QLItemShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ItemShop, shop =>
            {
                shop._shopItems = ChildrenOf<RectTransform>(shop, 6).Select(slot =>
                {
                    ChildOf<RectTransform>(slot).name = "sold";
                    return (Transform)slot;
                }).ToArray();
                Set(shop, "_textPrices", ChildrenOf<TMPro.TextMeshProUGUI>(shop, 6).ToArray());
            });
            // The slots the popups' lists spawn: the earn gems popup's quest slot, the not enough
            // gems popup's top-up reward, the featured items' slot.
            Popup<QLEarnGemsPopup>(PopupType.EarnGems, popup => Set(popup, "_slotPrefab", Template<QLQuestSlotBehaviour>().gameObject));
            Popup<QLNotEnoughPopupBehaviour>(PopupType.NotEnoughGems,
                popup => Set(popup, "_TopUpRewardSlotPrefab", Template<QLNotEnoughTopupRewardBehaviour>().gameObject));
            Popup<QLFeaturedItemsPopupBehaviour>(PopupType.FeaturedItemsPopup,
                popup => Set(popup, "_featuredItemSlotPrefab", Template<QLFeaturedItemSlot>().gameObject));
            // The daily bonus: the slot of a day's reward.
            Popup<QLDailyBonusPopupBehaviour>(PopupType.DailyBonus,
                popup => Set(popup, "_rewardSlotPrefab", Template<QLRewardSlotBehaviour>().GetComponent<RectTransform>()));
        }

        /// <summary>
        /// The gem shop: an offer for each gem pack, its gems, bonus gems, price and top-up points
        /// texts and its downloading mark.
        /// </summary>
        private static void GemShopLayout(GemShopPanel shop)
        {
            var packs = new[] { Store.ProductType.Gems1, Store.ProductType.Gems2, Store.ProductType.Gems3, Store.ProductType.Gems4,
                Store.ProductType.Gems5, Store.ProductType.Gems6, Store.ProductType.Gems7, Store.ProductType.Gems8 };
            Set(shop, "_products", packs.Select(pack =>
            {
                var offer = ChildOf<QLGemShopProduct>(shop);
                Set(offer, "_productType", pack);
                return offer;
            }).ToArray());
        }
    }
}

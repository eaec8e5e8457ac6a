// Part of the start program: the placeholders of the shops (the barter shops, the chest opening, the
// premium shops with their special offers and the gem shop, the chest shop, the special offer
// rotator, the special offer screen and the starter pack, the spin wheel, the marketplace, the item
// shop, the tavern, the daily bonus) with what their layouts hold; the other shops' screens and
// popups are bare (Remaining.cs).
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
            // prefab holds the offer slot, its level requirement line in a box of its own and its buy
            // button showing the title, the currency's picture and the price; its offers lie in rows in
            // its scroll view; a page holds three tabs in its tab grid, each button selecting its tab,
            // and three currency slots.
            Panel<QLBarterShopMainPanelBehaviour>(SceneSwitcher.GameplayScreen.BarterShop, shop =>
            {
                var pages = Enumerable.Range(0, 4).Select(i => ChildOf<QLBarterShopPanelBehaviour>(shop)).ToList();
                foreach (var page in pages)
                {
                    LoopList((Component)Get(Get(page, "_page"), "_view"), (QLLoopGrid)Get(Get(page, "_page"), "_grid"));
                    Set(Get(page, "_page"), "_offerPrefab", Template<QLBarterShopOfferSlot>(offer =>
                    {
                        var box = new GameObject("_requirementBox").AddComponent<RectTransform>();
                        box.SetParent(offer.transform, false);
                        offer.transform.Find("_buttonLimit").SetParent(box, false);
                        Set(Get(offer, "_button"), "_contentType", QLButtonContentType.TitleTemplateIconPrice);
                        Set(Get(offer, "_button"), "_defaultTemplateIconSize", 30);
                    }).gameObject);
                    var tabs = ChildrenOf<QLBarterShopTabBehaviour>((Component)Get(page, "_tabGrid"), 3);
                    foreach (var tab in tabs)
                        Click((Component)Get(tab, "_button"), tab.OnClick);
                    Set(page, "_tabs", tabs);
                    Set(page, "_currencySlots", ChildrenOf<QLGuildTributeAmountSlot>(page, 3).ToArray());
                }
                Set(shop, "_barterShops", pages);
                Set(shop, "_barterBottomButtons", Enumerable.Range(0, 4).Select(i => ChildOf<QLBarterShopBottomButttonBehaviour>(shop)).ToList());
            });
            // The chest opening: the belt's slot prefab holds the slot script; the belt's curves
            // ease it to the drawn item; the claim button shown during a tutorial goes back.
            Panel<QLChestOpeningPanel>(SceneSwitcher.GameplayScreen.ChestOpening, panel =>
            {
                Set(panel, "_slotPrefab", Template<QLChestOpeningSlot>().gameObject);
                var belt = (QLDrawTween)Get(panel, "_drawTween");
                belt.ACFast = belt.ACSlow = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                Click(((GameObject)Get(panel, "_buttonClaimOld")).AddComponent<UnityEngine.UI.Button>(), panel.GoBack);
            });
            Panel<GemShopPanel>(SceneSwitcher.GameplayScreen.PremiumItemsShop, GemShopLayout);
            // The premium shops: the scroll, snapping to its pages, holds in its view the four pages
            // of the tabs (premium items, chests, the special offers' panel, the gem shop). The
            // chests' page holds a chest of each kind the tutorial opens for free (silver, golden,
            // eternal), whose free button is the tutorial's element, each with its drop rates' lines.
            Panel<QLPremiumShopsBehaviour>(SceneSwitcher.GameplayScreen.PremiumShops, shops =>
            {
                var scroll = (ScrollRectEx)Get(shops, "_scroll");
                Object.DestroyImmediate(((Component)Get(shops, "_snap")).gameObject);
                Set(shops, "_snap", scroll.gameObject.AddComponent<ScrollRectSnap>());
                scroll.viewport = ChildOf<RectTransform>(scroll);
                scroll.content = ChildOf<RectTransform>(scroll.viewport);
                var chests = ChildrenOf<RectTransform>(scroll.content, 2)[1];
                foreach (var (kind, type) in new[] { (ChestKind.ChestBronze, TutorialElementType.ChestScreenOpenFreeSilverChest),
                    (ChestKind.ChestSilver, TutorialElementType.ChestScreenOpenFreeGoldenChest), (ChestKind.ChestGolden, TutorialElementType.ChestScreenOpenFreeEthernalChest) })
                {
                    var chest = ChildOf<QLChestBehaviour>(chests);
                    chest.ChestKind = kind;
                    DropRateLines(chest);
                    TutorialElement((Component)Get(chest, "_openForFreeButton"), type, chest.OnClickBuy);
                }
                var offers = (QLSpecialOffersPanel)Get(shops, "_offersPanel");
                offers.transform.SetParent(scroll.content, false);
                GemShopLayout(ChildOf<GemShopPanel>(scroll.content));
                // The special offers' slots: the list's slot and the newer one (with its whole
                // list button), each holding an offer's view.
                Set(offers, "_prefabOfferSlot", Template<QLSpecialOfferSlot>(slot => OfferLayout((QLSpecialOfferBehaviour)Get(slot, "_specialOfferBehaviour"))).gameObject);
                Set(offers, "_prefabOfferSlot2", Template<QLSpecialOfferSlotNew>(slot => OfferLayout((QLSpecialOfferBehaviour)Get(slot, "_specialOfferBehaviour"))).gameObject);
            });
            // The chest shop: its chest template, with its drop rates' lines, saved hidden: each copy
            // is shown once the chest's kind is set.
            Panel<QLChestShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ChestShop, shop =>
            {
                Object.DestroyImmediate(((Component)Get(shop, "_chestTemplate")).gameObject);
                var chest = ChildOf<QLChestBehaviour>(shop);
                DropRateLines(chest);
                chest.gameObject.SetActive(false);
                Set(shop, "_chestTemplate", chest);
            });
            // The special offer screen: its offer's view.
            Panel<QLSpecialOfferPanelBehaviour>(SceneSwitcher.GameplayScreen.SpecialOffer,
                panel => OfferLayout((QLSpecialOfferBehaviour)Get(panel, "_specialOfferBehaviour")));
            // The starter pack: its two offers' views and the reward slots that it hands them, the
            // wide one (the long list) and the box one.
            Popup<QLStarterPackPopup>(PopupType.StarterPack, pack =>
            {
                OfferLayout((QLSpecialOfferBehaviour)Get(pack, "_leftSpecialOffer"));
                OfferLayout((QLSpecialOfferBehaviour)Get(pack, "_rightSpecialOffer"));
                Set(pack, "_wideRewardSlot", OfferRewardSlot());
                Set(pack, "_boxRewardSlot", OfferRewardSlot());
            });
            // The special offer rotator: its looping pages (an offer a page) in its snap's view; the offer
            // prefab its loop grid spawns holds an offer's view, the dot prefab a page dot's image.
            Panel<QLSpecialOfferRotatorPanelBehaviour>(SceneSwitcher.GameplayScreen.SpecialOfferRotator, rotator =>
            {
                LoopList((Component)Get(rotator, "_snap"), (QLLoopGrid)Get(rotator, "_grid"), true);
                Set(rotator, "_offerPrefab", Template<QLSpecialOfferBehaviour>(OfferLayout).gameObject);
                Set(rotator, "_offerDotPrefab", Template<UnityEngine.UI.Image>().gameObject);
            });
            // The spin wheel: its eight wedges (the server's slots 1 to 8), each a reward's picture
            // that an x10 spin's rewards fly off from and a slot showing the reward.
            Panel<QLSpinPanelBehaviour>(SceneSwitcher.GameplayScreen.Spin, spin =>
            {
                var wheel = (Transform)Get(spin, "_wholeCircle");
                Set(spin, "_slotsGraphics", ChildrenOf<UnityEngine.UI.Image>(wheel, 8));
                Set(spin, "_newSpinSlots", ChildrenOf<QLNewSpinSlot>(wheel, 8));
            });
            // The marketplace: its gear shop button (a city button, the tutorial's element) opens the item shop.
            Panel<QLMarketplacePanelBehaviour>(SceneSwitcher.GameplayScreen.Marketplace, market =>
                TutorialElement((Component)Get(Get(market, "_itemButton"), "_button"), TutorialElementType.GearShopButton, market.GoToItemShop));
            // The item shop: its six slots in the products' area, each with its sold mark, and their price
            // labels; the tutorial's elements: the products' area, the reload timer, the reload and sell buttons.
            Panel<QLItemShopPanelBehaviour>(SceneSwitcher.GameplayScreen.ItemShop, shop =>
            {
                var products = TutorialElement(ChildOf<RectTransform>(shop), TutorialElementType.GearShopProductsArea);
                shop._shopItems = ChildrenOf<RectTransform>(products, 6).Select(slot =>
                {
                    ChildOf<RectTransform>(slot).name = "sold";
                    return (Transform)slot;
                }).ToArray();
                Set(shop, "_textPrices", ChildrenOf<TMPro.TextMeshProUGUI>(shop, 6).ToArray());
                TutorialElement((Component)Get(shop, "_reloadTimerLabel"), TutorialElementType.GearShopTimer);
                TutorialElement(shop.ReloadButton, TutorialElementType.GearShopReloadButton);
                TutorialElement(shop.SellButton, TutorialElementType.GearShopSellButton);
            });
            // The tavern: the free stew's area (its button and labels), the watch ads' area (its labels) and
            // the lucky spin's button, which enters the spin; each the tutorial's element.
            Panel<QLTavernPanelBehaviour>(SceneSwitcher.GameplayScreen.Tavern, tavern =>
            {
                foreach (var (type, parts) in new[] { (TutorialElementType.TavernFreeStewArea, new[] { "_energyButton", "_labelFreeStew", "_energyTimeLabel" }),
                    (TutorialElementType.TavernWatchAdsArea, new[] { "_labelWatchVideo", "_labelGetGems" }) })
                {
                    var area = TutorialElement(ChildOf<RectTransform>(tavern), type);
                    foreach (var part in parts)
                        ((Component)Get(tavern, part)).transform.SetParent(area.transform, false);
                }
                TutorialElement(ChildOf<UnityEngine.UI.Button>(tavern), TutorialElementType.TavernSpinButton, tavern.EnterSpin);
            });
            // The slots the popups' lists spawn: the earn gems popup's quest slot, the not enough
            // gems popup's top-up reward, the featured items' slot; the earn gems' and the featured
            // items' rows lie in their scroll views.
            Popup<QLEarnGemsPopup>(PopupType.EarnGems, popup =>
            {
                LoopList((Component)Get(popup, "_scrollView"), (QLLoopGrid)Get(popup, "_grid"));
                Set(popup, "_slotPrefab", Template<QLQuestSlotBehaviour>().gameObject);
            });
            Popup<QLNotEnoughPopupBehaviour>(PopupType.NotEnoughGems,
                popup => Set(popup, "_TopUpRewardSlotPrefab", Template<QLNotEnoughTopupRewardBehaviour>().gameObject));
            Popup<QLFeaturedItemsPopupBehaviour>(PopupType.FeaturedItemsPopup, popup =>
            {
                LoopList((Component)Get(popup, "_scroll"), (QLLoopGrid)Get(popup, "_grid"));
                Set(popup, "_featuredItemSlotPrefab", Template<QLFeaturedItemSlot>().gameObject);
            });
            // The daily bonus: the slot of a day's reward.
            Popup<QLDailyBonusPopupBehaviour>(PopupType.DailyBonus,
                popup => Set(popup, "_rewardSlotPrefab", Template<QLRewardSlotBehaviour>().GetComponent<RectTransform>()));
            Rewards();
        }

        /// <summary>
        /// An offer's view: the reward slot prefab it spawns a slot per reward from and its set of
        /// swapped backgrounds (no sprites).
        /// </summary>
        private static void OfferLayout(QLSpecialOfferBehaviour offer)
        {
            Object.DestroyImmediate((GameObject)Get(offer, "_rewardSlot"));
            Set(offer, "_rewardSlot", OfferRewardSlot());
            Set(offer, "_themeImagesToSwap", new QLSpecialOfferBehaviour.BackgroundImageSet { SpriteSets = new List<Sprite>() });
        }

        /// <summary>An offer's reward slot, whose rarity colour comes from the items' rarities palette.</summary>
        private static GameObject OfferRewardSlot()
        {
            return Template<SpecialOfferRewardSlot>(reward =>
                ((QLImageColorPalette)Get(reward, "_colorPalette")).customPaletteIndex =
                    PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.getPaletteIndexFromName("Item_Quality#2")).gameObject;
        }

        /// <summary>
        /// The gem shop: an offer for each gem pack, its gems, bonus gems, price and top-up points
        /// texts and its downloading mark, and its VIP benefits button.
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
            Click((Component)Get(shop, "_buttonVipBenefits"), shop.ShowVipStatuses);
        }
    }
}

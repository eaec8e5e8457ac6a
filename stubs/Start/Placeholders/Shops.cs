// Part of the start program: the placeholders of the shops (the barter shops and the chest opening)
// with what their layouts hold; the other shops' screens and popups are bare (Remaining.cs).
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
        }
    }
}

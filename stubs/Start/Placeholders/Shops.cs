// Part of the start program: the placeholders of the shops and their rewards (the barter shops,
// the premium shops, the chest opening, the spin wheel, the daily tasks' points, the daily bonus,
// energy and claimed rewards popups).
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
            Panel<QLPremiumShopsBehaviour>(SceneSwitcher.GameplayScreen.PremiumShops);
            // The chest opening: the belt's slot prefab holds the slot script; the belt's curves
            // ease it to the drawn item.
            Panel<QLChestOpeningPanel>(SceneSwitcher.GameplayScreen.ChestOpening, panel =>
            {
                Set(panel, "_slotPrefab", Template<QLChestOpeningSlot>().gameObject);
                var belt = (QLDrawTween)Get(panel, "_drawTween");
                belt.ACFast = belt.ACSlow = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
            Panel<QLSpinPanelBehaviour>(SceneSwitcher.GameplayScreen.Spin);
            // The quests screen: the daily tasks page and the quests page, each listing quest slots
            // (the claim button holds the tutorial's element, the button that the tutorial
            // highlights), the question marks of the four tabs; on the daily tasks page the daily
            // points: a widget per threshold and one for the total, a bar and a place per reward, the
            // reward slot's prefab.
            Panel<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests, panel =>
            {
                var slot = Template<QLQuestSlotBehaviour>(quest =>
                {
                    var claim = (QLButtonLoader)Get(quest, "_buttonCollect");
                    var element = claim.gameObject.AddComponent<TutorialElementBehaviour>();
                    element.Type = TutorialElementType.QuestSlotClaimButton;
                    element.ButtonWidget = claim.GetComponent<RectTransform>();
                    Set(quest, "_claimButtonTutorialElement", element);
                });
                var pages = new[] { QuestType.DailyTask, QuestType.Quest }.Select(type =>
                {
                    var page = ChildOf<QLQuestPage>(panel);
                    Set(page, "_type", type);
                    Set(page, "_slotPrefab", slot.gameObject);
                    return (QLQuestPageBase)page;
                }).ToList();
                Set(panel, "_panels", pages);
                Set(panel, "_qmarksOfQuests", Enumerable.Range(0, 4).Select(i => ChildOf<RectTransform>(panel).gameObject).ToList());
                var points = ChildOf<QLQuestPointBehaviour>(pages[0]);
                Set(points, "_pointWidgets", Enumerable.Range(0, 3).Select(i => ChildOf<QLQuestPointWidget>(points)).ToList());
                Set(points, "_miniBars", Enumerable.Range(0, 2).Select(i => ChildOf<QLProgressBar>(points)).ToList());
                Set(points, "_rewards", Enumerable.Range(0, 2).Select(i => ChildOf<RectTransform>(points).transform).ToList());
                Set(points, "_slotPrefab", Template<QLQuestPointRewardSlot>().gameObject);
            });
            Popup<QLClaimRewardsPopup>(PopupType.ClaimRewards);
            Popup<QLDailyBonusPopupBehaviour>(PopupType.DailyBonus);
            Popup<QLEnergyPopupBehaviour>(PopupType.EnergyPopup);
        }

        /// <summary>A blank object of the layout under the parent, holding the script, its references blank.</summary>
        private static T ChildOf<T>(Component parent) where T : Component
        {
            var child = Prefabs.Create(typeof(T));
            child.transform.SetParent(parent.transform, false);
            child.SetActive(true);
            return child.GetComponent<T>();
        }
    }
}

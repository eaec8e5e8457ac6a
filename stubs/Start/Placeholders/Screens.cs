// Part of the start program: the placeholders of the screens (the city, the daily demon, the
// league, the secret code), of their popups (the level-up, the news, the news info), slots and
// rows, of the features' unlock pictures and of the heroes' bodies, standing for the game's missing art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Questland;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Screens()
        {
            // The heroes' blank bodies, one for each race, gender and class a hero may have.
            foreach (HeroCharacteristics.Race race in Enum.GetValues(typeof(HeroCharacteristics.Race)))
                foreach (HeroCharacteristics.Gender gender in Enum.GetValues(typeof(HeroCharacteristics.Gender)))
                    foreach (HeroCharacteristics.FightingClass heroClass in Enum.GetValues(typeof(HeroCharacteristics.FightingClass)))
                        if (heroClass != HeroCharacteristics.FightingClass.Unknown)
                            Piece<SpineBodyBehaviour>("Heroes/Bodies/" + race + "_" + gender + "_" + heroClass);

            // The city: its map, which the first tutorial pans, and the barber shop's location
            // button, whose wrapper the tutorial copies and whose city button opens the barber shop;
            // the bank's location button, whose city button opens the bank.
            Panel<QLCityPanelBehaviour>(SceneSwitcher.GameplayScreen.City, city =>
            {
                TutorialElement(ChildOf<RectTransform>(city), TutorialElementType.GameScreenCity);
                var barberShop = (QLLocationPanelButton)Get(city, "_buttonBarberShop");
                Click((Component)Get(barberShop, "_button"), city.GoToBarberShop);
                TutorialElement(barberShop, TutorialElementType.BarberShopButtonWrapper, true);
                Click((Component)Get(Get(city, "_buttonBank"), "_button"), city.GoToBank);
            });
            Panel<QLDailyDemonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDemon);
            // The picture on the feature unlock popup of each feature the server may unlock.
            var features = (Dictionary<string, FeatureType>)typeof(ServerDictionary).GetField("Features", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var feature in features.Values)
                Piece<RectTransform>("UUI/FeatureUnlock/" + feature);
            // The level-up popup's layout holds the reward slot's prefab, for the gear it rewards,
            // and its claim button.
            Popup<QLLevelUpPopupBehaviour>(PopupType.LevelUp, popup =>
            {
                Set(popup, "_rewardSlotPrefab", Template<QLRewardPopupSlot>().GetComponent<RectTransform>());
                Click((QLButtonLoader)Get(popup, "_buttonClaim"), popup.OnClickClaim);
            });
            // The recipes popup's layout holds the recipe slot's prefab, which holds the item icon it
            // spawns for the recipe's component, result and set emblem.
            var itemIcon = Resources.Load<GameObject>("UUI/Icons/ItemIcon").transform;
            Popup<QLExtractRecipesPopupBehaviour>(PopupType.ExtractRecipes, popup =>
                Set(popup, "_prefabToSpawn", Template<QLExtractRecipeSlot>(slot => Set(slot, "_prefabToSpawn", itemIcon)).transform));

            Panel<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League, LeagueLayout);

            // The secret code screen: its four pages (the hero's code and price list, a friend's code
            // and price list) in its snapping view, and a menu button per page.
            Panel<QLSecretCodePanelBehaviour>(SceneSwitcher.GameplayScreen.SecretCode, panel =>
            {
                var scroll = ((Component)Get(panel, "_centerOn")).gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
                scroll.content = ChildOf<RectTransform>(scroll);
                Set(panel, "_pageList", ChildrenOf<Transform>(scroll.content, 4));
                Set(panel, "_menuButtons", ObjectsOf(panel, 4));
            });
            // The news info popup: the blacksmith's and the goblin's icon in its icons' container.
            Popup<QLInfoNewsPopup>(PopupType.InfoNews, popup =>
            {
                var manager = (QLInfoNewsManager)Get(popup, "_manager");
                Set(manager, "_icons", ObjectsOf(((GameObject)Get(manager, "_iconsContainer")).transform, 2));
            });
            // The news popup: its carousel's snap on the carousel's scroll, whose content is the
            // carousel's strip, a row of five dots (an image each, with its helper), both hidden
            // without tops, and the dots' colours (a new top's and the others').
            Popup<QLNewsPopup>(PopupType.News, popup =>
            {
                var scroll = ((Component)Get(popup, "_carouselSnap")).GetComponent<UnityEngine.UI.ScrollRect>();
                scroll.content = (RectTransform)Get(popup, "_carouselParent");
                scroll.content.SetParent(scroll.transform, false);
                Set(popup, "_carouselScroll", scroll);
                var dots = ChildOf<RectTransform>(popup);
                Set(popup, "_dotButtons", ChildrenOf<QLDotHelper>(dots, 5).Select(dot => dot.gameObject.AddComponent<UnityEngine.UI.Image>().transform).ToArray());
                Set(popup, "disableWhenNoTops", new[] { scroll.gameObject, dots.gameObject });
                Set(popup, "_colorDotOthers", Color.gray);
                Set(popup, "_newTopArrowColor", Color.red);
            });

            // The orb dock's list, its rows in a scroll view: its slot prefab holds the wide inventory slot,
            // whose open button (docking the orb) is the tutorial's.
            Popup<QLOrbDockPopupBehaviour>(PopupType.OrbDock, popup =>
            {
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(popup), (QLLoopGrid)Get(popup, "_grid"));
                Set(popup, "_glyphSlotPrefab", Template<QLInventorySlotWide>(slot =>
                    TutorialElement((Component)Get(slot, "_buttonOpen"), TutorialElementType.ItemSlotWideOrbButtonOpen, slot.ItemAction)).gameObject);
            });
        }

        /// <summary>
        /// The league screen's layout: a button per tab, a cup per league and the unranked one, a place
        /// for each of the hero's daily rewards' icons (gold, gems, an item), the
        /// league's and the unranked ranking's rows (in their scroll views), the league's reward rows, and the all leagues' page: a tile per league (a
        /// background each, the hero's avatar on his league's) and the unranked one. The promotion
        /// reward holds the cups of the leagues it leads from and to (by league number) and a place
        /// for each of its rewards' icons (gold, gems, an item); the unranked rewards' tab holds three
        /// cells, each with its reward's icon place and name label.
        /// </summary>
        private static void LeagueLayout(QLLeaguePanelBehaviour layout)
        {
            Set(layout, "_buttons", Enumerable.Range(0, 3).Select(i => Template<QLLeagueBottomMenuButton>()).ToList());
            Set(layout, "_cupIcons", ObjectsOf(layout, LeagueCups + 1));
            Set(layout, "_rewardParents", ChildrenOf<RectTransform>(layout, 3).ToArray());
            var row = LeagueRow().gameObject;
            foreach (var ranking in new Component[] { layout.GetComponentInChildren<QLLeagueRankingBehaviour>(true),
                layout.GetComponentInChildren<QLLeagueUnrankedRanking>(true) })
            {
                Set(ranking, "_leagueSlotPrefab", row);
                LoopList((Component)Get(ranking, "_leagueView"), (QLLoopGrid)Get(ranking, "_leagueGrid"));
            }
            var rewards = layout.GetComponentInChildren<QLLeagueRewardsTabBehaviour>(true);
            Set(rewards, "_slotPrefab", RewardRow());
            var promotion = (Component)Get(rewards, "_leaguePromotionReward");
            Set(promotion, "_fromCups", ObjectsOf(promotion, LeagueCups + 1).ToArray());
            Set(promotion, "_toCups", ObjectsOf(promotion, LeagueCups + 1).ToArray());
            Set(promotion, "_rewards", ChildrenOf<RectTransform>(promotion, 3).ToArray());
            var unranked = (Component)Get(layout, "_unrankedRewardsTabBehaviour");
            var cells = ChildrenOf<RectTransform>(unranked, 3);
            Set(unranked, "_itemIconParents", cells.Select(ChildOf<RectTransform>).ToList());
            Set(unranked, "_itemNameLabels", cells.Select(ChildOf<TMPro.TextMeshProUGUI>).ToList());
            var leagues = ChildOf<QLLeagueAllLeaguesTabBehaviour>(layout);
            var tile = Template<QLLeagueSlotBehaviour>(slot =>
            {
                Set(slot, "_backgrounds", ObjectsOf(slot, LeagueCups));
                Avatar(slot);
            }).gameObject;
            Set(leagues, "_slotPrefab", tile);
            Set(leagues, "_slotPrefabSmall", tile);
            Set(leagues, "_slotUnrankedPrefab", Template<QLUnrankedLeagueSlotBehaviour>().gameObject);
        }
    }
}

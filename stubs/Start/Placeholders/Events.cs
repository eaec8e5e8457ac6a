// Part of the start program: the placeholders of the quests, events, journeys, battle map, tutorial
// and reports: the screens' panels with the pages, slots and buttons their layouts hold, their
// popups, the tutorial's NPC pictures, the event pages by sub-event type, the craft challenge's
// details and the bug reporter.
using System.Collections.Generic;
using System.Linq;
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Events()
        {
            Panel<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests, QuestsLayout);
            Popup<QLQuestDetailsPopup>(PopupType.QuestDetails, QuestDetailsLayout);
            // The tutorial's dialogue character and the pictures of the NPCs that its steps and the
            // locked location's popup name.
            Piece<NpcCharacter>("UUI/NPC");
            foreach (var type in new[] { NPCType.Holger, NPCType.Tara, NPCType.Barnaby, NPCType.Simon, NPCType.Weasel, NPCType.Blacksmith })
                Npc(type);

            // The events screen: its bottom buttons, the markers, the milestone template that the
            // loading screen preloads and the page of each sub-event that has one.
            Panel<QLNewEventsPanelBehaviour>(SceneSwitcher.GameplayScreen.EventsPanelNew,
                p => Set(p, "_bottomButtonPrefab", Template<QLEventBottomButtonBehaviour>().gameObject));
            Piece<QLEventMarkerBehaviour>("UUI/UUIEventMarkerNew");
            Piece<EventMilestoneBehaviour>("UUI/UUIMilestoneTemplateNew");
            SubEvents<NewSpendPremiumEvent>(SubeventType.SpendPremium, SubeventType.TopupPremium);
            SubEvents<SpendAndTopupBehaviour>(SubeventType.SpendPremiumDaily);
            SubEvents<ShopEvent>(SubeventType.ShopSale, SubeventType.NewShopProducts);
            SubEvents<NewBattleCampaignEvent>(BattleCampaignEventLayout, SubeventType.BattleLoot, SubeventType.BattleExperience,
                SubeventType.BattleItemUpgradeCurrency, SubeventType.BattleGold);
            SubEvents<NewCraftTab>(SubeventType.ChallengeCraft);
            SubEvents<NewChestEvent>(SubeventType.Chest1, SubeventType.Chest2, SubeventType.Chest3, SubeventType.Chest4, SubeventType.Chest5,
                SubeventType.Chest6, SubeventType.Chest7, SubeventType.Chest8, SubeventType.Chest9, SubeventType.Chest10);
            SubEvents<NewSpinEvent>(SpinEventLayout, SubeventType.Spin1, SubeventType.Spin2, SubeventType.Spin3, SubeventType.Spin4, SubeventType.Spin5);
            // The ranking's background is coloured by the sub-event's kind; its rows and the hero's own
            // show their avatars and have a place for each of their rewards' icons.
            Popup<QLNewEventRankingPopupBehaviour>(PopupType.EventRankingNew, p =>
            {
                Set(p, "_backgroundColors", new List<Color> { Color.red, Color.white, Color.grey });
                foreach (var row in new[] { (Component)Get(p, "_slotPrefab"), (Component)Get(p, "_myRankPosition") })
                {
                    Avatar(row);
                    Set(row, "_itemIconParents", ChildrenOf<LayoutElement>(row, RankingRewardPlaces));
                }
            });

            Popup<QLEventLocationPopup>(PopupType.EventLocationPopup, EventLocationLayout);
            // A quest event's details: its quest rows in their scroll view, each with its progress bar's
            // layout group and its requirement's slot, and room for three rewards of the chosen milestone.
            Panel<QLQuestEventDetailsPanel>(SceneSwitcher.GameplayScreen.QuestEventDetails, p =>
            {
                LoopList((Component)Get(p, "_questsDetailsScroll"), (QLLoopGrid)Get(p, "_questsDetailsGrid"));
                var row = Template<QLQuestEventDetailsSlot>();
                Set(row, "_progressBarLayoutGroup", ChildOf<VerticalLayoutGroup>(row));
                RequirementSlotLayout((Component)Get(row, "_requirementSlot"));
                Set(p, "_detailsSlotPrefab", row);
                Set(p, "_rewardsParents", ChildrenOf<RectTransform>(p, 3).Select(r => (Transform)r).ToArray());
            });

            Panel<QLQuestEventRankingPanelBehaviour>(SceneSwitcher.GameplayScreen.QuestEventRanking, QuestEventRankingLayout);
            // A quests group's details: its ranking page's rows show the players' avatars.
            Panel<QLQuestsGroupDetailsPanelRoot>(SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel,
                p => Avatar((Component)Get(Get(p, "_rankingPanel"), "_rankPositionPrefab")));
            Panel<BattleEventPanelBehaviour>(SceneSwitcher.GameplayScreen.BattleEvent, BattleEventLayout);
            // A tier's multiplier links: the first bonus line in the links' holder (the others are
            // its copies), holding its first item slot and the places of its four item slots; an
            // item slot has an icon per equip slot.
            Popup<MultiplierLinksPopupBehaviour>(PopupType.MultiplierLinks, popup =>
            {
                var links = ChildOf<MultiplierLinksSlotBehaviour>(((GameObject)Get(popup, "_linksHolder")).transform);
                Set(popup, "_linksTemplate", links);
                var slot = ChildOf<MultiplierItemSlotBehaviour>(links);
                Set(slot, "_equipSlotsIcons", ChildrenOf<Image>(slot, 9).ToArray());
                Set(links, "_itemSlotTemplate", slot);
                Set(links, "_itemSlotsSlots", ObjectsOf(links, 4).ToArray());
            });

            Panel<QLJourneyPanelBehaviour>(SceneSwitcher.GameplayScreen.Journey,
                p => Set(p, "_missionSlotPrefab", Template<QLJourneyMissionBehaviour>().transform));
            Panel<QLBattleMapBehaviour>(SceneSwitcher.GameplayScreen.BattleMap, BattleMapLayout);
            Popup<QLStageListPopup>(PopupType.BattleStages, StagesLayout);
            Popup<QLStageListInfoPopup>(PopupType.BattleStageInfo, StageInfoLayout);
            Panel<ChallengeCraftDetailsPanelBehaviour>(SceneSwitcher.GameplayScreen.CraftChallengeDetails, CraftChallengeDetailsLayout);

            Piece<BugReporterBehaviour>("BugReporterUUI");
        }

        // A battle sub-event's page has a place for each of the loot's icons shown, the gold's the first.
        private const int BattleLootPlaces = 4;
        // A spin sub-event's page shows up to five milestones.
        private const int SpinMilestones = 5;
        // The battle event's multipliers: a tier a row (the rows 1 to 4), five slots a tier.
        private const int MultiplierTiers = 4;
        private const int MultiplierSlotsPerTier = 5;
        // A craft challenge's details show up to four sub-crafts, each a section of the progress bar.
        private const int SubCrafts = 4;
        // A sub-event ranking's row shows up to three rewards.
        private const int RankingRewardPlaces = 3;
        // The qualities from common to relic plus.
        private const int Qualities = 10;

        /// <summary>
        /// A quest's requirement slot: a frame per quality for any item, for gear and for parts (the
        /// common's the first), one per quality from uncommon for orbs, and an icon per equip slot
        /// (the nine slots', the part's the eleventh).
        /// </summary>
        private static void RequirementSlotLayout(Component slot)
        {
            foreach (var frames in new[] { "_frames", "_gearFrames", "_partFrames" })
                Set(slot, frames, ObjectsOf(slot, Qualities));
            Set(slot, "_orbFrames", ObjectsOf(slot, Qualities - 1));
            Set(slot, "_listOfSlotIcons", ObjectsOf(slot, 11));
        }

        /// <summary>A battle sub-event's page: the places of its loot's icons (the BattleGold page's gold in the first).</summary>
        private static void BattleCampaignEventLayout(NewBattleCampaignEvent page)
        {
            Set(page, "_iconParents", ChildrenOf<RectTransform>(page, BattleLootPlaces));
        }

        /// <summary>
        /// A spin sub-event's page: its milestones, each with its claim button, and its spin
        /// panel's wheel of eight wedges (the server's slots 1 to 8), each a reward's picture and
        /// a slot showing the reward.
        /// </summary>
        private static void SpinEventLayout(NewSpinEvent page)
        {
            var milestones = ChildrenOf<SpinMilestoneSlotBehaviour>((Component)Get(page, "_milestonesWrapper"), SpinMilestones);
            foreach (var milestone in milestones)
                Click((Component)Get(milestone, "_claimButton"), milestone.OnClick);
            Set(page, "_spinMilestones", milestones);
            var spin = (QLSpinPanelBehaviour)Get(page, "_spinPanel");
            var wheel = (Transform)Get(spin, "_wholeCircle");
            Set(spin, "_slotsGraphics", ChildrenOf<Image>(wheel, 8));
            Set(spin, "_newSpinSlots", ChildrenOf<QLNewSpinSlot>(wheel, 8));
        }

        /// <summary>
        /// The battle event's multipliers page: a tier a row, whose slots the page's spawner makes
        /// from the slot's hidden template as it starts and hands to the page; the featured
        /// items' four places (the emblem's the third) and the featured orbs' three.
        /// </summary>
        private static EventModifiersPanelBehaviour MultipliersLayout(Component parent)
        {
            var page = ChildOf<EventModifiersPanelBehaviour>(parent);
            var tiers = (List<EventMultiplierTier>)Get(page, "_tiersSetup");
            var rows = ChildrenOf<RectTransform>(page, MultiplierTiers);
            for (var i = 0; i < rows.Count; i++)
                tiers.Add(new EventMultiplierTier { RowId = i + 1, Slots = new List<EventBattleModifierSlotBehaviour>(), GameObject = rows[i].gameObject });
            // The slot: an icon for each equip slot its requirement names and for each orb stat, and
            // one for each equip slot of the item put in.
            var slot = ChildOf<EventBattleModifierSlotBehaviour>(page);
            slot.gameObject.SetActive(false);
            Set(slot, "_listOfSlotIcons", ObjectsOf(slot, 9));
            Set(slot, "_statTypes", ObjectsOf(slot, 4));
            Set(slot, "_gearSlotEquipSlotsIcons", ObjectsOf(slot, 9).ToArray());
            var spawner = ChildOf<TemplateSpawnerBehaviour>(page);
            Set(spawner, "_autospawnMoment", TemplateSpawnerMoment.Start);
            Set(spawner, "_config", new TemplateSpawnerConfig
            {
                Template = slot.gameObject, ElementsPerRow = MultiplierSlotsPerTier,
                RowsTransforms = rows.Select(r => (Transform)r).ToArray(), SendMessageToSpawnedObjects = true
            });
            UnityEditor.Events.UnityEventTools.AddPersistentListener((TemplateSpawnerBehaviour.AllSpawned)Get(spawner, "OnAllSpawnedEvent"), page.OnSlotsSpawned);
            Set(page, "_itemsParents", ChildrenOf<RectTransform>(page, 4).Select(r => (Transform)r).ToArray());
            Set(page, "_orbsParents", ChildrenOf<RectTransform>(page, 3).Select(r => (Transform)r).ToArray());
            return page;
        }

        /// <summary>
        /// A craft challenge's details: its sub-crafts' slots, a tap on one opening it, a section
        /// of the progress bar and its mark for each, and the place of the main reward.
        /// </summary>
        private static void CraftChallengeDetailsLayout(ChallengeCraftDetailsPanelBehaviour details)
        {
            var slots = ChildrenOf<SubChallengeCraftSlotBehaviour>(details, SubCrafts);
            foreach (var slot in slots)
                Click(ChildOf<Button>(slot), slot.OnClick);
            Set(details, "_slots", slots);
            Set(details, "_progressSections", ObjectsOf(details, SubCrafts));
            Set(details, "_progressSectionsIndicators", ObjectsOf(details, SubCrafts));
            Set(details, "_iconParents", ChildrenOf<RectTransform>(details, 1));
        }

        // The most tiers of daily points a day can have: the points' page holds a point widget for
        // the current points and one a tier, a bar and a reward place a tier.
        private const int DailyPointTiers = 5;

        /// <summary>
        /// The quests screen: the daily tasks' page (with its points and their rewards), the quests'
        /// and the goals' pages, each a grid of quest slots in its scroll view, the slot and its claim
        /// button each the tutorial's element, the quest events' page (its rows in its scroll view too),
        /// and the question marks of the four tabs.
        /// </summary>
        private static void QuestsLayout(QLQuestPanelBehaviour panel)
        {
            var slot = Template<QLQuestSlotBehaviour>();
            Set(slot, "_tutorialElement", TutorialElement(slot, TutorialElementType.QuestSlot));
            Set(slot, "_claimButtonTutorialElement", TutorialElement((QLButtonLoader)Get(slot, "_buttonCollect"), TutorialElementType.QuestSlotClaimButton, slot.CollectReward));
            var pages = new List<QLQuestPageBase>();
            foreach (var type in new[] { QuestType.DailyTask, QuestType.Quest, QuestType.Goal })
            {
                var page = ChildOf<QLQuestPage>(panel);
                Set(page, "_type", type);
                Set(page, "_slotPrefab", slot.gameObject);
                LoopList((Component)Get(page, "_scrollV"), (QLLoopGrid)Get(page, "_grid"));
                pages.Add(page);
            }
            var events = ChildOf<QLQuestPageEvent>(panel);
            Set(events, "_type", QuestType.Event);
            LoopList((Component)Get(events, "_scroll"), (QLLoopGrid)Get(events, "_grid"));
            pages.Add(events);
            Set(panel, "_goalsPanel", pages[2]);
            Set(panel, "_questEventsPanel", events);
            var points = ChildOf<QLQuestPointBehaviour>(pages[0]);
            Set(points, "_pointWidgets", ChildrenOf<QLQuestPointWidget>(points, DailyPointTiers + 1));
            Set(points, "_miniBars", ChildrenOf<QLProgressBar>(points, DailyPointTiers));
            Set(points, "_rewards", ChildrenOf<RectTransform>(points, DailyPointTiers).Select(r => (Transform)r).ToList());
            Set(points, "_slotPrefab", Template<QLQuestPointRewardSlot>().gameObject);
            Set(panel, "_panels", pages);
            Set(panel, "_qmarksOfQuests", ObjectsOf(panel, 4));
        }

        /// <summary>
        /// The quest's details: the five rewards (experience, gold, gems, item, upgrade currency) with
        /// their texts, the quest's requirement with its three difficulty stars, and the go button,
        /// which is the tutorial's element, goes to the requirement's place and closes the popup.
        /// </summary>
        private static void QuestDetailsLayout(QLQuestDetailsPopup popup)
        {
            popup._rewards = ObjectsOf(popup, 5).ToArray();
            popup._rewardInfo = ChildrenOf<TMPro.TextMeshProUGUI>(popup, 5).ToArray();
            var requirement = ChildOf<QLQuestCriterium>(popup);
            TutorialElement((QLButtonLoader)Get(popup, "_buttonGo"), TutorialElementType.QuestDetailsGoButton, requirement.GoToQuest);
            Click((QLButtonLoader)Get(popup, "_buttonGo"), popup.HidePopup);
            requirement._stars = ObjectsOf(requirement, 3);
            popup._requirements = new[] { requirement };
        }

        /// <summary>
        /// The event location: a page a difficulty (normal, hard, hell), each with its stage slots' rows
        /// in its scroll view (three stars a slot) and its three star rewards, and the difficulties'
        /// menu, a button each.
        /// </summary>
        private static void EventLocationLayout(QLEventLocationPopup popup)
        {
            var difficulties = new List<BattleDifficulty> { BattleDifficulty.Normal, BattleDifficulty.Hard, BattleDifficulty.Hell };
            var slot = Template<QLEventLocationStageSlotBehaviour>(s => Set(s, "_stars", ChildrenOf<SwitchBehaviour>(s, 3)));
            var pages = new List<QLEventLocationSinglePopup>();
            var menu = (EventLocationDifficultyMenuBehaviour)Get(popup, "_menu");
            var buttons = (System.Collections.IList)Get(menu, "_buttons");
            foreach (var difficulty in difficulties)
            {
                var page = ChildOf<QLEventLocationSinglePopup>(popup);
                Set(page, "_stageSlotPrefab", slot.gameObject);
                LoopList((Component)Get(page, "_scroll"), (QLLoopGrid)Get(page, "_grid"));
                Set(page, "_stars", Enumerable.Range(0, 3).Select(i => new QLEventLocationSinglePopup.LocationStars
                {
                    ProgressBar = ChildOf<QLProgressBar>(page), RequairedValue = ChildOf<TMPro.TextMeshProUGUI>(page),
                    IsRewardCollected = ChildOf<SwitchBehaviour>(page), IsRewardToCollect = ChildOf<SwitchBehaviour>(page),
                    IconParent = ChildOf<RectTransform>(page), Button = ChildOf<Button>(page)
                }).ToList());
                pages.Add(page);
                var button = System.Activator.CreateInstance(buttons.GetType().GetGenericArguments()[0]);
                foreach (var field in new[] { "IsLocked", "IsCurrent" })
                    Set(button, field, ChildOf<SwitchBehaviour>(menu));
                Set(button, "UnlockRequirementInfo", ChildOf<TMPro.TextMeshProUGUI>(menu));
                Set(button, "Button", ChildOf<Button>(menu));
                Set(button, "Difficulty", difficulty);
                buttons.Add(button);
            }
            Set(popup, "_difficultyPopups", pages);
            Set(popup, "_difficulties", difficulties);
        }

        /// <summary>
        /// A quest event's ranking: the tabs' snap over its two pages (the tiers' and the players'
        /// scrolls, the players' rows in the latter), and a tab a page, each with its button and its
        /// active mark, centred on its page; the hero's tier slot and the players' rows show their avatars.
        /// </summary>
        private static void QuestEventRankingLayout(QLQuestEventRankingPanelBehaviour ranking)
        {
            Avatar((Component)Get(ranking, "_tierRankingSlot"));
            Avatar((Component)Get(ranking, "_rankPositionPrefab"));
            var snap = (ScrollRectSnap)Get(ranking, "_tabsSnap");
            var scroll = snap.GetComponent<ScrollRect>();
            scroll.content = ChildOf<RectTransform>(snap);
            var pages = new[] { "_tiersScroll", "_rankingScroll" };
            LoopList((Component)Get(ranking, "_rankingScroll"), (QLLoopGrid)Get(ranking, "_grid"));
            foreach (QLQuestEventRankingPanelBehaviour.Tab page in System.Enum.GetValues(typeof(QLQuestEventRankingPanelBehaviour.Tab)))
            {
                ((Component)Get(ranking, pages[(int)page])).transform.SetParent(scroll.content, false);
                PageTab(ranking, page, (int)page);
            }
        }

        /// <summary>A tab of a screen's tab list ("_tabSetups"): its page's type, its button, its active mark and the page it centres on.</summary>
        private static void PageTab(Component screen, object type, int page)
        {
            var tabs = (System.Collections.IList)Get(screen, "_tabSetups");
            var tab = System.Activator.CreateInstance(tabs.GetType().GetGenericArguments()[0]);
            Set(tab, "Type", type);
            Set(tab, "Button", ChildOf<Button>(screen));
            Set(tab, "IsActive", ChildOf<SwitchBehaviour>(screen));
            Set(tab, "IndexToCenterOn", page);
            tabs.Add(tab);
        }

        /// <summary>
        /// The battle event screen's menu: a tab for the modes and one for the multipliers' page, each
        /// with its button, its active mark and its page's switch; the multipliers' tab holds its badge.
        /// The page has a tier's links beside each tier, its button opening them.
        /// </summary>
        private static void BattleEventLayout(BattleEventPanelBehaviour panel)
        {
            Object.DestroyImmediate((GameObject)Get(panel, "_multipliersPanel"));
            var page = MultipliersLayout(panel);
            Set(panel, "_multipliersPanel", page.gameObject);
            Set(panel, "_linksCollection", Enumerable.Range(0, MultiplierTiers).Select(tier =>
            {
                var links = ChildOf<EventMultiplierLinks>(page);
                Set(links, "_index", tier);
                Set(links, "_panel", page);
                Click((Component)Get(links, "_linksButton"), links.LinksButtonClicked);
                return links;
            }).ToArray());
            var menu = (TabMenuBehaviour)Get(panel, "_menu");
            var tabs = TabPages(menu, ((Component)Get(panel, "_parentForModes")).gameObject, (GameObject)Get(panel, "_multipliersPanel"));
            Set(tabs[1], "BadgeParent", ChildOf<RectTransform>(menu).transform);
        }

        /// <summary>A tab menu's tabs, one per page: each its button, its active mark and the switch showing its page.</summary>
        private static System.Collections.IList TabPages(TabMenuBehaviour menu, params GameObject[] pages)
        {
            var tabs = (System.Collections.IList)Get(menu, "_setups");
            for (var id = 0; id < pages.Length; id++)
            {
                var tab = System.Activator.CreateInstance(tabs.GetType().GetGenericArguments()[0]);
                Set(tab, "Id", id);
                Set(tab, "Button", ChildOf<Button>(menu));
                Set(tab, "IsActive", ChildOf<SwitchBehaviour>(menu));
                var page = ChildOf<SwitchBehaviour>(menu);
                Set(page, "_trueObject", pages[id]);
                Set(tab, "IsActiveTarget", page);
                tabs.Add(tab);
            }
            return tabs;
        }

        /// <summary>
        /// The battle map: its scroll over the map holding the locations' buttons, a location button
        /// with its three star rewards, and the difficulty panel's six skulls.
        /// </summary>
        private static void BattleMapLayout(QLBattleMapBehaviour map)
        {
            ((ScrollRect)Get(map, "_mapScrollRect")).content = ((GameObject)Get(map, "_mapContainer")).GetComponent<RectTransform>();
            var button = Template<QLBattleButtonBehaviour>();
            Set(button, "_lockImages", ChildrenOf<Image>(button, 3));
            Set(button, "_collectedIcons", ObjectsOf(button, 3));
            Set(map, "_buttonTemplate", button.gameObject);
            Set(map, "_skullList", ChildrenOf<Image>(map, 6));
        }

        /// <summary>
        /// The battle stages: the looping pages (a page a location) in the snap's view, a page of a
        /// location's stages (its stages' rows in its scroll view, a slot a stage, with its three stars
        /// won and not won; the location's three star rewards, their particles and done marks), and
        /// the dots of the pages.
        /// </summary>
        private static void StagesLayout(QLStageListPopup popup)
        {
            LoopList((Component)Get(popup, "_snap"), (QLLoopGrid)Get(popup, "_grid"), true);
            var list = Template<QLStageListBehaviour>();
            LoopList((Component)Get(list, "_vertivalView"), (QLLoopGrid)Get(list, "_grid"));
            Set(list, "_rectStarRewardsContainer", ChildrenOf<RectTransform>(list, 3));
            Set(list, "_rewardParticles", ObjectsOf(list, 3));
            Set(list, "_rewardDoneIcons", ObjectsOf(list, 3));
            var slot = Template<QLStageSlotBehaviour>();
            Set(slot, "_stars", ObjectsOf(slot, 3));
            Set(slot, "_inactiveStars", ObjectsOf(slot, 3));
            Set(list, "_stageSlotPrefab", slot.gameObject);
            Set(popup, "_listPrefab", list.gameObject);
            Set(popup, "_paginationPrefab", Template<QLStagePaginationSlot>().gameObject);
        }

        /// <summary>
        /// A stage's details, a page a stage (looping pages in the snap's view): its stars and skulls,
        /// the stars' widget telling the stage's star rules, the fight button, which is the tutorial's
        /// element and starts the stage's battle, and the rewards' area, the boss stage tutorial's
        /// element; the pets' variant of the page is the same blank page.
        /// </summary>
        private static void StageInfoLayout(QLStageListInfoPopup popup)
        {
            LoopList((Component)Get(popup, "_snap"), (QLLoopGrid)Get(popup, "_grid"), true);
            var slot = Template<QLStageSlotBigBehaviour>();
            Set(slot, "_fightButtonTutorialElement", TutorialElement((QLButtonLoader)Get(slot, "_buttonBattle"), TutorialElementType.StageDetailsFightButton, slot.StartBattle));
            Set(slot, "_rewardsAreaTutorialElement", TutorialElement((Component)Get(slot, "_rewardsLayoutGroup"), TutorialElementType.StageDetailsRewardsArea));
            Set(slot, "_stars", ChildrenOf<Image>(slot, 3));
            Set(slot, "_skulls", ObjectsOf(slot, 3));
            Set(slot, "_starWidgetPrefab", Template<StarRequirementWidget>().gameObject);
            Set(popup, "_slotPrefab", slot.gameObject);
            Set(popup, "_slotPrefabWithPets", slot.gameObject);
            Set(popup, "_paginationPrefab", Template<QLStageInfoPaginationBehaviour>().gameObject);
        }

        /// <summary>
        /// The NPC's picture as its bundle holds it: a child "npc" holding the NPC's script, drawn as
        /// an image of its skeleton (the skeleton's data blank, no renderer of its own), its text
        /// writer on a text.
        /// </summary>
        private static void Npc(NPCType type)
        {
            var picture = Piece<RectTransform>("UUI/NPC/" + type);
            var npc = ChildOf<QLNPCBehaviour>(picture.transform);
            npc.name = "npc";
            var skeleton = ((QLNPCImage)Get(npc, "_npcSprite")).GetComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton.skeletonDataAsset.Data = new Spine.SkeletonData();
            Set(npc, "_skeletonAnimation", skeleton);
            Set(npc, "_npcRenderer", null);
            ((Component)Get(npc, "_writerEffect")).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        }

        private static void SubEvents<T>(params SubeventType[] types) where T : QLNewSubEventBehaviour
        {
            SubEvents((System.Action<T>)null, types);
        }

        private static void SubEvents<T>(System.Action<T> layout, params SubeventType[] types) where T : QLNewSubEventBehaviour
        {
            foreach (var type in types)
                Piece("UUI/SubEvents/" + type, layout);
        }

        private static List<T> ChildrenOf<T>(Component parent, int count) where T : Component
        {
            return Enumerable.Range(0, count).Select(i => ChildOf<T>(parent)).ToList();
        }

        private static List<GameObject> ObjectsOf(Component parent, int count)
        {
            return ChildrenOf<RectTransform>(parent, count).Select(r => r.gameObject).ToList();
        }
    }
}

// Part of the start program: the placeholders of the chat, feature unlock, expand storage, PvP, item details, bonus sets, orb swap,
// quest, perks and pet popups with what their layouts hold, the quests group's details screen, and the keyboard
// overlay of the chats' input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Questland;
using Questland.LeaguePopups;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Popups()
        {
            // The chat holds its clock: a label and the clock's format (the server's UTC time after its prefix).
            Popup<QLChatPopupBehaviour>(PopupType.Chat, chat =>
            {
                var clock = ChildOf<ChatClock>(chat);
                Set(clock, "_chatClockFormattingInfo", "[UTC ]{dd/MM HH:mm}");
                Set(clock, "_currentTimeLabel", clock.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
            });
            // The feature unlock popup's visit (learn more) button goes to the feature.
            Popup<QLFeatureUnlockPopup>(PopupType.FeatureUnlock, popup => Click((Component)Get(popup, "_buttonVisit"), popup.OnClickVisit));
            // The expand storage popup's expand button buys the slots.
            Popup<QLExpandStoragePopup>(PopupType.ExpandStorage, popup => Click((Component)Get(popup, "_buttonYes"), popup.Confirm));
            // The input's keyboard overlay.
            Piece<KeyboardHelper>("Prefabs/GUI/General/KeyboardHelper");
            // The promotion popup's cups and their overlay's colours: one a league and the unranked
            // one; the overlay sits in a holder of its own, which a promotion shows.
            Popup<QLLeaguePromotionPopupBehaviour>(PopupType.PvpLeaguePromotionInfoPopup, p =>
            {
                Set(p, "_cupIcons", ObjectsOf(p, LeagueCups + 1));
                Set(p, "_cupOverlayColors", Enumerable.Range(0, LeagueCups + 1).Select(i => Color.Lerp(Color.white, Color.blue, i / (float)LeagueCups)).ToList());
                ((Component)Get(p, "_overlay")).transform.SetParent(ChildOf<RectTransform>(p), false);
            });
            // The item details: the looping pages in its snap's view (the item shown and its neighbours), a
            // page with the three orb slots (health, attack, defence) of the worn item's docked orbs,
            // its stats' four names and values and their four bars (health, attack, defence, magic)
            // on their scale's steps with its marks' labels, its bonus with its previews, and the compare view; its equip
            // and upgrade buttons are the tutorial's elements, its buy button saved hidden. A page
            // mark per item of the pages: a slot icon per equip slot (head, chest, hands, legs, ring,
            // amulet, main hand, off hand, talisman, orbs, pet) and a stat icon per collection stat
            // (attack, health, defence, magic), lit for the item shown.
            Popup<QLItemDetailsPopupBehaviour>(PopupType.ItemComaprison, popup =>
            {
                LoopPages(popup);
                Set(popup, "_paginationPrefab", Template<QLItemPaginationIconBehaviour>(mark =>
                {
                    Set(mark, "_iconsSet", ChildrenOf<UnityEngine.UI.Image>(((GameObject)Get(mark, "_slotIconsParent")).transform, 11));
                    Set(mark, "_statIcons", ChildrenOf<UnityEngine.UI.Image>(((GameObject)Get(mark, "_statIconsParent")).transform, 4));
                    Set(mark, "_activeColor", Color.white);
                    Set(mark, "_inactiveColor", Color.gray);
                }).gameObject);
                Set(popup, "_contentPrefab", Template<QLItemDetailsBehaviour>(page =>
                {
                    Set(page, "_equipButtonTutorialElement", TutorialElement((Component)Get(page, "_equipButton"), TutorialElementType.ItemDetailsPopupEquipButton, page.OnClickEquip));
                    Set(page, "_upgradeButtonTutorialElement", TutorialElement((Component)Get(page, "_upgradeButton"), TutorialElementType.ItemDetailsPopupUpgradeButton, page.OnClickUpgrade));
                    ((Component)Get(page, "_buyButton")).gameObject.SetActive(false);
                    Set(page, "_orbSlots", ChildrenOf<QLOrbSlotBehaviour>(page, 3));
                    // The health orb's slot: its add button (the orb menu's element, keyed by the item's slot) lists
                    // the health orbs to dock; with an orb docked, its icon's buttons open the orb's menu and its upgrade.
                    var health = ((List<QLOrbSlotBehaviour>)Get(page, "_orbSlots"))[0];
                    Set(page, "_orbMenuTutorialElement", TutorialElement(ChildOf<QLButtonLoader>(((GameObject)Get(health, "_addRuneSprite")).transform),
                        TutorialElementType.ItemDetailsPopupAddHealthOrb, page.OnClickEmptyHealthOrb));
                    var orb = ((GameObject)Get(health, "_iconButton")).transform;
                    TutorialElement(ChildOf<QLButtonLoader>(orb), TutorialElementType.ItemDetailsPopupOpenHealthOrbMenu, health.OnClick);
                    TutorialElement(ChildOf<QLButtonLoader>(orb), TutorialElementType.ItemDetailsPopupOpenUpgradeHealthOrbButton, health.OnClickUpgradeButton);
                    Set(page, "_statNames", ChildrenOf<TMPro.TextMeshProUGUI>(page, 4));
                    Set(page, "_statValues", ChildrenOf<TMPContentWidthFitter>(page, 4));
                    var stats = (Component)Get(page, "_itemStatisticsBehaviour");
                    Set(stats, "_possibleScales", StatScales());
                    Set(stats, "_statBars", ChildrenOf<QLItemStatisticBarBehaviour>(stats, 4));
                    ScaleLabels((Component)Get(stats, "_scaleBehaviour"));
                    BonusPreviews((Component)Get(page, "_itemBonusBehaviour"));
                    Comparison((QLCompareItemDetailsPopupBehaviour)Get(page, "_comparePrefab"));
                }).gameObject);
            });
            // The bonus sets popup, which the item details' bonus opens: a row per bonus set (three).
            Popup<QLItemCombinedEffectsPopupBehaviour>(PopupType.ItemCombinedEffects, popup => Set(popup, "_effects", ChildrenOf<QLEffectRequiredItemSlotBehaviour>(popup, 3)));
            // The orb swap popup: a slot icon per equip slot an orb docks into (head, chest, hands,
            // legs, main hand, off hand, amulet, ring, talisman; art), on it and on its orb slots' prefab;
            // its orbs' rows in its scroll view.
            Popup<QLOrbSwapPopupBehaviour>(PopupType.GlyphSwap, swap =>
            {
                LoopList((Component)Get(swap, "_view"), (QLLoopGrid)Get(swap, "_grid"));
                Set(swap, "_allSlotIcons", new List<Sprite>(new Sprite[9]));
                Set(swap, "_glyphSlotPrefab", Template<QLInventorySlotWide>(slot => Set(slot, "_allSlotIcons", new List<Sprite>(new Sprite[9]))).gameObject);
            });
            // The perks popup (VIP, guild, fame benefits): its looping pages (a page a level) in its
            // grid's snap's view, its level page's perk rows (ten, one per perk a level grants), its
            // pagination button's level labels (its normal and its active look), and its question
            // mark's text per type (guild, VIP, fame).
            Popup<PerksPopupBehaviour>(PopupType.Perks, popup =>
            {
                LoopList((Component)Get(popup, "_gridSnap"), (QLLoopGrid)Get(popup, "_grid"), true);
                var page = (Component)Get(popup, "_prefab");
                Set(page, "_perkSlots", ChildrenOf<SinglePerkSlotBehaviour>(page, 10));
                var button = (Component)Get(popup, "_paginationPrefab");
                Set(button, "_lvlLabels", ChildrenOf<TMPro.TextMeshProUGUI>(button, 2).ToArray());
                Set(popup, "_qmarks", new List<string> { Perks.GUILD_PERKS, Perks.VIP_STATUS, Perks.FAME_LEVEL });
            });
            // The pet's card: its skills' prefab holds a row per skill, by the merged dots that use
            // it (one, two, four).
            Popup<QLPetPopupBehaviour>(PopupType.Pet, popup =>
            {
                var skills = (Component)Get(popup, "_skillsPrefab");
                var rows = ChildrenOf<QLPetSkillSlotBehaviour>(skills, 3);
                for (var i = 0; i < rows.Count; i++)
                    Set(rows[i], "_mergedDotsCount", 1 << i);
                Set(skills, "_skills", rows.ToArray());
            });
            // The quests group's details screen, whose quest slots and ranking page open the quest and ranking popups.
            Panel<QLQuestsGroupDetailsPanelRoot>(SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel, root =>
            {
                // The group's own slot on top of the quests' page, in the look of its kind (normal, event, championship).
                var details = Get(root, "_detailsPanel");
                foreach (var field in new[] { "_questSlotPrefab", "_questSlotPrefabChampionships" })
                {
                    var slot = (QLQuestsGroupSlot)Get(details, field);
                    foreach (var look in new[] { "_normalQuestsSlotSettings", "_eventQuestsSlotSettings", "_championshipsSlotSettings" })
                    {
                        var settings = ScriptableObject.CreateInstance<QLQuestsGroupSlotSettings>();
                        settings._rewardTemplate = Template<QLQuestsGroupRewardBehaviour>();
                        Set(slot, look, settings);
                    }
                }
            });
        }

        /// <summary>A details popup's looping pages (the item shown and its neighbours) in its snap's view.</summary>
        private static void LoopPages(Component popup)
        {
            LoopList((Component)Get(popup, "_snap"), (QLLoopGrid)Get(popup, "_grid"), true);
        }

        /// <summary>
        /// A looping list in its scroll view: the view (its own viewport) scrolls the grid, which is the
        /// rows' positioner and sizes itself to the list's entries (nothing after the last), so that the
        /// view reaches the last of them while the grid turns its rows through them. A paged list lies
        /// its pages side by side in one row from the view's left end, each as large as the view, and
        /// keeps a page on each side of the one shown, turning them as the view passes halfway between
        /// two. Another lies its rows one below another from the view's top, in its columns (one when it
        /// names none), five rows to the view's height, below the grid's top margin (up to a row's
        /// height, as the gear's, which the game sets when it lists the items), and turns a row away
        /// only once the view has passed a row beyond it, so that the row is out of view with or
        /// without the margin.
        /// </summary>
        private static void LoopList(Component view, QLLoopGrid grid, bool paged = false)
        {
            var scroll = view.GetComponent<UnityEngine.UI.ScrollRect>();
            var rect = (RectTransform)scroll.transform;
            var rows = grid.GetComponent<RectTransform>();
            rows.SetParent(rect, false);
            rows.sizeDelta = rect.rect.size;
            scroll.viewport = rect;
            scroll.content = rows;
            scroll.horizontal = paged;
            scroll.vertical = !paged;
            UnityEngine.Object.DestroyImmediate(((Transform)Get(grid, "_positioner")).gameObject);
            Set(grid, "_positioner", rows);
            UnityEngine.Object.DestroyImmediate(((Component)Get(grid, "_lastObject")).gameObject);
            Set(grid, "_lastObject", null);
            Set(grid, "_autoContentSize", true);
            if (paged)
            {
                rows.anchorMin = rows.anchorMax = rows.pivot = new Vector2(0f, 0.5f);
                Set(grid, "_horizontal", true);
                Set(grid, "_slotSize", rect.rect.size);
                Set(grid, "_columns", int.MaxValue);
                Set(grid, "_dontChangeHeight", true);
                Set(grid, "_repositionOffset", -(int)rect.rect.width / 2);
                Set(grid, "_maxVisibleItems", 3);
                return;
            }
            var columns = Math.Max(grid.GetColumnsCount(), 1);
            rows.anchorMin = rows.anchorMax = rows.pivot = new Vector2(0.5f, 1f);
            Set(grid, "_columns", columns);
            Set(grid, "_slotSize", new Vector2(rect.rect.width / columns, rect.rect.height / 5));
            Set(grid, "_dontChangeWidth", true);
            Set(grid, "_repositionOffset", Mathf.CeilToInt(rect.rect.height / 5));
        }

        /// <summary>The scales of the items' stat bars, smallest first.</summary>
        private static List<int> StatScales()
        {
            return new List<int> { 100, 1000, 10000, 100000 };
        }

        /// <summary>
        /// The labels of a stat scale's half and full marks (one each), white, flashing cyan for a
        /// moment when the scale changes.
        /// </summary>
        private static void ScaleLabels(Component scale)
        {
            Set(scale, "_halfScales", new[] { ChildOf<TMPro.TextMeshProUGUI>(scale) });
            Set(scale, "_maxScales", new[] { ChildOf<TMPro.TextMeshProUGUI>(scale) });
            Set(scale, "_normalColor", Color.white);
            Set(scale, "_highlightColor", Color.cyan);
            Set(scale, "_animationTime", 0.3f);
        }

        /// <summary>An item's bonus: a preview per bonus set (three) and the passive skill's preview.</summary>
        private static void BonusPreviews(Component bonus)
        {
            Set(bonus, "_combinedEffects", ChildrenOf<QLCombineBonusPreviewBehaviour>(bonus, 3));
            Set(bonus, "_combinedEffectSkill", ChildOf<QLCombineBonusPreviewBehaviour>(bonus));
        }

        /// <summary>
        /// A comparison of two items: its stat scales with their marks' labels, and each item's health,
        /// attack, defence and magic bars, in its orbs' container a place and a label per docked orb's stat (health,
        /// attack, defence), and its bonus, with its containers (its bonus sets' and its passive's)
        /// and previews. Its info (specification) view: a row per stat (health, attack, defence,
        /// magic), each item's side of it a label per origin of the stat (its base with upgrades,
        /// orbs, bonus, reforge, collection), the right side's reading its share first; and its orbs
        /// bar, a row per docked orb's stat (health, attack, defence).
        /// </summary>
        private static void Comparison(QLCompareItemDetailsPopupBehaviour compare)
        {
            Set(compare, "_possibleScales", StatScales());
            ScaleLabels((Component)Get(compare, "_scaleBehaviour"));
            foreach (var side in compare.GetComponentsInChildren<QLSingleItemCompareDetailsBehaviour>(true))
            {
                Set(side, "_statBars", ChildrenOf<QLItemStatisticBarBehaviour>(side, 4));
                var orbs = (Component)Get(side, "_orbsContainer");
                Set(side, "_orbParents", ChildrenOf<RectTransform>(orbs, 3));
                Set(side, "_orbValues", ChildrenOf<TMPro.TextMeshProUGUI>(orbs, 3));
                var bonus = (Component)Get(side, "_itemBonusBehaviour");
                foreach (var container in new[] { "_combinedEffectsContainer", "_combinedEffectSkillContainer" })
                    Set(bonus, container, ChildOf<CanvasGroup>(bonus));
                BonusPreviews(bonus);
            }
            var specification = (Component)Get(compare, "_specificationPopup");
            Set(specification, "_stats", ChildrenOf<QLCompareSpecificationSingleStatBehaviour>(specification, 4));
            foreach (var row in (List<QLCompareSpecificationSingleStatBehaviour>)Get(specification, "_stats"))
                foreach (var side in new[] { "_leftItemBehaviour", "_rightItemBehaviour" })
                {
                    var item = (Component)Get(row, side);
                    Set(item, "_isRightSlot", side == "_rightItemBehaviour");
                    var labels = (IList)Get(item, "_statBars");
                    foreach (var origin in new[] { StatOriginType.Upgrade, StatOriginType.Orbs, StatOriginType.Bonus, StatOriginType.Reforge, StatOriginType.Collection })
                    {
                        var label = Activator.CreateInstance(labels.GetType().GetGenericArguments()[0]);
                        Set(label, "Origin", origin);
                        Set(label, "StatValue", ChildOf<TMPro.TextMeshProUGUI>(item));
                        labels.Add(label);
                    }
                }
            var orbsBar = (Component)Get(specification, "_orbs");
            Set(orbsBar, "_stats", ChildrenOf<QLCompareSpecificationSingleOrbStatBehaviour>(orbsBar, 3));
        }
    }
}

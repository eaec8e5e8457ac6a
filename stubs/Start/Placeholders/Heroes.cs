// Part of the start program: the placeholders of the hero's screens and popups (the hero screen
// with its hero, gear and collections pages, the forge's hub, reforge, smelt and crafting screens, the
// items index, the barber shop, the inventory, upgrade, orb upgrade, boost and another hero's
// profile popups, the item icons).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Heroes()
        {
            // The item icons, small and big: their image, frames, labels (level, boost, amount) and
            // stars are blank children. The small icon is the tutorial's element of its item: its own
            // rect, whose tap reaches the icon through its pointer handler, its last child.
            Piece<QLItemIcon>("UUI/Icons/ItemIcon", icon =>
            {
                var element = TutorialElement(icon, TutorialElementType.ItemIconButton);
                element.TutorialElementRects = new List<RectTransform> { icon.GetComponent<RectTransform>() };
                Set(icon, "_tutorialElement", element);
                var handler = new GameObject("pointerHandler").AddComponent<RectTransform>();
                handler.SetParent(icon.transform, false);
                Set(handler.gameObject.AddComponent<QLItemIconPointerHandler>(), "_icon", icon);
            });
            Piece<QlItemIconBig>("UUI/Icons/ItemIconBig");
            // The hero screen: its pages (the hero, the gear, the orbs, the items, the parts, the pets and the
            // two collections) in its snapping view, a tab for each page and the seven tab badges. The
            // tutorial's elements: the gear tab's button (a button loader, whose tap ends the step), and on
            // the hero page the stats' area and the equipped slots.
            Panel<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero, panel =>
            {
                panel.gameObject.AddComponent<CanvasGroup>();
                var menu = (ScrollRect)Get(panel, "_menuScroll");
                menu.content = ChildOf<RectTransform>(menu);
                menu.viewport = ChildOf<RectTransform>(menu);
                var badges = (List<Transform>)Get(panel, "_badges");
                for (var i = 0; i < 7; i++)
                {
                    badges.Add(new GameObject("badge" + i).AddComponent<RectTransform>());
                    badges[i].SetParent(panel.transform, false);
                }
                TutorialElement(ChildOf<QLButtonLoader>((Component)Get(panel, "_tabMenu")), TutorialElementType.HeroScreenGearTabButton, panel.SwitchToGear);
                var hero = ChildOf<QLHeroPanelBehaviour>(panel);
                TutorialElement(ChildOf<RectTransform>(hero), TutorialElementType.MainHeroStatsArea);
                // The equipped slots, one per worn slot, each the tutorial's element of its slot: its own rect,
                // with no button, whose tap reaches the icon it spawns, its last child.
                var worn = new List<QLEquippedItemBehaviour>();
                foreach (var (slot, type) in new[] { (GearItem.EquipSlot.Head, TutorialElementType.HeroScreenEquippedHeadButton),
                    (GearItem.EquipSlot.Chest, TutorialElementType.HeroScreenEquippedChestButton), (GearItem.EquipSlot.Hands, TutorialElementType.HeroScreenEquippedHandsButton),
                    (GearItem.EquipSlot.Legs, TutorialElementType.HeroScreenEquippedLegsButton), (GearItem.EquipSlot.Ring, TutorialElementType.HeroScreenEquippedRingButton),
                    (GearItem.EquipSlot.Amulet, TutorialElementType.HeroScreenEquippedAmuletButton), (GearItem.EquipSlot.MainHand, TutorialElementType.HeroScreenEquippedMainhandButton),
                    (GearItem.EquipSlot.OffHand, TutorialElementType.HeroScreenEquippedOffhandButton), (GearItem.EquipSlot.Talisman, TutorialElementType.HeroScreenEquippedTalismanButton) })
                {
                    var equipped = ChildOf<QLEquippedItemBehaviour>(hero);
                    equipped.EquipSlot = slot;
                    TutorialElement(equipped, type).TutorialElementRects = new List<RectTransform> { equipped.GetComponent<RectTransform>() };
                    worn.Add(equipped);
                }
                Set(hero, "_gearSlots", worn.ToArray());
                // The gear page: the inventory of gear, on the screen's snap, its grid five icons wide in
                // its scroll view, with no slot template (its icons are the item icons).
                var gear = ChildOf<QLInventoryPanelBehaviour>(panel);
                Set(gear, "_type", InventoryType.Gear);
                UnityEngine.Object.DestroyImmediate(((Component)Get(gear, "_mainBehaviour")).gameObject);
                Set(gear, "_mainBehaviour", panel);
                UnityEngine.Object.DestroyImmediate(((Component)Get(gear, "_horizontalSnap")).gameObject);
                Set(gear, "_horizontalSnap", Get(panel, "_contentSnap"));
                Set(gear, "_slotTemplate", null);
                Set(Get(gear, "_grid"), "_columns", 5);
                LoopList((Component)Get(gear, "_verticalView"), (QLLoopGrid)Get(gear, "_grid"));
                var pages = new Dictionary<QLMainHeroPanelBehaviour.HeroPanelTabs, GameObject>
                {
                    { QLMainHeroPanelBehaviour.HeroPanelTabs.Hero, hero.gameObject },
                    { QLMainHeroPanelBehaviour.HeroPanelTabs.Gear, gear.gameObject }
                };
                // The pages of orbs, items, parts and pets, then the two collections, with their tabs' buttons.
                HeroPages(panel, pages);
                pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Collections1] = HeroCollectionPage(panel, CollectionsType.Collection1, panel.SwitchToCollections);
                pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Collections2] = HeroCollectionPage(panel, CollectionsType.Collection2, panel.SwitchToCollections2);
                var setup = typeof(QLMainHeroPanelBehaviour).GetNestedType("TabSetup", BindingFlags.NonPublic);
                var tabs = Enum.GetValues(typeof(QLMainHeroPanelBehaviour.HeroPanelTabs));
                var setups = Array.CreateInstance(setup, tabs.Length - 1);
                for (var i = 0; i < setups.Length; i++)
                {
                    var tab = (QLMainHeroPanelBehaviour.HeroPanelTabs)tabs.GetValue(i);
                    GameObject page;
                    pages.TryGetValue(tab, out page);
                    var entry = Activator.CreateInstance(setup);
                    Set(entry, "TabMenuId", i);
                    Set(entry, "TabType", tab);
                    Set(entry, "CenterTarget", page);
                    setups.SetValue(entry, i);
                }
                Set(panel, "_tabSetups", setups);
                // The gear page's add slots button: its label, whose tap offers more slots.
                Click(((Component)Get(gear, "_labelAddSlots")).gameObject.AddComponent<Button>(), gear.ExtendInventory);
            });
            UsableItemPopup();
            // The forge's reforge screen: three rows of each list; the chosen item's stat rows, each
            // arrow in a row of its own.
            Panel<QLReforgePanelBehaviour>(SceneSwitcher.GameplayScreen.Reforge, panel =>
            {
                panel.gameObject.AddComponent<CanvasGroup>();
                StatRows(panel, 3);
                var selected = (QLSelectedReforgeItemBehaviour)Get(panel, "_selectedItemBehaviour");
                StatRows(selected, 10);
                foreach (var arrow in (List<Image>)Get(selected, "_arrows"))
                {
                    var row = new GameObject("row");
                    row.transform.SetParent(selected.transform, false);
                    arrow.transform.SetParent(row.transform, false);
                }
            });
            // The barber shop: its hair tab and its skin colour tab, and its slots' prefabs; its
            // buttons: the new hero's look confirmed and a random look; the name panel, hidden
            // until the hero is named, holds the name's input, hint and label, its confirm button
            // and the name proposal's.
            Panel<QLBarberShopPanelBehaviour>(SceneSwitcher.GameplayScreen.BarberShop, shop =>
            {
                Click((Component)Get(shop, "_createHeroButton"), shop.AcceptHeroLook);
                Click((Component)Get(shop, "_randomLookButton"), shop.RandomizeLook);
                Click((Component)Get(shop, "_confirmButton"), shop.CheckName);
                Click((Component)Get(shop, "_generateNameButton"), shop.GenerateNick);
                var namePanel = (RectTransform)Get(shop, "_namePanel");
                foreach (var piece in new[] { "_nameInput", "_nameHint", "_name", "_confirmButton", "_generateNameButton" })
                    ((Component)Get(shop, piece)).transform.SetParent(namePanel, false);
                namePanel.gameObject.SetActive(false);
                shop.gameObject.AddComponent<CanvasGroup>();
                StatRows(shop, 2);
                var tabs = (List<QLBarberShopTab>)Get(shop, "_tabs");
                tabs[0]._group = BodyPartGroup.Hair;
                Set(tabs[0], "_part", HeroBody.Element.Hair);
                tabs[1]._group = BodyPartGroup.SkinColor;
                Set(shop, "_bodyPartSlotPrefab", Template<QLBodyPartSlot>().gameObject);
                Set(shop, "_bodyColorSlotPrefab", Template<QLBodyColorSlot>().gameObject);
            });
            // The items index: its paging scroll (the snap on it, its content in its viewport, as wide as its pages) with a page per
            // tab (gear, orbs, set rewards) and a tab button each; the gear and orbs pages each hold a points bar and an
            // index panel, and the set rewards page's index panel is the gear's (the sets are the gear's). Its grid template
            // lies its items' rows in its scroll view; the grid's slot template (an item frame) is blank.
            Panel<QLItemsIndexPanelBehaviour>(SceneSwitcher.GameplayScreen.ItemsIndex, panel =>
            {
                panel.gameObject.AddComponent<CanvasGroup>();
                var template = (Component)Get(panel, "_itemsCollectionTemplate");
                LoopList((Component)Get(template, "_scroll"), (QLLoopGrid)Get(template, "_grid"));
                var scroll = (ScrollRect)Get(panel, "_scroll");
                scroll.viewport = ChildOf<RectTransform>(scroll);
                scroll.content = ChildOf<RectTransform>(scroll.viewport);
                scroll.content.sizeDelta = new Vector2(3 * scroll.viewport.rect.width, scroll.content.sizeDelta.y);
                Set(panel, "_snap", scroll.gameObject.AddComponent<ScrollRectSnap>());
                var pages = ObjectsOf(scroll.content, 3);
                Set(panel, "_tabs", pages.ToArray());
                Set(panel, "_tabsButtons", ChildrenOf<ItemsIndexButton>(panel, 3).ToArray());
                Set(panel, "_pointsBars", new[] { ChildOf<ItemsIndexPointsBar>(pages[0].transform), ChildOf<ItemsIndexPointsBar>(pages[1].transform) });
                var gear = IndexPanel(pages[0], ItemsIndexType.Items, 9);
                Set(panel, "_indexPanels", new[] { gear, IndexPanel(pages[1], ItemsIndexType.Orbs, 3), gear });
            });
            // The forge's smelt screen: its six slots (a button, the empty look and the icon's place each).
            Panel<QLSmeltPanelBehaviour>(SceneSwitcher.GameplayScreen.ForgeSmelt, smelt =>
            {
                smelt.gameObject.AddComponent<CanvasGroup>();
                StatRows(smelt, 6);
            });
            // The upgrade popup's health, attack, defence and magic rows (name, value, difference), now
            // and at the next level; the tutorial's elements: the cost's area (the essence it costs),
            // the upgrade button and the close button among the exit buttons.
            Popup<QLItemUpgradePopupBehaviour>(PopupType.ItemUpgrade, popup =>
            {
                TutorialElement((Component)Get(popup, "_etherniumCost"), TutorialElementType.ItemUpgradeCostArea);
                TutorialElement((Component)Get(popup, "_buttonUpgrade"), TutorialElementType.ItemUpgradePopupUpgradeButton, popup.OnClickUpgrade);
                TutorialElement(ChildOf<QLButtonLoader>(((GameObject)Get(popup, "_buttonExitParent")).transform), TutorialElementType.ItemUpgradePopupCloseButton, popup.OnClickClose);
                var stat = typeof(QLItemUpgradePopupBehaviour).GetNestedType("Stat", BindingFlags.NonPublic);
                foreach (var rows in new[] { "_currentStats", "_nextStats" })
                    foreach (var kind in new[] { GearItem.StatType.Health, GearItem.StatType.Attack, GearItem.StatType.Defence, GearItem.StatType.Magic })
                    {
                        var row = Activator.CreateInstance(stat);
                        Set(row, "Kind", kind);
                        foreach (var label in new[] { "Name", "Value", "Difference" })
                            Set(row, label, ChildOf<TMPro.TextMeshProUGUI>(popup));
                        ((IList)Get(popup, rows)).Add(row);
                    }
            });
            // The orb upgrade popup (the glyph upgrade's and the transmutation's); the tutorial's elements:
            // the next level's price and the upgrade button.
            Popup<QLGlyphUpgradePopupBehaviour>(PopupType.GlyphUpgrade, popup =>
            {
                TutorialElement((Component)Get(popup, "_nextLevelUpgradePrice"), TutorialElementType.OrbUpgradeCostArea);
                TutorialElement((Component)Get(popup, "_buttonNormal"), TutorialElementType.OrbUpgradePopupUpgradeButton, popup.UpgradeNormal);
            });
            // The forge's hub: its craft button, the tutorial's element, opens the crafting screen.
            Panel<QLForgeMainPanelBehaviour>(SceneSwitcher.GameplayScreen.Forge, forge =>
                TutorialElement((Component)Get(Get(forge, "_craftButton"), "_button"), TutorialElementType.CraftButton, forge.GoToCraft));
            // The crafting screen: its tab, list (a scroll, its content in its viewport) and craft slot prefabs
            // and the four tokens' labels; a craft slot's continue button is the tutorial's element, keyed by
            // its craft.
            Panel<CraftChallengesMainPanelBehaviour>(SceneSwitcher.GameplayScreen.ForgeCraft, panel =>
            {
                Set(panel, "_tabPrefab", Template<ChallengeCraftTabBehaviour>().gameObject);
                Set(panel, "_listPrefab", Template<ScrollRectEx>(list =>
                {
                    list.viewport = ChildOf<RectTransform>(list);
                    list.content = ChildOf<RectTransform>(list.viewport);
                }).gameObject);
                Set(panel, "_slotPrefab", Template<ChallengeCraftSlotBehaviour>(slot => Set(slot, "_tutorialElement",
                    TutorialElement((Component)Get(slot, "_continueButton"), TutorialElementType.ChallengeCraftButton, slot.OnClickContinueButton))).gameObject);
                Set(panel, "_txtTokens", ChildrenOf<TMPro.TextMeshProUGUI>(panel, 4));
            });
            // A craft's details: its six item slots (an icon per equip slot and per orb stat each) and its
            // requirement row prefab; the tutorial's elements: the result's place, the requirements' and the
            // slots' areas, the first slot's button (a plain button: choosing its item ends the step) and the
            // craft button.
            Panel<SubChallengeCraftPanelBehaviour>(SceneSwitcher.GameplayScreen.SubCraftChallengeDetails, panel =>
            {
                var slots = ChildrenOf<ChallengeCraftRequirementSlot>((Component)Get(panel, "_slotsRect"), 6);
                foreach (var slot in slots)
                {
                    Set(slot, "_listOfSlotIcons", ObjectsOf(slot, 9));
                    Set(slot, "_statTypes", ObjectsOf(slot, 4));
                }
                Set(panel, "_craftSlots", slots);
                Set(panel, "_requirementPrefab", Template<SubChallengeCraftRequirementBehaviour>().gameObject);
                TutorialElement((Component)Get(panel, "_singleIconContainer"), TutorialElementType.SubChallengeCraftResultContainer);
                TutorialElement((Component)Get(panel, "_requirementParent"), TutorialElementType.SubChallengeCraftRequirements);
                TutorialElement((Component)Get(panel, "_slotsRect"), TutorialElementType.SubChallengeCraftSlots);
                TutorialElement(ChildOf<Button>(slots[0]), TutorialElementType.SubChallengeCraftFirstSlot, slots[0].OnClickButton);
                TutorialElement((Component)Get(panel, "_craftButton"), TutorialElementType.SubChallengeCraftButton, panel.OnClickCraftButton);
            });
            // The filtered inventory (a craft slot's choice of item): its filtered list, its icons in rows in
            // its scroll view, whose scroll view and top bar (the filter switches and the sorter) are the
            // tutorial's elements.
            Popup<QLFilteredInventoryPopupBehaviour>(PopupType.HeroInventoryWithFilter, popup =>
            {
                var list = ChildOf<QLFilteredSelectionListBehaviour>(popup);
                Set(popup, "_selectionListBehaviour", list);
                var view = (ScrollRect)Get(list, "_scrollView");
                Set(list, "_scrollViewRectTransform", view.GetComponent<RectTransform>());
                LoopList(view, (QLLoopGrid)Get(list, "_grid"));
                TutorialElement(view, TutorialElementType.FilteredHeroInventoryScrollView);
                var bar = ChildOf<RectTransform>(list);
                foreach (var part in new[] { "_onOffFilterSwitch", "_filterSwitch", "_sorter" })
                    ((Component)Get(list, part)).transform.SetParent(bar, false);
                TutorialElement(bar, TutorialElementType.FilteredHeroInventoryTopBar);
            });
            // The boost popup's four stat rows (health, attack, defence, magic).
            Popup<QLItemBoostPopupBehaviour>(PopupType.ItemBoost, popup => StatRows(popup, 4));
            // Another hero's profile popup: its stats panel's four rows, and in its slots' container a
            // gear slot per equip slot a hero wears (head, chest, hands, legs, ring, amulet, main hand,
            // off hand, talisman); its pages, his collections' among them, and the heroes' comparison.
            Popup<QLHeroProfilePopupBehaviour>(PopupType.HeroProfile, popup =>
            {
                StatRows((QLHeroProfileStatsPanel)Get(popup, "_statsObject"), 4);
                var worn = new[] { GearItem.EquipSlot.Head, GearItem.EquipSlot.Chest, GearItem.EquipSlot.Hands, GearItem.EquipSlot.Legs, GearItem.EquipSlot.Ring,
                    GearItem.EquipSlot.Amulet, GearItem.EquipSlot.MainHand, GearItem.EquipSlot.OffHand, GearItem.EquipSlot.Talisman };
                var slots = ChildrenOf<QLHeroProfileItemBehaviour>((Component)Get(popup, "_gearSlotsContainer"), worn.Length).ToArray();
                for (var i = 0; i < slots.Length; i++)
                    slots[i].EquipSlot = worn[i];
                Set(popup, "_gearSlots", slots);
                ProfileCollections(popup);
            });
            Collections();
        }

        /// <summary>
        /// An index page's panel of gear (the nine slots) or orbs (the three stats): its scroll pages
        /// through the tabs' markers (its content, in its viewport, as wide as its tabs), its snap on it; its bottom menu, paged by a snap of its own,
        /// holds a button per tab with its label and its hover, whose "BadgeNew" holds the tab's
        /// badge; and a title per tab (art).
        /// </summary>
        private static QLGearIndexPanelBehaviour IndexPanel(GameObject page, ItemsIndexType type, int tabs)
        {
            var index = ChildOf<QLGearIndexPanelBehaviour>(page.transform);
            Set(index, "_indexType", type);
            var scroll = (ScrollRect)Get(index, "_scroll");
            var markers = (RectTransform)Get(index, "_itemsMarkersParent");
            scroll.viewport = ChildOf<RectTransform>(scroll);
            markers.SetParent(scroll.viewport, false);
            scroll.content = markers;
            markers.sizeDelta = new Vector2(tabs * scroll.viewport.rect.width, markers.sizeDelta.y);
            Set(index, "_snap", scroll.gameObject.AddComponent<ScrollRectSnap>());
            var menu = ChildOf<ScrollRect>(index);
            menu.content = ChildOf<RectTransform>(menu);
            Set(index, "_bottomMenuSnap", menu.gameObject.AddComponent<ScrollRectSnap>());
            var buttons = ChildrenOf<Button>(menu.content, tabs);
            var hovers = new List<Image>();
            foreach (var button in buttons)
            {
                ChildOf<TMPro.TextMeshProUGUI>(button);
                hovers.Add(ChildOf<Image>(button));
                ChildOf<RectTransform>(hovers[hovers.Count - 1]).name = "BadgeNew";
            }
            Set(index, "_buttons", buttons.ToArray());
            Set(index, "_menuHovers", hovers);
            Set(index, "_tabImages", new Sprite[tabs]);
            return index;
        }

        /// <summary>
        /// The rows a layout gives a script's empty lists of labels and objects (a popup's four stat
        /// rows: health, attack, defence, magic): blank children, as many as the layout has; a row
        /// holding a script of the game is a blank prefab of its own, its references filled.
        /// </summary>
        private static void StatRows(Component script, int count)
        {
            for (var t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() != typeof(List<>)
                        || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        continue;
                    var element = f.FieldType.GetGenericArguments()[0];
                    var list = (IList)f.GetValue(script);
                    if (!typeof(Component).IsAssignableFrom(element) && element != typeof(GameObject) || list == null || list.Count > 0)
                        continue;
                    for (var i = 0; i < count; i++)
                    {
                        var row = element.Assembly == script.GetType().Assembly ? Prefabs.Create(element) : new GameObject();
                        row.name = f.Name + i;
                        row.transform.SetParent(script.transform, false);
                        row.SetActive(true);
                        list.Add(element == typeof(GameObject) ? (object)row : row.GetComponent(element) ?? row.AddComponent(element));
                    }
                }
        }
    }
}

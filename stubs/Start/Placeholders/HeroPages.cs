// Part of the start program: the placeholders of the hero screen's pages of orbs, items, parts and
// pets (the hero screen itself is in Heroes.cs), each its tab's target, with its tab's button, and the
// use popup of the items page's usable items.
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
        /// <summary>
        /// The hero screen's pages of orbs, items, parts and pets, and their buttons in its tab menu, each
        /// calling its page's switch. The pets' page and its button show only while the screen shows pets.
        /// </summary>
        private static void HeroPages(QLMainHeroPanelBehaviour panel, Dictionary<QLMainHeroPanelBehaviour.HeroPanelTabs, GameObject> pages)
        {
            var menu = (Component)Get(panel, "_tabMenu");
            pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs] = OrbsPage(panel).gameObject;
            Click(ChildOf<QLButtonLoader>(menu), panel.SwitchToOrbs);
            pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Items] = ItemsPage(panel).gameObject;
            Click(ChildOf<QLButtonLoader>(menu), panel.SwitchToItems);
            pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Schemes] = PartsPage(panel);
            Click(ChildOf<QLButtonLoader>(menu), panel.SwitchToSchemes);
            var pets = PetsPage(panel);
            pages[QLMainHeroPanelBehaviour.HeroPanelTabs.Pets] = pets.gameObject;
            var petsButton = ChildOf<QLButtonLoader>(menu);
            Click(petsButton, panel.SwitchToPets);
            Set(panel, "_petsTabObjects", new[] { pets.gameObject, petsButton.gameObject });
        }

        /// <summary>
        /// The use popup of a usable item, which a tap on the items page opens: its buy, open, close, plus
        /// and minus buttons, each wired to its handler.
        /// </summary>
        private static void UsableItemPopup()
        {
            Popup<QLUsableItemBuyPopup>(PopupType.BuyUsableItem, popup =>
            {
                foreach (var (button, click) in new (string, UnityEngine.Events.UnityAction)[] { ("_buyButon", popup.OnClickBuy), ("_openButton", popup.OnClickOpen),
                    ("_closeButton", popup.OnClickClose), ("_plusButton", popup.OnClickPlus), ("_minusButton", popup.OnClickMinus) })
                    Click((Component)Get(popup, button), click);
            });
        }

        /// <summary>
        /// An inventory page of the hero screen, as the gear page: on the screen's snap, its grid that
        /// many slots wide in its scroll view, its slot template a wide slot of that kind.
        /// </summary>
        private static QLInventoryPanelBehaviour InventoryPage(QLMainHeroPanelBehaviour panel, Transform parent, InventoryType type,
            QLInventoryPanelBehaviour.SlotType slotType, QLInventorySlotWide slot, int columns)
        {
            var page = ChildOf<QLInventoryPanelBehaviour>(parent);
            Set(page, "_type", type);
            UnityEngine.Object.DestroyImmediate(((Component)Get(page, "_mainBehaviour")).gameObject);
            Set(page, "_mainBehaviour", panel);
            UnityEngine.Object.DestroyImmediate(((Component)Get(page, "_horizontalSnap")).gameObject);
            Set(page, "_horizontalSnap", Get(panel, "_contentSnap"));
            Set(page, "_slotType", slotType);
            Set(page, "_slotTemplate", slot.gameObject);
            Set(Get(page, "_grid"), "_columns", columns);
            LoopList((Component)Get(page, "_verticalView"), (QLLoopGrid)Get(page, "_grid"));
            return page;
        }

        /// <summary>
        /// A wide slot of the inventory pages, of its kind (Item, Scheme, Glyph): its open button uses the
        /// item (a usable's action, a part's merge, an orb's details); its icon's tap selects the item.
        /// </summary>
        private static QLInventorySlotWide WideSlot(string kind)
        {
            return Template<QLInventorySlotWide>(slot =>
            {
                Set(slot, "_slotType", Enum.Parse(typeof(QLInventorySlotWide).GetNestedType("SlotType", BindingFlags.NonPublic), kind));
                Click((Component)Get(slot, "_buttonOpen"), slot.ItemAction);
            });
        }

        /// <summary>
        /// The orbs page: a row per orb, its slot's icon (art) of the equip slot the orb is docked in, one
        /// per slot an orb docks into (head, chest, hands, legs, main hand, off hand, amulet, ring,
        /// talisman); a worn orb's row enhances and upgrades it.
        /// </summary>
        private static QLInventoryPanelBehaviour OrbsPage(QLMainHeroPanelBehaviour panel)
        {
            var slot = WideSlot("Glyph");
            Set(slot, "_allSlotIcons", new List<Sprite>(new Sprite[9]));
            Click((Component)Get(slot, "_buttonBoost"), slot.EnhanceGlyph);
            Click((Component)Get(slot, "_buttonUpgrade"), slot.UpgradeGlyph);
            return InventoryPage(panel, panel.transform, InventoryType.Glyphs, QLInventoryPanelBehaviour.SlotType.Orb, slot, 1);
        }

        /// <summary>The items page: a row per usable item, without an orb's buttons.</summary>
        private static QLInventoryPanelBehaviour ItemsPage(QLMainHeroPanelBehaviour panel)
        {
            return InventoryPage(panel, panel.transform, InventoryType.Items, QLInventoryPanelBehaviour.SlotType.WideIcon, RowWithoutOrbButtons(WideSlot("Item")), 1);
        }

        /// <summary>A row of items or parts: it has no enhance and upgrade buttons, an orb's.</summary>
        private static QLInventorySlotWide RowWithoutOrbButtons(QLInventorySlotWide slot)
        {
            foreach (var field in new[] { "_buttonBoost", "_buttonUpgrade" })
            {
                UnityEngine.Object.DestroyImmediate(((Component)Get(slot, field)).gameObject);
                Set(slot, field, null);
            }
            return slot;
        }

        /// <summary>
        /// The parts page: it holds the screen's old parts view (an inventory page, a row per part) and
        /// its new one, of which the screen shows one. The new view: its grid four parts wide in a scroll
        /// view, a tab per equip slot after the tab of all parts (a button and its active mark each), its
        /// slot prefab.
        /// </summary>
        private static GameObject PartsPage(QLMainHeroPanelBehaviour panel)
        {
            var page = ChildOf<RectTransform>(panel);
            var old = InventoryPage(panel, page, InventoryType.Schemes, QLInventoryPanelBehaviour.SlotType.WideIcon, RowWithoutOrbButtons(WideSlot("Scheme")), 1);
            var parts = ChildOf<QLNewPartsInventoryPanelBehaviour>(page);
            Set(Get(parts, "_grid"), "_columns", 4);
            LoopList(ChildOf<ScrollRect>(parts), (QLLoopGrid)Get(parts, "_grid"));
            Set(parts, "_slotPrefab", Template<NewPartsInventoryPanelSlot>());
            var menu = (Component)Get(parts, "_tabMenu");
            var tabs = (IList)Get(menu, "_setups");
            for (var id = 0; id <= 9; id++)
            {
                var tab = Activator.CreateInstance(tabs.GetType().GetGenericArguments()[0]);
                Set(tab, "Id", id);
                Set(tab, "Button", ChildOf<Button>(menu));
                Set(tab, "IsActive", ChildOf<SwitchBehaviour>(menu));
                tabs.Add(tab);
            }
            foreach (var (field, view) in new[] { ("_oldParts", old.gameObject), ("_newParts", parts.gameObject) })
            {
                UnityEngine.Object.DestroyImmediate((GameObject)Get(panel, field));
                Set(panel, field, view);
            }
            return page.gameObject;
        }

        /// <summary>
        /// The pets page: its grid four pets wide in a scroll view and its slot prefab, the three pets of
        /// the chosen setup (first, second, third pet) and a button per setup (four).
        /// </summary>
        private static QLPetsInventoryBehaviour PetsPage(QLMainHeroPanelBehaviour panel)
        {
            var pets = ChildOf<QLPetsInventoryBehaviour>(panel);
            Set(Get(pets, "_gridWithPets"), "_columns", 4);
            LoopList(ChildOf<ScrollRect>(pets), (QLLoopGrid)Get(pets, "_gridWithPets"));
            Set(pets, "_inventoryPetSlotPrefab", Template<QLInventoryPetSlotBehaviour>());
            var worn = ChildrenOf<QLEquippedPetSlotBehaviour>(pets, 3);
            for (var i = 0; i < worn.Count; i++)
                Set(worn[i], "_petKind", i + 1);
            Set(pets, "_equipedEquippedPets", worn.ToArray());
            var setups = ChildrenOf<QLInventoryPetTabButtonBehaviour>(pets, 4);
            for (var i = 0; i < setups.Count; i++)
                Set(setups[i], "_configNo", i + 1);
            Set(pets, "_configButtons", setups.ToArray());
            return pets;
        }
    }
}

// Part of the start program: the placeholders of the hero's collections (the collection pages of the
// hero screen, the collections screen and another hero's profile, the slot upgrade and choose-gear
// popups).
using System.Collections.Generic;
using System.Linq;
using Questland;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Placeholders
    {
        private static void Collections()
        {
            // The collections screen: the first collection's page.
            Panel<QLCollectionsPanelBehaviour>(SceneSwitcher.GameplayScreen.Collections, page => CollectionPage(page, CollectionsType.Collection1));
            // The slot upgrade popup: its stat icons (health, attack, defence, magic; art).
            Popup<QLCollectionSlotUpgradePopupBehaviour>(PopupType.CollectionSlotUpgrade, popup => Set(popup, "_statIcons", new Sprite[4]));
            // The choose-gear popup: its top bar's stat icons (magic, health, attack, defence; art), and
            // the stats frame that its top bar and its list put on their item icons.
            Popup<QLCollectionChooseItemPopupBehaviour>(PopupType.CollectionChooseGear, popup =>
            {
                var bar = Get(popup, "_topBar");
                Set(bar, "_statIcons", new Sprite[4]);
                Set(bar, "_statsFrame", StatsFrame());
                Set(Get(popup, "_selectionListBehaviour"), "_statsFrame", StatsFrame());
            });
        }

        /// <summary>
        /// A collection's page on the hero screen, on the screen's snap, with its tab's button in the
        /// screen's tab menu.
        /// </summary>
        private static GameObject HeroCollectionPage(QLMainHeroPanelBehaviour panel, CollectionsType type, UnityAction switchTo)
        {
            var page = ChildOf<QLCollectionsPanelBehaviour>(panel);
            Object.DestroyImmediate(((Component)Get(page, "_horizontalSnap")).gameObject);
            Set(page, "_horizontalSnap", Get(panel, "_contentSnap"));
            Click(ChildOf<QLButtonLoader>((Component)Get(panel, "_tabMenu")), switchTo);
            return CollectionPage(page, type).gameObject;
        }

        /// <summary>
        /// A collection's page (the hero's own, or another hero's in his profile) of its collection:
        /// in its container its ten slots, each splitting its parts into layers of their own, with its
        /// stat icons (health, attack, defence, magic; art). The hero's own page holds its bonus sets'
        /// dropdown, saved closed: a set's row holds its item's bonus rows, and the currency's icon sits
        /// in a holder of its own, which the upgrade popup lifts. Another hero's page holds its switch
        /// comparing his collection's stats with the hero's, and that comparison.
        /// </summary>
        private static T CollectionPage<T>(T page, CollectionsType type) where T : Component
        {
            Set(page, "_collectionType", type);
            var container = ((GameObject)Get(page, "_collectionContainer")).transform;
            var slots = (List<QLCollectionSlot>)Get(page, "_slots");
            for (var i = 0; i < 10; i++)
            {
                var slot = ChildOf<QLCollectionSlot>(container);
                slot.gameObject.AddComponent<QLHierarchySplitter>();
                Set(slot, "_statIcons", new Sprite[4]);
                slots.Add(slot);
            }
            if (page is QLCollectionsPanelBehaviour own)
            {
                ((GameObject)Get(own, "_bonusSets")).SetActive(false);
                Set(own, "_bonusSlotTemplate", Template<QLCollectionBonusSetBehaviour>(set =>
                    Set(set, "_effectPrefab", Template<QLEffectRequiredItemSlotBehaviour>().gameObject)).gameObject);
                ((Component)Get(own, "_currencyIcon")).transform.SetParent(ChildOf<RectTransform>(own), false);
            }
            else
            {
                Set(Get(page, "_compareSwitchSpawner"), "_prefabToSpawn", Template<SwitchBehaviour>(s => s.gameObject.AddComponent<Button>()).gameObject);
                Set(Get(page, "_collectionComparasionSpawner"), "_prefabToSpawn", Template<CollectionComparasion>().gameObject);
            }
            return page;
        }

        /// <summary>
        /// Another hero's profile: its paging scroll (the snap on it, its content in its viewport, as
        /// wide as its pages) holds the hero's page (his stats and gear slots) and his two collections'
        /// pages; a menu button per page, with its blink (its icon masking the shine). The heroes'
        /// comparison, made on its first use, holds its bars' scales and each hero's side (the hero's
        /// on the left) with its scale's half and full marks' labels, its health, attack, defence and
        /// magic bars, and his equipped slots, one per equip slot a hero wears (head, chest, hands,
        /// legs, ring, amulet, main hand, off hand, talisman), as on the hero screen: each its own
        /// rect, with no button, whose tap reaches the icon it spawns.
        /// </summary>
        private static void ProfileCollections(QLHeroProfilePopupBehaviour popup)
        {
            var scroll = ((Component)Get(popup, "_horizontalSnap")).GetComponent<ScrollRect>();
            scroll.viewport = ChildOf<RectTransform>(scroll);
            scroll.content = ChildOf<RectTransform>(scroll.viewport);
            scroll.content.sizeDelta = new Vector2(3 * scroll.viewport.rect.width, scroll.content.sizeDelta.y);
            var hero = ChildOf<RectTransform>(scroll.content);
            ((Component)Get(popup, "_statsObject")).transform.SetParent(hero, false);
            ((Component)Get(popup, "_gearSlotsContainer")).transform.SetParent(hero, false);
            Set(popup, "_collections", new[] {
                CollectionPage(ChildOf<QLHeroProfileCollectionPanelBehaviour>(scroll.content), CollectionsType.Collection1),
                CollectionPage(ChildOf<QLHeroProfileCollectionPanelBehaviour>(scroll.content), CollectionsType.Collection2) });
            var buttons = (List<Button>)Get(popup, "_menuButtons");
            var blinks = (List<QLBlinkAndBump>)Get(popup, "_blinkAndBumpObjects");
            foreach (var handler in new UnityAction[] { popup.OnClickHero, popup.OnClickCollectionOne, popup.OnClickCollectionTwo })
            {
                var button = ChildOf<Button>(popup);
                Click(button, handler);
                buttons.Add(button);
                var blink = ChildOf<QLBlinkAndBump>(button);
                ((Component)Get(blink, "_iconImage")).gameObject.AddComponent<Mask>();
                blinks.Add(blink);
            }
            var compare = (QLHeroComparePopupBehaviour)Get(popup, "_comparePopupPrefab");
            Set(compare, "_possibleScales", StatScales());
            var left = (QLHeroComparisonSingleCharacterBehaviour)Get(compare, "_leftProfileBehaviour");
            Set(left, "_isLeftSlot", true);
            var worn = new[] { GearItem.EquipSlot.Head, GearItem.EquipSlot.Chest, GearItem.EquipSlot.Hands, GearItem.EquipSlot.Legs, GearItem.EquipSlot.Ring,
                GearItem.EquipSlot.Amulet, GearItem.EquipSlot.MainHand, GearItem.EquipSlot.OffHand, GearItem.EquipSlot.Talisman };
            var sides = new[] { left, (QLHeroComparisonSingleCharacterBehaviour)Get(compare, "_rightProfileBehaviour") };
            Set(compare, "_halfScales", sides.Select(side => ChildOf<TMPro.TextMeshProUGUI>(side)).ToArray());
            Set(compare, "_maxScales", sides.Select(side => ChildOf<TMPro.TextMeshProUGUI>(side)).ToArray());
            foreach (var side in sides)
            {
                Set(side, "_statBars", ChildrenOf<QLHeroSingleStatBarBehaviour>(side, 4));
                var slots = ChildrenOf<QLEquippedItemBehaviour>(side, worn.Length);
                for (var i = 0; i < slots.Count; i++)
                    slots[i].EquipSlot = worn[i];
                Set(side, "_itemSlots", slots);
            }
        }

        /// <summary>The stats frame on an item icon: its stat icons (magic, health, attack, defence; art).</summary>
        private static GameObject StatsFrame()
        {
            return Template<QLItemIconStatsFrame>(frame => Set(frame, "_statIcons", new Sprite[4])).gameObject;
        }
    }
}

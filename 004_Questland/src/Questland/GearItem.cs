/*
 * Wraps one inventory item's ItemData and reads its ItemTemplateData lazily through TemplateData,
 * which nearly every property, stat formula and predicate depends on. Stats are built in layers:
 * the base stat plus a per-level increment, scaled by the boost modifier, plus reforge stats,
 * multiplied by active combined-effect percentages, plus collection stats; GetStatByOrigin splits
 * the same layers back out. CompareTo chains per-mode comparers, each returning zero to pass a tie
 * to the next, and CompareSlot reads a static slot-order table that the static constructor builds.
 * Upgrade changes the level and currency locally before sending its request, while Enhance only
 * sends one; both report completion through a callback. Static factories build bare items from a
 * template ID and an amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Newtonsoft.Json;
using UnityEngine;

namespace Questland
{
    public partial class GearItem : DataObject<ItemData>, IItemModel, IEquatable<GearItem>
    {
        /// <summary>
        /// Slot numbers 0 to 22 index the SlotSortOrder table, so a slot's position in this list
        /// matters; None is the only negative value and has no entry in that table.
        /// </summary>
        public enum EquipSlot
        {
            Unknown,
            Head,
            Chest,
            Hands,
            Legs,
            Ring,
            Amulet,
            MainHand,
            OffHand,
            Pet,
            Talisman,
            Potion,
            Glyphs,
            Lockbox,
            Usable,
            Valuable,
            Giftbox,
            ExactShard,
            BarberShop,
            GuildBanner,
            PetOne,
            PetTwo,
            PetThree,
            /// <summary>
            /// Sizes SlotSortOrder in the static constructor; a slot added after PetThree needs
            /// this raised, or CompareSlot reads past the array.
            /// </summary>
            COUNT = 23,
            /// <summary>No slot at all (an empty bonus slot); unlike Unknown, it is never an item's slot.</summary>
            None = -1,
            /// <summary>The orb slot under its item-template name (12).</summary>
            Orb = Glyphs,
            /// <summary>The item templates store the three battle slots 20 to 22 as talents.</summary>
            TalentOne = PetOne,
            TalentTwo = PetTwo,
            TalentThree = PetThree,
        }

        /// <summary>
        /// Where an item is equipped: None means unequipped, Hero the hero's own gear, and the
        /// three collection places map one to one onto CollectionsType in
        /// GetEquipedOnCollectionType.
        /// </summary>
        public enum EquipedPlace
        {
            None,
            Hero,
            Collection1,
            Collection2,
            Collection3
        }

        /// <summary>
        /// Numeric order is rarity order: CompareQuality subtracts the raw values and
        /// GetQualityColorIndex subtracts one from them, so inserting a member in the middle shifts
        /// both.
        /// </summary>
        public enum ItemQuality
        {
            Unknown,
            Common,
            Uncommon,
            Rare,
            Epic,
            Legendary,
            LegendaryPlus,
            Artifact,
            ArtifactPlus,
            Relic,
            RelicPlus,
            /// <summary>No quality asked for or known.</summary>
            None = Unknown,
            Invalid = Unknown
        }

        /// <summary>
        /// Any value other than Unknown makes IsUsable true, and the three whole chest keys are
        /// linked to their part effects through KeyCombineEffectResult.
        /// </summary>
        public enum ItemEffect
        {
            Unknown,
            BronzeChestKey,
            SilverChestKey,
            GoldenChestKey,
            TrainingPill,
            MeditationCandle,
            SpinToken,
            ExtractPowder,
            Identify,
            AddEnergy,
            LockBoxKey,
            BronzeChestKeyPart,
            SilverChestKeyPart,
            GoldenChestKeyPart,
            ShardWeapon,
            ShardArmor,
            ShardTrinket,
            BankPoint,
            RenewTokenLesser,
            RenewTokenSuperior,
            Material,
            CollectionSeal,
            ItemExperience,
            BarterShopCurrency,
            AddStamina,
            LeagueFight,
            ReforgeCurrency,
            OrbEnhanceHealth,
            OrbEnhanceDamage,
            OrbEnhanceDefence,
            BattleEventBoss,
            BattleEvent,
            BattleEventLocations,
            BattleEventRanking,
            BattleEventShop,
            GuildCurrency,
            BattleEventMultiplierToken
        }

        public enum ItemGroup
        {
            Unknown,
            Wearable,
            Orb,
            Part,
            Usable,
            UsableGiftboxLockbox,
            None = Unknown
        }

        /// <summary>
        /// Unknown doubles as None; GetBestStat skips it and SortOrbIndex places it last.
        /// </summary>
        public enum StatType
        {
            Unknown,
            Attack,
            Defence,
            Health,
            Magic,
            None = Unknown
        }

        public enum BannerPart
        {
            Unknown,
            Shape,
            ShapeColor1,
            ShapeColor2,
            Crown,
            Symbol,
            SymbolColor,
        }

        public bool IsPreviouable = true;
        
        /// <summary>
        /// Evolve levels run from 0 up to this value; IsMaxPetEvolveLevelReached and
        /// GetPetEvolveDataForEvolveLevel both stop at it.
        /// </summary>
        private const int MAX_PET_EVOLVE_LEVEL = 3;
        /// <summary>
        /// Caps how many levels CalculateItemUpgradeData may add in one go unless upgradeToMax is
        /// set: from level 5 the loop stops at 15.
        /// </summary>
        private const int MAX_UPGRADE_LEVEL_DIFFERENCE = 10;

        /// <summary>
        /// Holds the running result of the tie-break chain in CompareTo; it is rewritten on every
        /// call, so its value means nothing between calls.
        /// </summary>
        private int _compareResult;

        /// <summary>
        /// Indexed by (int)EquipSlot, it gives each slot its position in SortSlots, or 1024 for
        /// slots not listed there so they sort after every listed slot.
        /// </summary>
        private static readonly int[] SlotSortOrder;
        
        /// <summary>
        /// One cached stat for the stat sorts, not keyed by StatType: once filled it is returned
        /// for whichever type is asked, so a sort by another stat needs ClearCashedStatValue first.
        /// </summary>
        private float? _cashedStatValue;

        /// <summary>
        /// Button captions for slots whose action differs from plain use; GetActionNameBySlot falls
        /// back to B_USE for every slot not listed.
        /// </summary>
        private static readonly Dictionary<EquipSlot, LexiconTags> SlotToActionName = new Dictionary<EquipSlot, LexiconTags>
        {
            { EquipSlot.Lockbox, LexiconTags.B_BUTTON_OPEN},
            { EquipSlot.Giftbox, LexiconTags.B_BUTTON_OPEN},
            { EquipSlot.ExactShard,LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE}
        };

        /// <summary>
        /// Shards and key parts are merged rather than used; GetActionNameByEffect returns B_USE
        /// for every other effect.
        /// </summary>
        private static readonly Dictionary<ItemEffect, LexiconTags> EffectToActionName = new Dictionary<ItemEffect, LexiconTags>
        {
            {ItemEffect.BronzeChestKeyPart, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
            {ItemEffect.SilverChestKeyPart, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
            {ItemEffect.GoldenChestKeyPart, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
            {ItemEffect.ShardArmor, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
            {ItemEffect.ShardTrinket, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
            {ItemEffect.ShardWeapon, LexiconTags.B_INVENTORY_BUTTON_TITLE_MERGE},
        };

        /// <summary>
        /// Maps each whole chest key effect to the part effect that combines into it;
        /// GetCombineEffectResult returns Unknown for anything else.
        /// </summary>
        private static readonly Dictionary<ItemEffect, ItemEffect> KeyCombineEffectResult = new Dictionary<ItemEffect, ItemEffect>
        {
            {ItemEffect.BronzeChestKey, ItemEffect.BronzeChestKeyPart},
            {ItemEffect.SilverChestKey, ItemEffect.SilverChestKeyPart},
            {ItemEffect.GoldenChestKey, ItemEffect.GoldenChestKeyPart},
        };

        /// <summary>
        /// Order of slot icons; GetSlotIconOrder looks up the DockOwner here, so an orb docked on
        /// MainHand gets index 4.
        /// </summary>
        private static readonly List<EquipSlot> SlotIconsOrder = new List<EquipSlot>
        {
            EquipSlot.Head,
            EquipSlot.Chest,
            EquipSlot.Hands,
            EquipSlot.Legs,
            EquipSlot.MainHand,
            EquipSlot.OffHand,
            EquipSlot.Amulet,
            EquipSlot.Ring,
            EquipSlot.Talisman
        };

        /// <summary>
        /// Inventory slot order, MainHand first and Unknown last. The static constructor turns it
        /// into SlotSortOrder, and GetSortValueBySlot reads it directly.
        /// </summary>
        private static readonly List<EquipSlot> SortSlots = new List<EquipSlot>
        {
            EquipSlot.MainHand,
            EquipSlot.Head,
            EquipSlot.Chest,
            EquipSlot.Hands,
            EquipSlot.OffHand,
            EquipSlot.Legs,
            EquipSlot.Ring,
            EquipSlot.Amulet,
            EquipSlot.Pet,
            EquipSlot.Talisman,
            EquipSlot.Usable,
            EquipSlot.Potion,
            EquipSlot.Lockbox,
            EquipSlot.Giftbox,
            EquipSlot.Valuable,
            EquipSlot.Unknown
        };

        /// <summary>
        /// Slots IsForgeItem accepts: the nine combat gear slots, without Pet, consumables or orbs.
        /// </summary>
        private static readonly List<EquipSlot> ForgeUpgradeSlots = new List<EquipSlot>
        {
            EquipSlot.MainHand,
            EquipSlot.Head,
            EquipSlot.Chest,
            EquipSlot.Hands,
            EquipSlot.OffHand,
            EquipSlot.Legs,
            EquipSlot.Ring,
            EquipSlot.Amulet,
            EquipSlot.Talisman
        };

        /// <summary>
        /// Qualities in ascending rarity; GetColorIndexFromQuality returns the index here, so
        /// Common is 0 and RelicPlus is 9.
        /// </summary>
        private static readonly List<ItemQuality> SortQuality = new List<ItemQuality>
        {
            GearItem.ItemQuality.Common,
            GearItem.ItemQuality.Uncommon,
            GearItem.ItemQuality.Rare,
            GearItem.ItemQuality.Epic,
            GearItem.ItemQuality.Legendary,
            GearItem.ItemQuality.LegendaryPlus,
            GearItem.ItemQuality.Artifact,
            GearItem.ItemQuality.ArtifactPlus,
            GearItem.ItemQuality.Relic,
            GearItem.ItemQuality.RelicPlus
        };

        /// <summary>
        /// Builds the slot lookup once when the type loads. Example: MainHand (7) is at index 0 of
        /// SortSlots, so SlotSortOrder[7] is 0; Head (1) gets 1; Glyphs (12), absent from
        /// SortSlots, gets 1024.
        /// </summary>
        static GearItem()
        {
            SlotSortOrder = new int[(int)EquipSlot.COUNT];
            for (int i = 0; i < SlotSortOrder.Length; i++)
            {
                var value = (EquipSlot)i;
                // The value for unlisted slots, far above Unknown's position of 15, so they sort
                // after every listed slot.
                int index = 1024;
                if (SortSlots.Contains(value))
                {
                    index = SortSlots.IndexOf(value);
                }

                SlotSortOrder[i] = index;
            }
        }
        
        /// <summary>
        /// Runs a fixed list of comparers for the sort mode and moves to the next only while the
        /// result is still zero; a negative result puts this item first. Every mode but FromServer
        /// ends with CompareTemplateID, so distinct templates never tie, and an unhandled sort type
        /// returns 0 and leaves the order unchanged. The other item is cast with as and is expected
        /// to be a GearItem.
        /// </summary>
        public int CompareTo(IItemModel item, InventorySort sortType)
        {
            var other = item as GearItem;
            switch (sortType)
            {
                // Price mode: higher sell price first, then higher quality, then higher template
                // ID.
                case InventorySort.Price:
                    _compareResult = ComparePrice(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Potential mode: higher rounded total potential first; parts compare through the
                // items they combine into.
                case InventorySort.Potential:
                    _compareResult = ComparePotential(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Level mode: higher level first; orb type and enhance level only decide between
                // two orbs, other pairs pass straight to quality.
                case InventorySort.Level:
                    _compareResult = CompareLevel(other);
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Rarity mode: quality, then slot order, then shard stack size, which only matters
                // between two exact shards.
                case InventorySort.Rarity:
                    _compareResult = CompareQuality(other);
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Type mode: position in SortSlots first, so weapons lead and unlisted slots such
                // as orbs come last.
                case InventorySort.Type:
                    _compareResult = CompareSlot(other);
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // PartsType mode: parts are grouped by the slot of the item they combine into,
                // then by its potential; other pairs use plain slot order.
                case InventorySort.PartsType:
                    _compareResult = ComparePartSlot(other);
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // EnhanceLevel mode: enhance level only decides between two orbs, so other pairs
                // fall to slot order.
                case InventorySort.EnhanceLevel:
                    _compareResult = CompareEnhanceLevel(other);
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // LowestLevelFirst mode: ascending level, the reverse of Level mode; the remaining
                // tie-breaks match Level mode.
                case InventorySort.LowestLevelFirst:
                    _compareResult = CompareLevelOpposite(other);
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Amount mode: smaller stored amounts first.
                case InventorySort.Amount:
                    _compareResult = CompareAmount(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // PartsAmount mode: parts by amount and combined potential, anything else by
                // stored amount.
                case InventorySort.PartsAmount:
                    _compareResult = ComparePartsAmount(other);
                    _compareResult = _compareResult == 0 ? CompareAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // Boost mode: higher boost first; any pair with an orb on either side ties on
                // boost and goes on to quality.
                case InventorySort.Boost:
                    _compareResult = CompareBoost(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;

                // EnhancePopup mode: quality leads, then enhance level between orbs, then boost.
                case InventorySort.EnhancePopup:
                    _compareResult = CompareQuality(other);
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareBoost(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                // FromServer mode: template SortingOrder ascending, then quality only, so equal
                // items can tie.
                case InventorySort.FromServer:
                    _compareResult = CompareSortingOrder(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    return _compareResult;
                // Stat modes read GetCashedStatValue, so the cache must hold the stat being sorted
                // before the sort starts.
                case InventorySort.StatHealth:
                    _compareResult = CompareHealthStat(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                case InventorySort.StatAttack:
                    _compareResult = CompareAttackStat(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                case InventorySort.StatDefence:
                    _compareResult = CompareDefenceStat(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                case InventorySort.StatMagic:
                    _compareResult = CompareMagicStat(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;
                
                // BattleEventMultiplier mode: items with an active, higher multiplier first;
                // inactive items count as 0.
                case InventorySort.BattleEventMultiplier:
                    _compareResult = CompareEventMultiplier(other);
                    _compareResult = _compareResult == 0 ? CompareQuality(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareSlot(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? ComparePartAmount(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareOrbType(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareEnhanceLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareLevel(other) : _compareResult;
                    _compareResult = _compareResult == 0 ? CompareTemplateID(other) : _compareResult;
                    return _compareResult;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Higher multiplier first; values within the AlmostEquals tolerance tie, and an item whose
        /// multiplier is not active counts as 0.
        /// </summary>
        int CompareEventMultiplier(GearItem other)
        {
            float otherValue = other.GetBattleEventMultiplier();
            float myValue = GetBattleEventMultiplier();

            if (myValue.AlmostEquals(otherValue))
            {
                return 0;
            }
            
            return otherValue.CompareTo(myValue);
        }

        /// <summary>
        /// Two parts ask their combined items to compare; otherwise the rounded TotalPotential
        /// values are compared, higher first: 150 against 140 gives 140 − 150 = −10, so the 150
        /// item leads.
        /// </summary>
        int ComparePotential(GearItem other)
        {
            if (IsPart && other.IsPart)
            {
                return GMath.Round(ShardCombineItemData.ComparePotential(other.ShardCombineItemData));
            }
            return GMath.Round(other.TotalPotential) - GMath.Round(TotalPotential);
        }

        /// <summary>
        /// Ascending template SortingOrder: the lower number comes first.
        /// </summary>
        int CompareSortingOrder(GearItem other)
        {
            return TemplateData.SortingOrder - other.TemplateData.SortingOrder;
        }

        /// <summary>
        /// A pair with an orb on either side ties; otherwise higher BoostLevel first.
        /// </summary>
        int CompareBoost(GearItem other)
        {
            if (TemplateData.Slot == EquipSlot.Glyphs || other.TemplateData.Slot == EquipSlot.Glyphs)
            {
                return 0;
            }

            return other.BoostLevel - BoostLevel;
        }

        /// <summary>
        /// Only two orbs are ordered here, by SortOrbIndex: defence, then attack, then health, then
        /// anything else; every other pair ties.
        /// </summary>
        int CompareOrbType(GearItem other)
        {
            if (TemplateData.Slot != EquipSlot.Glyphs || other.TemplateData.Slot != EquipSlot.Glyphs)
            {
                return 0;
            }

            return SortOrbIndex(GetOrbType()) - SortOrbIndex(other.GetOrbType());
        }

        /// <summary>
        /// Magic and Unknown share the last position, 3.
        /// </summary>
        private static int SortOrbIndex(StatType stat)
        {
            switch (stat)
            {
                case StatType.Defence:
                    return 0;
                
                case StatType.Attack:
                    return 1;
                
                case StatType.Health:
                    return 2;
                
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Only two exact shards compare, larger stored amount first; every other pair ties.
        /// </summary>
        int ComparePartAmount(GearItem other)
        {
            if (TemplateData.Slot != EquipSlot.ExactShard || other.TemplateData.Slot != EquipSlot.ExactShard)
            {
                return 0;
            }

            return other.Data.Amount - Data.Amount;
        }

        /// <summary>
        /// Two parts compare through their combined items. Otherwise the uint difference is cast to
        /// int: other 5 minus this 7 wraps to 4294967294, which casts to −2, so the higher template
        /// ID still comes first.
        /// </summary>
        int CompareTemplateID(GearItem other)
        {
            if (IsPart && other.IsPart)
            {
                return ShardCombineItemData.CompareTemplateID(other.ShardCombineItemData);
            }
            return (int)(other.Data.TemplateID - Data.TemplateID);
        }
        
        /// <summary>
        /// Enhance level descending, only between two orbs; every other pair ties.
        /// </summary>
        int CompareEnhanceLevel(GearItem other)
        {
            if (TemplateData.Slot != EquipSlot.Glyphs || other.TemplateData.Slot != EquipSlot.Glyphs)
            {
                return 0;
            }
            return other.Data.EnhanceLevel - Data.EnhanceLevel;
        }

        /// <summary>
        /// Higher sell price first.
        /// </summary>
        int ComparePrice(GearItem other)
        {
            return other.SellPrice - SellPrice;
        }

        /// <summary>
        /// Two parts compare the quality of their combined items; otherwise higher quality first,
        /// e.g. an Epic (4) item against Rare (3) gives 3 − 4 = −1, so the Epic leads.
        /// </summary>
        int CompareQuality(GearItem other)
        {
            if (IsPart && other.IsPart)
            {
                return ShardCombineItemData.CompareQuality(other.ShardCombineItemData);
            }
            return (int)other.TemplateData.Quality - (int)TemplateData.Quality;
        }

        int CompareLevel(GearItem other)
        {
            return other.Data.Level - Data.Level;
        }

        /// <summary>
        /// Ascending level: the lower level comes first, unlike CompareLevel.
        /// </summary>
        int CompareLevelOpposite(GearItem other)
        {
            return Data.Level - other.Data.Level;
        }

        /// <summary>
        /// Ascending stored amount, unlike most comparers here; it reads Data.Amount, not the
        /// clamped Amount property.
        /// </summary>
        int CompareAmount(GearItem other)
        {
            return Data.Amount - other.Data.Amount;
        }

        /// <summary>
        /// For two parts, amount outweighs potential: each side scores Amount*1000 plus the
        /// combined item's potential, ascending. Example: 3 parts with potential 120 score 3120, 2
        /// parts with potential 900 score 2900, so the 2-part stack comes first. Any other pair
        /// falls back to CompareAmount.
        /// </summary>
        int ComparePartsAmount(GearItem other)
        {
            if (!IsPart || !other.IsPart)
            {
                return CompareAmount(other);
            }

            return (Amount * 1000 + ShardCombineItemData.Potential) - (other.Amount * 1000 + other.ShardCombineItemData.Potential);
        }
        
        /// <summary>
        /// Ascending position in SortSlots through SlotSortOrder; slots not listed there all tie at
        /// 1024.
        /// </summary>
        int CompareSlot(GearItem other)
        {
            return SlotSortOrder[(int)TemplateData.Slot] - SlotSortOrder[(int)other.TemplateData.Slot];
        }

        /// <summary>
        /// Two parts are ordered by the combined item's slot ascending, then its potential
        /// descending, folded into one number. Example: both combine into MainHand (order 0) with
        /// potentials 300 here and 200 there: 0 + 200 − (0 + 300) = −100, so the higher potential
        /// comes first. Other pairs fall back to CompareSlot.
        /// </summary>
        int ComparePartSlot(GearItem other)
        {
            if (!IsPart || !other.IsPart)
            {
                return CompareSlot(other);
            }

            return SlotSortOrder[(int)ShardCombineItemData.TemplateData.Slot] * 1000 + other.ShardCombineItemData.Potential - (SlotSortOrder[(int)other.ShardCombineItemData.TemplateData.Slot] * 1000 + ShardCombineItemData.Potential);
        }

        /// <summary>
        /// Higher health first; the float difference is truncated to int, so items less than 1
        /// apart tie.
        /// </summary>
        int CompareHealthStat(GearItem other)
        {
            return (int)(other.GetCashedStatValue(StatType.Health) - GetCashedStatValue(StatType.Health));
        }

        /// <summary>
        /// Same pattern as CompareHealthStat for attack, truncated the same way.
        /// </summary>
        int CompareAttackStat(GearItem other)
        {
            return (int)(other.GetCashedStatValue(StatType.Attack) - GetCashedStatValue(StatType.Attack));
        }

        int CompareDefenceStat(GearItem other)
        {
            return (int)(other.GetCashedStatValue(StatType.Defence) - GetCashedStatValue(StatType.Defence));
        }

        int CompareMagicStat(GearItem other)
        {
            return (int)(other.GetCashedStatValue(StatType.Magic) - GetCashedStatValue(StatType.Magic));
        }

        /// <summary>
        /// Fills the cache on the first call: orbs use GetOrbStat and ignore the type, parts use
        /// the combined item's base-level stat or 0 when there is none, other items GetStat at base
        /// level. Later calls return the stored number whatever type they pass until
        /// ClearCashedStatValue runs.
        /// </summary>
        float GetCashedStatValue(StatType type)
        {
            if (_cashedStatValue == null)
            {
                _cashedStatValue = IsOrb ? GetOrbStat() : (IsPart ? ((ShardCombineItem != null) ? ShardCombineItem.GetStat(type, true, false) : 0f) : GetStat(type, true, false));
            }

            return _cashedStatValue.Value;
        }

        /// <summary>
        /// Empties the cache so the next stat comparison recomputes it for the type it asks.
        /// </summary>
        public void ClearCashedStatValue()
        {
            _cashedStatValue = null;
        }

        /// <summary>
        /// Combines the same four members that Equals compares, so equal items hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + ID.GetHashCode();
            hash = (hash * 7) + TemplateID.GetHashCode();
            hash = (hash * 7) + Origin.GetHashCode();
            hash = (hash * 7) + Owner.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            GearItem gearItem = obj as GearItem;
            return gearItem != null && Equals(gearItem);
        }

        /// <summary>
        /// Identity is ID, origin, owner and template together: two items with the same ID but
        /// different origins are distinct.
        /// </summary>
        public bool Equals(GearItem item)
        {
            return item != null && ID == item.ID && Origin == item.Origin && Owner == item.Owner && TemplateID == item.TemplateID;
        }

        private ItemTemplateData _templateData;

        /// <summary>
        /// A forced template wins. Otherwise the cached template is looked up again from
        /// Data.TemplateID whenever it is missing or no longer Valid, so a changed template ID is
        /// picked up only on such a refresh.
        /// </summary>
        public ItemTemplateData TemplateData => _forcedTemplateData != null ? _forcedTemplateData : (_templateData == null || !_templateData.Valid) ? (_templateData = GameMaster.World.ItemTemplates.GetTemplateData(Data.TemplateID)) : _templateData;
        /// <summary>
        /// Null when no template is found.
        /// </summary>
        public ItemTemplateData.BannerInfo BannerInfo => TemplateData != null ? TemplateData.Banner : null;

        /// <summary>
        /// When set, replaces the looked-up template for every property of this class that reads
        /// TemplateData.
        /// </summary>
        private ItemTemplateData _forcedTemplateData;
        
        /// <summary>
        /// Passing null returns the item to the looked-up template.
        /// </summary>
        public void SetForcedTemplate(ItemTemplateData data)
        {
            // even if _forcedTemplateData == _templateData it should set
            _forcedTemplateData = data;
        }
        
        public double UpdateTimestamp => Data.UpdateTimestamp;

        /// <summary>
        /// With TemplateIDAsID set, the template ID stands in as the item ID, which also changes
        /// Equals, GetHashCode and the seen-state key used by IsNew and MarkSeen.
        /// </summary>
        public long ID => TemplateIDAsID ? TemplateID : Data.Id;

        public bool TemplateIDAsID { get; set; }

        public uint TemplateID => Data.TemplateID;

        public long UserID => Data.UserID;

        /// <summary>
        /// Warns and returns an empty string rather than null when the template is missing or has
        /// no name.
        /// </summary>
        public string Name
        {
            get
            {
                if (TemplateData == null)
                {
                    GLog.Warning("TemplateData is null");
                    return string.Empty;
                }

                return TemplateData.Name ?? string.Empty;
            }
        }

        public string Description => TemplateData.Description;

        /// <summary>
        /// Exact shards are the parts; they are never wearable, since ExactShard falls outside the
        /// wearable slots.
        /// </summary>
        public bool IsPart => Slot == EquipSlot.ExactShard;

        public bool IsOrb => Slot == EquipSlot.Glyphs;
        
        public bool IsGiftbox => Slot == EquipSlot.Giftbox;

        public bool IsValuable => TemplateData.IsValuable;

        public bool IsGift => TemplateData.IsGift;
        
        public int Level => Data.Level;

        /// <summary>A talent's level is its item level.</summary>
        public int TalentLevel => Level;

        public uint WearableSetID => TemplateData.WearableSetID;

        public int BoostLevel => Data.BoostLevel;

        public int UpgradePoints => Data.UpgradePoints;

        public EquipSlot Slot => TemplateData.Slot;

        public ItemEffect Effect => TemplateData.Effect;

        public int RequiredAmount => TemplateData.EffectRequiredAmount;

        public ItemOrigin Origin => Data.Origin;

        public Currency BuyPrice => new Currency(TemplateData.BuyPriceBasic, TemplateData.BuyPricePremium);

        public EquipedPlace EquippedOn => Data.EquippedOn;

        public ItemQuality Quality => TemplateData.Quality;

        public int EffectValue => TemplateData.EffectValue;

        /// <summary>
        /// DockOwner is an EquipSlot, so docked means a stored slot value above Unknown.
        /// </summary>
        public bool IsDocked => Data.DockOwner > 0;

        public EquipSlot DockOwner => Data.DockOwner;

        public int RequiredLevel => TemplateData.RequiredLevel;

        public int EnhanceLevel => Data.EnhanceLevel;

        public int PartsRequiredCount => TemplateData.PartsRequiredCount;

        public int ContainingGold => TemplateData.PreviewGold;

        public int ContainingPremium => TemplateData.PreviewPremium;

        public int Owner => Data.Owner;

        public int SortingOrder => TemplateData.SortingOrder;

        public int EventID => TemplateData.EventID;

        /// <summary>
        /// Each read calls Create on the template's combined-item data rather than reusing an
        /// earlier result.
        /// </summary>
        public GearItem ShardCombineItem => DataObject<ItemData>.Create<GearItem>(TemplateData.PartsCombinedItem);

        private GearItem ShardCombineItemData => ShardCombineItem;

        /// <summary>
        /// Null when the template has no combined item.
        /// </summary>
        public uint? ShardCombineItemTemplateID => TemplateData.PartsCombinedItem == null ? null : (uint?)TemplateData.PartsCombinedItem.TemplateID;
        
        public int UpgradeCurrencyLoaded => Data.UpgradeCurrencyLoaded;

        /// <summary>
        /// Example: Potential 100, BoostLevel 2 and ItemStrongerPerBoostLevel 0.05 give 10.
        /// </summary>
        public float BoostPotential => Potential * BoostLevel * GameMaster.World.Config.ItemStrongerPerBoostLevel;

        /// <summary>
        /// Example: Potential 100, EnhanceLevel 3 and OrbStrongerPerEnhanceLevel 0.1 give 30.
        /// </summary>
        public float EnhancePotential => Potential * EnhanceLevel * GameMaster.World.Config.OrbStrongerPerEnhanceLevel;

        public bool GuaranteedRewards => TemplateData.GuaranteedRewards;

        public bool IsHiddenInOrbList => TemplateData.IsHiddenInOrbList;

        public bool IsUniversalKey => TemplateData.IsUniversalKey;

        public int CollectionSlot => Data.CollectionSlot;

        public int UniversalKeyRollerID => TemplateData.UniversalKeyRollerID;

        public int IndexPoints => TemplateData.IndexPoints;

        public bool IsFeatureItemSlotPlaceholder { get; set; }

        public DropRatesData DropRates => TemplateData.DropRates;

        public int PetEvolveLevel => Data.PetEvolveLevel;

        /// <summary>
        /// The battle stars the hero must own before a talent of this template can be used.
        /// </summary>
        public int TalentRequiredStars => TemplateData.Talent != null ? TemplateData.Talent.RequiredStars : 0;

        public List<int> PetSkillsLevel => Data.PetSkillLevels;

        /// <summary>
        /// Seen state is kept per ID in GameplaySettings, so items sharing an ID share it.
        /// </summary>
        public bool IsNew()
        {
            return !GameplaySettings.IsItemSeen(ID);
        }

        public void MarkSeen()
        {
            GameplaySettings.MarkItemSeen(ID);
        }

        /// <summary>
        /// Marks each ID both in GameplaySettings and in the world item store, whereas the instance
        /// MarkSeen only updates GameplaySettings.
        /// </summary>
        public static void MarkSeen(IEnumerable<long> ids)
        {
            foreach (long id in ids)
            {
                GameplaySettings.MarkItemSeen(id);
                GameMaster.World.Items.MarkGearAndOrbSeen(id);
            }
        }

        /// <summary>
        /// Wearables always report 1, with a warning when the stored amount is higher; other items
        /// return the stored amount unchanged.
        /// </summary>
        public int Amount
        {
            get
            {
                if (IsWearable())
                {
                    if (Data.Amount > 1)
                    {
                        GLog.Warning("Wearable amount is bigger than 1",
                            "item Amount :" + Data.Amount,
                            "item template:" + TemplateID,
                            "hero id: " + GameMaster.Hero.ID);
                        return 1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return Data.Amount;
            }
        }

        /// <summary>
        /// Set by CloneItemWithAmount to the aggregated total, which for wearables can exceed
        /// Amount.
        /// </summary>
        public int FakeAmount { get; set; }

        /// <summary>
        /// Item-shop items multiply the template prices by Amount; an active ShopSale with a
        /// positive modifier then cuts those prices by that fraction, never below 0. Example: basic
        /// 100 with Amount 3 gives 300, and a 0.25 sale gives 225. Items of other origins keep the
        /// single template price and get no discount.
        /// </summary>
        public Currency ShopBuyPrice
        {
            get
            {
                int buyPriceBasic = TemplateData.BuyPriceBasic;
                int buyPricePremium = TemplateData.BuyPricePremium;

                if (Origin == ItemOrigin.ItemShop)
                {
                    buyPriceBasic *= Amount;
                    buyPricePremium *= Amount;
                }

                SubEvent shopSale = GameMaster.World.EventNew.GetSubEventByType(SubeventType.ShopSale);
                if (shopSale == null || !shopSale.IsActive())
                {
                    return new Currency(buyPriceBasic, buyPricePremium);
                }

                float modifierValue = shopSale.ModifierValue;
                if (modifierValue > 0 && Origin == ItemOrigin.ItemShop)
                {
                    buyPriceBasic = Mathf.Max(0, (GMath.Round(buyPriceBasic * (1f - modifierValue))));
                    buyPricePremium = Mathf.Max(0, (GMath.Round(buyPricePremium * (1f - modifierValue))));
                }

                return new Currency(buyPriceBasic, buyPricePremium);
            }
        }

        /// <summary>
        /// A passive counts only when it has both a name and a description.
        /// </summary>
        public bool HasPassive => !string.IsNullOrEmpty(PassiveSkill.Name) && !string.IsNullOrEmpty(PassiveSkill.Description);

        /// <summary>
        /// Rounded up: BuyPriceBasic 101 with SellRatio 0.5 gives 50.5, then 51.
        /// </summary>
        public int SellPrice => (int)Mathf.Ceil(TemplateData.BuyPriceBasic * GameMaster.World.Config.SellRatio);

        /// <summary>
        /// Parts return the combined item's Potential alone. Others add enhance and boost shares to
        /// Potential: 100 with EnhanceLevel 2 at 0.1 and BoostLevel 1 at 0.05 gives 100 + 20 + 5 =
        /// 125.
        /// </summary>
        public float TotalPotential
        {
            get
            {
                if (IsPart)
                {
                    return ShardCombineItem != null ? ShardCombineItem.Potential : 0;
                }
                
                GameConfig config = GameMaster.World.Config;
                int basePotential = Potential;
                return basePotential + basePotential * EnhanceLevel * config.OrbStrongerPerEnhanceLevel + basePotential * BoostLevel * config.ItemStrongerPerBoostLevel;
            }
        }

        /// <summary>
        /// Potential and StatIncrement both sum the per-level increments, not the base stats;
        /// StatBaseValue sums the base stats.
        /// </summary>
        public int Potential => TemplateData.StatIncements.StatsSum;
        
        public int StatBaseValue => TemplateData.Stats.StatsSum;

        public int StatIncrement => TemplateData.StatIncements.StatsSum;

        /// <summary>
        /// Builds preview items from the template's pairs; returns an empty list, not null, when
        /// there are none, and skips any entry holding fewer than two numbers.
        /// </summary>
        public List<GearItem> GetItems()
        {
            var items = new List<GearItem>();
            if (TemplateData.PreviewItems == null || TemplateData.PreviewItems.Count <= 0)
            {
                return items;
            }

            for (int i=0, count = TemplateData.PreviewItems.Count; i<count; ++i)
            {
                if (TemplateData.PreviewItems[i].Count < 2)
                {
                    continue;
                }

                // IMPORTANT data in PreviewItems is saved as " previewed item template id, previewed item amount " 
                uint itemTplID  = TemplateData.PreviewItems[i][0];
                int itemAmount = (int)TemplateData.PreviewItems[i][1];
                items.Add(CreateItem(itemTplID, itemAmount));
            }

            return items;
        }

        public int GraphicsID => TemplateData.GraphicsID;
        /// <summary>
        /// Pets take their icon from PetEvolveIconGraphics, clamped to the last entry: evolve level
        /// 3 with two entries uses index 1. An empty list warns and falls through to the template's
        /// own graphics.
        /// </summary>
        public AssetBundleInfo AssetBundleInfo
        {
            get
            {
                if (this.IsPet())
                {
                    List<int> petEvolveIconGraphicsIds = TemplateData.PetEvolveIconGraphics;
                    int index = Math.Max(0, Math.Min(PetEvolveLevel, petEvolveIconGraphicsIds.Count - 1));
                    if (petEvolveIconGraphicsIds.Count > 0 && petEvolveIconGraphicsIds.Count > index)
                    {
                        return GameMaster.Resources.GetAssetBundleInfo(petEvolveIconGraphicsIds[index]);
                    }
                    else
                    {
                        GLog.Warning("Given graphics for pet evolve do not contains all required evolves");
                    }
                }

                // The non-pet icon is cached and fetched again only when the template's GraphicsID
                // no longer matches it.
                if (_assetBundleInfo == null || _assetBundleInfo.GraphicsId != TemplateData.GraphicsID)
                {
                    _assetBundleInfo = GameMaster.Resources.GetAssetBundleInfo(TemplateData.GraphicsID);
                }
                return _assetBundleInfo;
            }
        }
        public int BundleBodyID => TemplateData.GraphicsBodyID;

        /// <summary>
        /// Reforge points not yet spent on extra stats: 12 points with 8 already in stats leave 4.
        /// </summary>
        public int FreeReforgePoints => Data.ReforgePoints - Data.AdditionalStatsFromReforge.StatsSum;

        public int ReforgePowderToReturn => Data.ReforgePowderToReturn;

        public int ReforgePoints => Data.ReforgePoints;

        /// <summary>
        /// Includes only the stats the template's base stats define above zero, each computed by
        /// GetStat at the item's current level.
        /// </summary>
        public Dictionary<StatType, float> GetAllStats()
        {
            var stats = new Dictionary<StatType, float>();

            var statTypeValues = new StatType[]
            {
                StatType.Attack,
                StatType.Defence,
                StatType.Health,
                StatType.Magic
            };

            for (int i = 0; i < statTypeValues.Length; ++i)
            {
                if (HasStat(statTypeValues[i]))
                {
                    stats[statTypeValues[i]] = GetStat(statTypeValues[i]);
                }
            }

            return stats;
        }

        /// <summary>
        /// Order matters: level, boost and reforge first, then the combined-effect percentage, then
        /// the flat collection stat, then rounding. Example: 200 with a 1.1 bonus and 15 from
        /// collections gives 235. Orbs only log a warning and still go through this formula; their
        /// own stat comes from GetOrbStat.
        /// </summary>
        public float GetStat(StatType type, bool baseLevel = false, bool isCalculatingForCollection = false)
        {
            if (IsOrb)
            {
                Log.Message(MessageType.Warning, "This function can't be used for orbs!");
            }

            float result = CalculateStatWithLevelBoostReforge(type, baseLevel, isCalculatingForCollection);
            result *= GetBonusPercent(type);
            result += GetCollectionOriginStat(type);
            return GMath.Round(result);
        }

        /// <summary>
        /// Base stat plus one increment per level above 1, dropped when baseLevel is set, times the
        /// boost modifier. Example: base 50, increment 5 and level 4 give 65 before the boost.
        /// </summary>
        public float CalculateStatWithLevelBoostReforge(StatType type, bool baseLevel = false, bool isCalculatingForCollection = false)
        {
            float statValue =
                GetBaseStat(type);
            float increment = GetStatIncrement(type);
            float result = statValue + (!baseLevel ? increment * Mathf.Max(0, Data.Level - 1) : 0);

            result *= Equations.ItemBoostModifier(Data.BoostLevel);

            if (IsWearable())
            {
                // Reforge stats are added outside collection use; in collection use, either
                // equipped there or isCalculatingForCollection, only at level 1 or lower.
                if ((!IsEquippedInCollection && !isCalculatingForCollection) || ((IsEquippedInCollection || isCalculatingForCollection) && Level <= 1))
                {
                    result += GetAdditionalStatFromReforge(type);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts at 100 percent and adds ValuePct of each active effect of this type;
        /// ActiveEffects runs parallel to CombinedEffects, and positions without a flag count as
        /// inactive. Two active +10 effects give 1.2.
        /// </summary>
        public float GetBonusPercent(StatType type)
        {
            float result = 100f;

            int count = TemplateData.CombinedEffects.Count;
            for (int i = 0; i < count; i++)
            {
                ItemTemplateData.CombinedEffectData effect = TemplateData.CombinedEffects[i];
                if (effect == null)
                {
                    continue;
                }

                if (i < Data.ActiveEffects.Count && Data.ActiveEffects[i] && effect.EffectType == type)
                {
                    result += effect.ValuePct;
                }
            }

            return result / 100f;
        }

        /// <summary>
        /// The level and boost part of CalculateStatWithLevelBoostReforge at the full level,
        /// without reforge stats.
        /// </summary>
        public float GetBaseStatWithoutReforge(StatType type)
        {
            float statValue = GetBaseStat(type);
            float increment = GetStatIncrement(type);
            float result = statValue + increment * Mathf.Max(0, Data.Level - 1);

            result *= Equations.ItemBoostModifier(Data.BoostLevel);
            return result;
        }

        /// <summary>
        /// Zero for anything that is not wearable.
        /// </summary>
        public int GetAdditionalStatFromReforge(StatType type)
        {
            if (!IsWearable() || IsPart)
            {
                return 0;
            }

            return Data.AdditionalStatsFromReforge.Get(type);
        }

        /// <summary>
        /// Integer formula: base 200, increment 10 and level 3 give 220; GlyphEnhancePerLevel 5 at
        /// EnhanceLevel 2 makes 10 percent, adding 22 for 242.
        /// </summary>
        public int GetOrbStat()
        {
            int enhancePerLevel = GameMaster.World.Config.GlyphEnhancePerLevel;
            int baseStat = StatBaseValue + (StatIncrement * Mathf.Max(0, Level - 1));
            int multiplier = enhancePerLevel * EnhanceLevel;
            baseStat += GMath.Round((float)baseStat * (float)multiplier / 100f);
            return baseStat;
        }

        /// <summary>
        /// False when the template has no base stats; increments alone do not count.
        /// </summary>
        public bool HasStat(StatType type)
        {
            if (TemplateData.Stats == null)
            {
                return false;
            }

            return TemplateData.Stats.Get(type) > 0;
        }

        /// <summary>
        /// Common maps to 0, and Unknown is clamped to 0 as well.
        /// </summary>
        public int GetQualityColorIndex()
        {
            return GetQualityColorIndex(Quality);
        }

        public int GetSortValueByQuality()
        {
            return GetColorIndexFromQuality(Quality);
        }

        /// <summary>
        /// For real qualities this matches GetQualityColorIndex, since SortQuality follows the enum
        /// from Common; Unknown is absent, gives −1 and is clamped to 0.
        /// </summary>
        public static int GetColorIndexFromQuality(ItemQuality quality)
        {
            return Math.Max(0, SortQuality.IndexOf(quality));
        }

        public bool IsForgeItem()
        {
            if (ForgeUpgradeSlots.Contains(Slot))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads DockOwner, not Slot; 0 is returned both for Head and for any slot not listed.
        /// </summary>
        public int GetSlotIconOrder()
        {
            if (SlotIconsOrder.Contains(DockOwner))
            {
                return SlotIconsOrder.IndexOf(DockOwner);
            }

            return 0;
        }

        /// <summary>
        /// Unlisted slots take Unknown's index, 15, the end of the list.
        /// </summary>
        public int GetSortValueBySlot()
        {
            if (SortSlots.Contains(Slot))
            {
                return SortSlots.IndexOf(Slot);
            }

            return SortSlots.IndexOf(EquipSlot.Unknown);
        }

        public int GetSortValueByEquippedSlot()
        {
            return GetSortValueByEquippedSlot(Slot);
        }

        /// <summary>
        /// Values 0 to 9 cover the ten wearable slots; IsWearableSlot relies on every other slot
        /// getting 10.
        /// </summary>
        private static int GetSortValueByEquippedSlot(EquipSlot slot)
        {
            switch (slot)
            {
                case EquipSlot.Head: return 0;
                case EquipSlot.Chest: return 1;
                case EquipSlot.Hands: return 2;
                case EquipSlot.Legs: return 3;
                case EquipSlot.MainHand: return 4;
                case EquipSlot.OffHand: return 5;
                case EquipSlot.Pet: return 6;
                case EquipSlot.Talisman: return 7;
                case EquipSlot.Ring: return 8;
                case EquipSlot.Amulet: return 9;

                default: return 10;
            }
        }

        /// <summary>
        /// Returns "+2" for enhance level 2, and an empty string for 0 or for a non-orb.
        /// </summary>
        public string GetOrbEnhanceLevel()
        {
            if (Slot != EquipSlot.Glyphs)
            {
                Log.Message(MessageType.Warning, "Only orbs can have enhance level");
                return string.Empty;
            }

            return EnhanceLevel <= 0 ? string.Empty : $"+{EnhanceLevel}";
        }

        /// <summary>
        /// Each plus quality shares the star count of its base quality; Unknown warns and gives 0.
        /// </summary>
        public static int StarsCount(ItemQuality quality)
        {
            int result;
            switch (quality)
            {
                case GearItem.ItemQuality.Common:
                    result = 1;
                    break;

                case GearItem.ItemQuality.Uncommon:
                    result = 2;
                    break;

                case GearItem.ItemQuality.Rare:
                    result = 3;
                    break;

                case GearItem.ItemQuality.Epic:
                    result = 4;
                    break;

                case GearItem.ItemQuality.Legendary:
                    result = 5;
                    break;

                case GearItem.ItemQuality.LegendaryPlus:
                    result = 5;
                    break;

                case GearItem.ItemQuality.Artifact:
                    result = 6;
                    break;

                case GearItem.ItemQuality.ArtifactPlus:
                    result = 6;
                    break;

                case GearItem.ItemQuality.Relic:
                    result = 7;
                    break;

                case GearItem.ItemQuality.RelicPlus:
                    result = 7;
                    break;

                default:
                    Log.Message(MessageType.Warning, "no reward info star count for quality: ", quality);
                    result = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Any item with an effect counts as usable, whatever its slot.
        /// </summary>
        public bool IsUsable()
        {
            return Slot == GearItem.EquipSlot.Lockbox ||
                   Slot == GearItem.EquipSlot.Potion ||
                   Slot == GearItem.EquipSlot.Usable ||
                   Slot == GearItem.EquipSlot.Giftbox ||
                   Effect != GearItem.ItemEffect.Unknown;
        }

        public static LexiconTags GetActionNameByEffect(ItemEffect effect)
        {
            return EffectToActionName.ContainsKey(effect) ? EffectToActionName[effect] : LexiconTags.B_USE;
        }

        public static LexiconTags GetActionNameBySlot(EquipSlot slot)
        {
            return SlotToActionName.ContainsKey(slot) ? SlotToActionName[slot] : LexiconTags.B_USE;
        }

        public static ItemEffect GetCombineEffectResult(ItemEffect effect)
        {
            return KeyCombineEffectResult.ContainsKey(effect) ? KeyCombineEffectResult[effect] : ItemEffect.Unknown;
        }

        /// <summary>
        /// Example: Rare (3) gives 2; Unknown gives −1 and is clamped to 0.
        /// </summary>
        public static int GetQualityColorIndex(ItemQuality quality)
        {
            var result = (int)quality - 1;
            return result < 0 ? 0 : result;
        }

        /// <summary>
        /// Clones the data through a JSON round trip, so the new ItemData holds new objects,
        /// carrying only what Newtonsoft serializes. The amount goes both into the data and into
        /// FakeAmount, which matters for wearables whose Amount stays 1. Null in gives null out.
        /// </summary>
        public static GearItem CloneItemWithAmount(GearItem sourceItem, int amount = 1)
        {
            if (sourceItem == null)
            {
                return null;
            }

            var itemData = DeepClone(sourceItem.Data);
            itemData.Amount = amount;
            GearItem item = DataObject<ItemData>.Create<GearItem>(itemData);
            item.FakeAmount = amount;
            return item;
        }

        private static ItemData DeepClone(ItemData obj)
        {
            string json = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<ItemData>(json);
        }

        public InventoryType GetInventoryType()
        {
            return GetInventoryType(TemplateData.Slot);
        }

        /// <summary>
        /// Wearable slots plus Potion and Valuable go to Gear, containers and Usable to Items; Pet
        /// is Gear while the three numbered pet slots are Pets. Any other slot, such as BarberShop
        /// or GuildBanner, logs an error and gives Unknown.
        /// </summary>
        public static InventoryType GetInventoryType(EquipSlot slot)
        {
            switch (slot)
            {
                case EquipSlot.Head:
                case EquipSlot.Chest:
                case EquipSlot.Hands:
                case EquipSlot.Legs:
                case EquipSlot.Ring:
                case EquipSlot.Amulet:
                case EquipSlot.MainHand:
                case EquipSlot.OffHand:
                case EquipSlot.Pet:
                case EquipSlot.Talisman:
                case EquipSlot.Potion:
                case EquipSlot.Valuable:
                    return InventoryType.Gear;

                case EquipSlot.Lockbox:
                case EquipSlot.Usable:
                case EquipSlot.Giftbox:
                    return InventoryType.Items;

                case EquipSlot.Glyphs:
                    return InventoryType.Glyphs;

                case EquipSlot.ExactShard:
                    return InventoryType.Schemes;

                case EquipSlot.PetOne:
                case EquipSlot.PetTwo:
                case EquipSlot.PetThree:
                    return InventoryType.Pets;

                default:
                    Log.Message(MessageType.Error, "unknown item slot to inventory type conversion, slot: " + slot);
                    return InventoryType.Unknown;
            }
        }

        /// <summary>
        /// Only orbs and wearables are checked against free inventory space; every other item can
        /// be collected.
        /// </summary>
        public bool CanBeCollected()
        {
            if (IsOrb && !GameMaster.Hero.Gear.IsAbleToAddToInventory(InventoryType.Glyphs))
            {
                return false;
            }

            if (IsWearable() && !GameMaster.Hero.Gear.IsAbleToAddToInventory(InventoryType.Gear))
            {
                return false;
            }

            return true;
        }

        public bool IsWearable()
        {
            return IsWearableSlot(TemplateData.Slot);
        }

        /// <summary>
        /// Wearable means a value under 10 from GetSortValueByEquippedSlot, so Pet and Talisman
        /// count but the numbered pet slots do not.
        /// </summary>
        public static bool IsWearableSlot(EquipSlot slot)
        {
            return GetSortValueByEquippedSlot(slot) < 10;
        }

        public bool IsGem()
        {
            return TemplateID == GameMaster.World.Config.PremiumTplId;
        }

        public bool IsTopUpPoints()
        {
            return TemplateID == GameMaster.World.Config.TopupPointsTplId;
        }

        public bool IsVipPoints()
        {
            return TemplateID == GameMaster.World.Config.VipPointsTplId;
        }

        private PassiveSkill _passiveSkill;

        /// <summary>
        /// Created from the template on the first read and kept afterwards, even if the template
        /// changes.
        /// </summary>
        public PassiveSkill PassiveSkill => _passiveSkill ?? (_passiveSkill = DataObject<PassiveSkillData>.Create<PassiveSkill>(TemplateData.PassiveSkill));

        public bool IsEquippedInCollection => EquippedOn == EquipedPlace.Collection1 || EquippedOn == EquipedPlace.Collection2 || EquippedOn == EquipedPlace.Collection3;

        public int GetUniversalKeyJumpingChestID => GameMaster.World.Config.Data.Assets.UniversalChestGraphicID;

        /// <summary>
        /// Each check guards the next, so EventMultipliers is read only when the event exists, is
        /// available and not all its modes are finished.
        /// </summary>
        public bool HeveEventBattleMultiplierActive =>  GameMaster.World.BattleEvent != null 
                                                     && GameMaster.World.BattleEvent.IsEventAvailable()
                                                     && GameMaster.World.BattleEvent.HasAllGameModesFinished() == false 
                                                     && GameMaster.World.BattleEvent.EventMultipliers != null 
                                                     && GameMaster.World.BattleEvent.EventMultipliers.IsMultiplied(this);

        /// <summary>
        /// Looked up on each read; null when no part template exists for this item's template.
        /// </summary>
        public uint? ItemPartTemplateId
        {
            get
            {
                ItemTemplate partItemTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(TemplateID);
                if (partItemTemplate == null)
                {
                    return null;
                }

                return partItemTemplate.ID;
            }
        }

        public bool IsMaxPetEvolveLevelReached => PetEvolveLevel >= MAX_PET_EVOLVE_LEVEL;

        private AssetBundleInfo _assetBundleInfo;

        /// <summary>
        /// Wraps each template effect and marks it active from the parallel ActiveEffects flags;
        /// entries for which Create gives null are skipped, so result positions can differ from
        /// template positions.
        /// </summary>
        public List<CombinedEffect> GetCombinedEffects()
        {
            var result = new List<CombinedEffect>();
            int count = TemplateData.CombinedEffects.Count;

            for (int i = 0; i < count; i++)
            {
                CombinedEffect item = DataObject<ItemTemplateData.CombinedEffectData>.Create<CombinedEffect>(TemplateData.CombinedEffects[i]);
                if (item != null)
                {
                    item.IsActive = i < Data.ActiveEffects.Count && Data.ActiveEffects[i];
                    result.Add(item);
                }
            }

            return result;
        }

        public int GetCombinedEffetsCount()
        {
            return TemplateData.CombinedEffects.Count;
        }

        /// <summary>
        /// Counts flags only within the template's effect count; flags beyond it are ignored.
        /// </summary>
        public int GetActiveCombinedEffectsCount()
        {
            int count = TemplateData.CombinedEffects.Count;
            int result = 0;

            for (int i = 0; i < count; i++)
            {
                if (i < Data.ActiveEffects.Count && Data.ActiveEffects[i])
                {
                    result++;
                }
            }

            return result;
        }

        public bool HasCombinedEffects()
        {
            return TemplateData.CombinedEffects.Count > 0;
        }

        /// <summary>
        /// Non-orbs log a warning and give Unknown, which SortOrbIndex places last.
        /// </summary>
        public StatType GetOrbType()
        {
            if (Slot != EquipSlot.Glyphs)
            {
                Log.Message(MessageType.Warning, "Wrong usage of function, this gear is not orb, id : " + ID);
                return StatType.Unknown;
            }

            return TemplateData.Stats.OrbType;
        }

        public UsableItemTargetPlace GetTargetPlace()
        {
            if (!IsUsable() || TemplateData == null)
            {
                return UsableItemTargetPlace.None;
            }

            return TemplateData.UsableItemTargetPlace;
        }

        /// <summary>
        /// Example: hero level 30 allows items up to level 60.
        /// </summary>
        public static int GetMaxLvlOfItem()
        {
            return GameMaster.Hero.Stats.Level * 2;
        }

        public float GetStatIncrement(StatType type)
        {
            return TemplateData.StatIncements.Get(type);
        }

        public float GetBaseStat(StatType type)
        {
            return TemplateData.Stats.Get(type);     
        }

        /// <summary>
        /// Uses the level as given, without the clamp at level 1 that the other formulas apply;
        /// level 1 gives the base stat.
        /// </summary>
        public float GetStatValueOnLevel(int level, StatType stat)
        {
            return GetBaseStat(stat) + GetStatIncrement(stat) * (level - 1);
        }

        /// <summary>
        /// Adds levels one at a time while the running cost fits the player's upgrade currency, the
        /// level stays below GetMaxLvlOfItem and, unless upgradeToMax, within 10 levels of the
        /// current one. Example: level 5, 100 currency, costs 30, 40 and 50 for levels 5, 6 and 7:
        /// after two steps the cost is 70, a third would reach 120, so the result is level 7 for
        /// 70. No currency leaves the level unchanged at cost 0.
        /// </summary>
        public void CalculateItemUpgradeData(out int itemUpgradeCurrencyCost, out int maximalLevel, bool upgradeToMax = false)
        {
            int playerCurrency = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
            if (playerCurrency <= 0)
            {
                maximalLevel = Level;
                itemUpgradeCurrencyCost = 0;
                return;
            }

            maximalLevel = Level;
            int maximalLevelPossible = GetMaxLvlOfItem();
            itemUpgradeCurrencyCost = 0;
            // The loop also ends once the cost equals the player's currency exactly, before asking
            // for another level's price.
            while (maximalLevel < maximalLevelPossible
                   && itemUpgradeCurrencyCost < playerCurrency
                   && (upgradeToMax || (maximalLevel < Level + MAX_UPGRADE_LEVEL_DIFFERENCE)))
            {
                int levelUpgradeCost = Equations.GetNextLevelCost(maximalLevel);
                if (itemUpgradeCurrencyCost + levelUpgradeCost > playerCurrency)
                {
                    break;
                }
                else
                {
                    itemUpgradeCurrencyCost += levelUpgradeCost;
                    maximalLevel += 1;
                }
            }

        }

        /// <summary>
        /// upgradeMode 0 raises one level, 2 goes to the computed maximum without the 10-level cap,
        /// and any other non-zero mode to the computed maximum within it. If one level is
        /// unaffordable it alerts, calls onRequestFinished and stops. Otherwise currency and level
        /// change locally first, animateCallback runs, then the request is sent and
        /// onRequestFinished runs when it returns.
        /// </summary>
        public void Upgrade(int upgradeMode = 0,  Action onRequestFinished = null, Action animateCallback = null)
        {
            int upgradeCost = Equations.GetNextLevelCost(Level);
            var currencyItem = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
            if (currencyItem == null || currencyItem.Amount < upgradeCost)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_NOT_ENOUGH_ITEM_UPGRADE_CURRENCY);
                if (onRequestFinished != null)
                {
                    onRequestFinished();
                }
                return;
            }
            
            int maximalLevel = 0;
            int itemUpgradeCurrencyCost = 0;
            bool isUpgradeToMax = upgradeMode == 2;
            CalculateItemUpgradeData(out itemUpgradeCurrencyCost, out maximalLevel, isUpgradeToMax);

            // Mode 0 pays the price of one level even when more would be affordable.
            int currencyToUpgrade = upgradeMode == 0 ? upgradeCost : itemUpgradeCurrencyCost;

            GameMaster.World.Items.ChangeItemAmount(currencyItem, -currencyToUpgrade);

            if (animateCallback != null)
            {
                animateCallback();
            }
            // The level is set locally before the server answers, so the item shows its new level
            // at once.
            Data.Level = upgradeMode > 0 ? maximalLevel : Level + 1;

            Audio.PlaySound("hero_upgrade_gear");
            var request = new CraftingItemUpgradeRequest(ID, upgradeMode);

            // Step 8 of the initial tutorial is reported with the request only while that tutorial
            // runs and the step is not yet saved.
            const int itemUpgradeTutorialStepIndex = 8;
            if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial)
                && !QLTutorialManager.Instance.IsSaveAbleStepCompleted(TutorialType.Initial, itemUpgradeTutorialStepIndex))
            {
                request.AdditionalParameters = new Dictionary<string, string>
                {
                    { "tutorial_step", Tutorial.Pack(itemUpgradeTutorialStepIndex, TutorialType.Initial, false).ToString()}
                };
            }

            GameMaster.Network.SendRequest(request,
                requestDelegate =>
                {
                    if (onRequestFinished != null)
                    {
                        onRequestFinished();
                    }
                }, false);
        }

        /// <summary>
        /// Checks run in this order: feature flag, wearable, boost limit for the quality, then
        /// another copy of the same template that can be sacrificed, and last, when boosting by
        /// parts is on, a stack of this item's part template.
        /// </summary>
        public bool IsAbleToBeBoosted()
        {
            if (!GameMaster.Flags.IsBoostBadgeEnabled)
            {
                return false;
            }

            if (!IsWearable())
            {
                return false;
            }

            if (BoostLevel >= GameMaster.World.Config.GetBoostLimit(Quality))
            {
                return false;
            }

            List<GearItem> itemsWithTemplateIDs = GameMaster.World.Items.FindItemsByTemplateId(TemplateID);
            for (int i = 0, count = itemsWithTemplateIDs.Count; i < count; i++)
            {
                // The item itself never counts as its own sacrifice.
                if (itemsWithTemplateIDs[i].ID == ID)
                {
                    continue;
                }

                if (itemsWithTemplateIDs[i].IsAbleToSacrificeForBoost())
                {
                    return true;
                }
            }

            if (!GameMaster.Flags.IsBoostingByPartsEnabled)
            {
                return false;
            }

            uint? partsTemplateId = ItemPartTemplateId;
            if (!partsTemplateId.HasValue)
            {
                return false;
            }

            GearItem partItem = GameMaster.World.Items.FindItemByTemplateId(partsTemplateId.Value);
            return partItem != null && partItem.IsAbleToSacrificeForBoost();
        }

        /// <summary>
        /// With parts boosting on, a part stack qualifies once it holds PartsRequiredCount;
        /// anything else must be an unequipped level-1 copy with no boost. A part with the flag off
        /// falls to the second check.
        /// </summary>
        public bool IsAbleToSacrificeForBoost()
        {
            if (IsPart && GameMaster.Flags.IsBoostingByPartsEnabled)
            {
                return Amount >= PartsRequiredCount;
            }
            return Level == 1 && BoostLevel == 0 && EquippedOn == EquipedPlace.None;
        }

        /// <summary>
        /// Only unboosted level-1 items up to Epic quality can be smelted; orbs, parts and usables
        /// never.
        /// </summary>
        public bool IsSmeltAble()
        {
            return Level == 1 && BoostLevel == 0 && Slot != EquipSlot.Glyphs && !IsPart && !IsUsable() && (
                       Quality == ItemQuality.Common ||
                       Quality == ItemQuality.Uncommon ||
                       Quality == ItemQuality.Rare ||
                       Quality == ItemQuality.Epic);
        }

        /// <summary>
        /// Hero-equipped items never qualify, and unequipped ones always do. An item in a
        /// collection qualifies only above level 1, since the boosted clause excludes collections.
        /// </summary>
        public bool IsAbleToDivide()
        {
            bool isEquippedOnCollection = GetEquipedOnCollectionType() != CollectionsType.Unknown;
            bool isEquippedOnHero = EquippedOn == EquipedPlace.Hero;

            return !IsOrb && !IsValuable && !IsUsable() && !IsPart && !isEquippedOnHero &&
            (Level > 1 || EquippedOn == EquipedPlace.None || (!isEquippedOnCollection && BoostLevel > 0));
        }

        /// <summary>
        /// Only unequipped, undocked items whose origin is the hero.
        /// </summary>
        public bool IsCraftable()
        {
            return EquippedOn == EquipedPlace.None && Origin == ItemOrigin.Hero && !IsDocked;
        }

        /// <summary>
        /// Points come from the per-quality list indexed by enhance level; past the end of the
        /// list, or for non-orbs, the result is 0.
        /// </summary>
        public int GetEnhancePoints()
        {
            if (!IsOrb)
            {
                return 0;
            }

            List<int> orbPoints = GameMaster.World.Config.GetGlyphPoints(Quality);
            if (orbPoints == null || EnhanceLevel >= orbPoints.Count)
            {
                return 0;
            }

            return orbPoints[EnhanceLevel];
        }

        public bool IsOrbEnhanceMatarial()
        {
            return Effect == GearItem.ItemEffect.OrbEnhanceDamage ||
                   Effect == GearItem.ItemEffect.OrbEnhanceHealth ||
                   Effect == GearItem.ItemEffect.OrbEnhanceDefence;
        }

        /// <summary>
        /// Sends the component IDs as flattened ID and count pairs in first-seen order: [7, 7, 9]
        /// becomes [7, 2, 9, 1]. Input stays blocked until the response arrives. A null or empty
        /// list returns false and sends nothing; true only means the request was sent.
        /// </summary>
        public bool Enhance(List<long> components, System.Action callback = null)
        {
            if (components == null || components.Count == 0)
            {
                return false;
            }

            var list = new List<long>();
            IEnumerable<IGrouping<long, long>> duplicationsHashSet = components.GroupBy(i => i);
            foreach (var item in duplicationsHashSet)
            {
                list.Add(item.Key);
                list.Add(item.Count());
            }

            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new CraftingEnhanceGlyphRequest(ID, list),
                req =>
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    if (callback != null)
                    {
                        callback();
                    }
                }, false);

            return true;
        }

        /// <summary>
        /// Compares the orb's item level, not its enhance level, with GetMaxLvlOfItem.
        /// </summary>
        public static bool CanOrbBeUpgraded(long id)
        {
            var itemToEnhance = GameMaster.Hero.Gear.GetItem(id);
            if (itemToEnhance == null)
            {
                Log.Message(MessageType.Warning, "Item is null");
                return false;
            }

            return itemToEnhance.Level < GetMaxLvlOfItem();
        }

        public CollectionsType GetEquipedOnCollectionType()
        {
            switch (EquippedOn)
            {
                case EquipedPlace.Collection1:
                    return CollectionsType.Collection1;
                case EquipedPlace.Collection2:
                    return CollectionsType.Collection2;
                case EquipedPlace.Collection3:
                    return CollectionsType.Collection3;
            }

            return CollectionsType.Unknown;
        }

        /// <summary>
        /// Only Gold, Premium and Energy have factories; other reward types warn and give null.
        /// </summary>
        public static GearItem CreateItemFromRewardType(Store.RewardType type, int amount)
        {
            switch (type)
            {
                case Store.RewardType.Gold:
                    return CreateGoldItem(amount);
                case Store.RewardType.Premium:
                    return CreateGemsItem(amount);
                case Store.RewardType.Energy:
                    return CreateEnergyItem(amount);
            }

            Log.Message(MessageType.Warning, "There is no item creation method for this reward type: ", type);
            return null;
        }

        public static GearItem CreateBannerItem(uint templateID)
        {
            return CreateItem(templateID, 1);
        }

        public static GearItem CreateUpgradeCurrencyItemWithAmount(int amount)
        {
            return CreateItem(GameMaster.World.Config.ItemUpgradeCurrencyTplId, amount);
        }

        public static GearItem CreateJourneyItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.ItemJourneyCurrencyTplId, amount);
        }

        public static GearItem CreateGoldItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.GoldTplId, amount);
        }

        public static GearItem CreateGemsItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.PremiumTplId, amount);
        }

        public static GearItem CreateEnergyItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.EnergyTplId, amount);
        }
        
        public static GearItem CreateEnergyStewItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.EnergyStewTplId, amount);
        }

        public static GearItem CreateExperienceItem(int amount)
        {
            return CreateItem(GameMaster.World.Config.ExperienceTplId, amount);
        }

        /// <summary>
        /// The new data carries only template and amount; ID, level and origin keep their defaults.
        /// </summary>
        public static GearItem CreateItem(uint templateID, int amount = 1)
        {
            var itemData = new ItemData { TemplateID = templateID, Amount = amount};
            return DataObject<ItemData>.Create<GearItem>(itemData);
        }

        /// <summary>
        /// Maps Collection1 and Collection2; any other place leaves Unknown, and
        /// PredictCollectionStatValue then returns 0.
        /// </summary>
        public int GetCollectionStatValue(HeroStats stats = null)
        {
            CollectionsType slotConfigType = CollectionsType.Unknown;
            switch (EquippedOn)
            {
                case EquipedPlace.Collection1:
                    slotConfigType = CollectionsType.Collection1;
                    break;
                case EquipedPlace.Collection2:
                    slotConfigType = CollectionsType.Collection2;
                    break;
            }

            return PredictCollectionStatValue(slotConfigType, Data.CollectionSlot, stats);
        }

        /// <summary>
        /// The slot upgrade is a percentage applied to the item's base-level GetStat of the type
        /// the config assigns the slot. Example: 15 percent of a stat of 200 gives 30. Passing
        /// stats predicts for stats other than the current hero's.
        /// </summary>
        public int PredictCollectionStatValue(CollectionsType collectionType, int slotNumber, HeroStats stats = null)
        {
            if (collectionType == CollectionsType.Unknown)
            {
                return 0;
            }

            float slotValue = stats == null
                ? GameMaster.Hero.Stats.GetCollectionSlotUpgrade(collectionType, slotNumber)
                : stats.GetCollectionSlotUpgrade(collectionType, slotNumber);
			slotValue /= 100f;
            StatType type = GameMaster.World.Config.GetCollectionSlotType(collectionType, slotNumber);
            return GMath.Round(slotValue * GetStat(type, true));
        }

        /// <summary>
        /// Same mapping as GetCollectionStatValue; Unknown when the item is not in Collection1 or
        /// Collection2.
        /// </summary>
        public StatType GetCollectionStatType()
        {
            CollectionsType slotConfigType = CollectionsType.Unknown;
            switch (EquippedOn)
            {
                case EquipedPlace.Collection1:
                    slotConfigType = CollectionsType.Collection1;
                    break;
                case EquipedPlace.Collection2:
                    slotConfigType = CollectionsType.Collection2;
                    break;
            }
            
            if (slotConfigType == CollectionsType.Unknown)
            {
                return StatType.Unknown;
            }
            return GameMaster.World.Config.GetCollectionSlotType(slotConfigType, Data.CollectionSlot);
        }

        /// <summary>
        /// Overwrites all four reforge stats with the post-reforge values; a null result only logs
        /// a warning.
        /// </summary>
        public void SaveReforgeResult(ReforgeResult result)
        {
            if (result == null)
            {
                Log.Message(MessageType.Warning, "trying to save reforge result but it is null");
                return;
            }

            Data.AdditionalStatsFromReforge.Attack = result.GetStatAfterReforge(StatType.Attack);
            Data.AdditionalStatsFromReforge.Defense = result.GetStatAfterReforge(StatType.Defence);
            Data.AdditionalStatsFromReforge.Health = result.GetStatAfterReforge(StatType.Health);
            Data.AdditionalStatsFromReforge.Magic = result.GetStatAfterReforge(StatType.Magic);
        }

        public bool IsEquippedAnywhere()
        {
            return !EquippedOn.Equals(EquipedPlace.None);
        }

        /// <summary>
        /// Merges runs of items into clones carrying the run's total amount, copying all other data
        /// from the run's first item. The list is sorted first when comparison is given; a new run
        /// starts only when separator returns true, so with no separator everything merges into
        /// one. Entries that are not GearItem are dropped.
        /// </summary>
        public static ICollection<IItemModel> AggregateWithAmount(ICollection<IItemModel> source, Comparison<IItemModel> comparison = null, Func<IItemModel, IItemModel, bool> separator = null)
        {
            // Fewer than two items return the source collection itself, unsorted and not cloned.
            if (source.Count < 2)
            {
                // no aggregation performed. use source items as is.
                return source;
            }

            var result = new List<IItemModel>();
            var sortedList = source.ToList();

            if (comparison != null)
            {
                sortedList.Sort(comparison);
            }

            GearItem workingItem = null;
            int workingAmount = 0;

            for (int i = 0, count = sortedList.Count; i < count; ++i)
            {
                var currentItem = sortedList[i] as GearItem;
                if (currentItem == null)
                {
                    continue;
                }

                if (workingItem == null)
                {
                    workingItem = currentItem;
                    workingAmount = currentItem.Amount;
                }
                else if (separator != null && separator(workingItem, currentItem))
                {
                    // Closes the current run with its summed amount before the new item opens the
                    // next one.
                    result.Add(CloneItemWithAmount(workingItem, workingAmount));
                    workingItem = currentItem;
                    workingAmount = currentItem.Amount;
                }
                else
                {
                    workingAmount += currentItem.Amount;
                }
            }

            if (workingItem != null)
            {
                result.Add(CloneItemWithAmount(workingItem, workingAmount));
            }

            return result;
        }

        public static ICollection<IItemModel> AggregateWithAmountByTemplateId(ICollection<IItemModel> source)
        {
            // Sorts by template ID, using the same uint-difference cast as CompareTemplateID, and
            // starts a new run at each template change and at every orb or wearable, so those stay
            // one per entry. Example: two stacks of template A and two wearables of template B
            // give A with both amounts summed, then B, then B.
            return AggregateWithAmount(source,
                (a, b) => (int)(a.TemplateID - b.TemplateID),
                (working, current) =>
                {
                    var globalWorking = working as GearItem;
                    var globalCurrent = current as GearItem;
                    return globalWorking != null &&
                            globalCurrent != null &&
                            (globalWorking.TemplateID != globalCurrent.TemplateID ||
                             globalCurrent.IsOrb ||
                             globalCurrent.IsWearable());
                            });
        }

        /// <summary>
        /// Highest of the four stats. With baseStat false it uses GetStat, at base level for
        /// collection items above level 1; with baseStat true the template's base value. Starting
        /// from 0, it never returns a negative.
        /// </summary>
        public float GetBestStat(bool baseStat = false)
        {
            float stat = 0;
            foreach (StatType type in Enum.GetValues(typeof(StatType)))
            {
                if (type == StatType.Unknown)
                {
                    continue;
                }

                float statValue = !baseStat
                    ? GetStat(type, (IsEquippedInCollection && Level > 1))
                    : GetBaseStat(type);

                if (stat < statValue)
                {
                    stat = statValue;
                }
            }

            return stat;
        }

        /// <summary>
        /// Splits a stat into the layers GetStat adds up, for display by origin; unhandled origins
        /// give 0.
        /// </summary>
        public float GetStatByOrigin(StatOriginType barStatOrigin, StatType type)
        {
            switch (barStatOrigin)
            {
                case StatOriginType.Base:
                    return GetBaseStat(type);
                case StatOriginType.Upgrade:
                    return GetUpgradeOriginStat(type);
                case StatOriginType.Reforge:
                    return GetAdditionalStatFromReforge(type);
                case StatOriginType.Bonus:
                    return GetBonusesOriginStat(type);
                case StatOriginType.Collection:
                    return GetCollectionOriginStat(type);
                case StatOriginType.Orbs:
                    return GetOrbsOriginStat(type);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only hero-equipped items get the collection bonus: the current hero's from World.Items,
        /// another user's from HeroProfileItems by UserID.
        /// </summary>
        float GetCollectionOriginStat(StatType type)
        {
            if (EquippedOn == EquipedPlace.Hero && UserID == GameMaster.Hero.ID)
            {
                return GameMaster.World.Items.GetAllCollectionsStat(type);
            }
            
            if(EquippedOn == EquipedPlace.Hero && UserID != GameMaster.Hero.ID)
            {
                return GameMaster.World.HeroProfileItems.GetAllCollectionsStat(type, UserID);
            }

            return 0;
        }

        /// <summary>
        /// Sums GetOrbStat of the glyphs docked on this item's slot whose orb type matches, only
        /// for hero-equipped items.
        /// </summary>
        float GetOrbsOriginStat(StatType type)
        {
            int orbStat = 0;
            if (EquippedOn == EquipedPlace.Hero)
            {
                List<GearItem> hubGlyphs = GameMaster.World.Items.GetDockedGlyphs(Slot);
                for (int i = 0; i < hubGlyphs.Count; i++)
                {
                    GearItem gearItem = hubGlyphs[i];
                    if (gearItem.GetOrbType() == type)
                    {
                        orbStat += hubGlyphs[i].GetOrbStat();
                    }
                }
            }

            return orbStat;
        }

        /// <summary>
        /// The level and boost share above the base: base 50, increment 5, level 4 and a boost
        /// modifier of 1 give 65 − 50 = 15.
        /// </summary>
        float GetUpgradeOriginStat(StatType type)
        {
            float statValue = GetBaseStat(type);
            float increment = GetStatIncrement(type);
            float result = statValue + increment * Mathf.Max(0, Data.Level - 1);
            result *= Equations.ItemBoostModifier(Data.BoostLevel);
            return result - statValue;
        }

        /// <summary>
        /// The extra from combined-effect percentages alone: 200 with a 1.1 bonus gives 20.
        /// </summary>
        float GetBonusesOriginStat(StatType type)
        {
            float statValue = GetBaseStat(type);
            float increment = GetStatIncrement(type);
            float result = statValue + increment * Mathf.Max(0, Data.Level - 1);
            result *= Equations.ItemBoostModifier(Data.BoostLevel);
            result += GetAdditionalStatFromReforge(type);
            float withBonuses = result * GetBonusPercent(type);
            return withBonuses - result;
        }

        /// <summary>
        /// True when any hero-equipped item has a combined effect that requires this item's
        /// template, this item included.
        /// </summary>
        public bool GearGivesBonus()
        {
            var gearSet = GameMaster.World.Items.GetEquippedItems(EquipedPlace.Hero);
            if(gearSet == null)
            {
                return false; 
            }

            foreach (var gear in gearSet)
            {
                List<ItemTemplateData.CombinedEffectData> combinedEffects = gear.TemplateData.CombinedEffects;
                for (int i = 0; i < combinedEffects.Count; i++)
                {
                    List<uint> requiredItems = combinedEffects[i].RequiredItemTemplates;
                    for (int j = 0; j < requiredItems.Count; j++)
                    {
                        if (TemplateID == requiredItems[j])
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums, for each match FindGivenBonuses reports, the equipped item's stat of the effect's
        /// type times the effect's percentage; an effect listing this template twice counts twice.
        /// </summary>
        public float GivenBounusesValue()
        {
            float effectValue = 0f;
            FindGivenBonuses((gear, effect) =>
            {
                StatType type = effect.Type;
                effectValue += gear.CalculateStatWithLevelBoostReforge(type) * effect.Value / 100;
            });

            return effectValue;
        }

        /// <summary>
        /// Rich text with the stat icon, number and short stat name; empty when the orb stat is 0
        /// or less.
        /// </summary>
        public string GetFullOrbStat()
        {
            var stat = GetOrbStat();
            QLTextStatType statType = GetTextStatType();
            return stat > 0 ? $"<size=100%>{QLTextIconGetter.GetStatString(statType, Color.white)}<size=100%> {StringFormatter.StatNumber(stat)} {Lexicon.GetStatShortcut(GetOrbType())}" : string.Empty;
        }

        public string GetTextIcon()
        {
            return QLTextIconGetter.GetStatString(GetTextStatType(), Color.white);
        }

        QLTextStatType GetTextStatType()
        {
            switch(GetOrbType())
            {
                case StatType.Health:
                    return QLTextStatType.Health;
                case StatType.Attack:
                    return QLTextStatType.Attack;
                case StatType.Defence:
                    return QLTextStatType.Defence;
                case StatType.Magic:
                        return QLTextStatType.Magic;
            }
            return QLTextStatType.None;
        }

        /// <summary>
        /// Calls back once for every pairing of hero-equipped item, combined effect and required
        /// item whose template matches this item.
        /// </summary>
        void FindGivenBonuses(Action<GearItem, CombinedEffect> onFoundConnection)
        {
            var gearSet = GameMaster.World.Items.GetEquippedItems(EquipedPlace.Hero);
            if (gearSet == null)
            {
                return;
            }

            foreach (var gear in gearSet)
            {
                List<CombinedEffect> combinedEffects = gear.GetCombinedEffects();
                for (int i = 0; i < combinedEffects.Count; i++)
                {
                    CombinedEffect effect = combinedEffects[i];
                    List<GearItem> requiredItems = effect.RequiredItems;
                    for (int j = 0; j < requiredItems.Count; j++)
                    {
                        GearItem item = requiredItems[j];
                        if (TemplateID == item.TemplateID && onFoundConnection != null)
                        {
                            onFoundConnection(gear, effect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ascending banner Order; a null item or template counts as 0.
        /// </summary>
        public static int SortGuildBanners(GearItem a, GearItem b)
        {
            int sortOrderA = a != null ? a.TemplateData != null ? a.TemplateData.Banner.Order : 0 : 0;
            int sortOrderB = b != null ? b.TemplateData != null ? b.TemplateData.Banner.Order : 0 : 0;

            return sortOrderA.CompareTo(sortOrderB);
        }

        /// <summary>
        /// 0 whenever the multiplier is not active for this item.
        /// </summary>
        public float GetBattleEventMultiplier()
        {
            return HeveEventBattleMultiplierActive
                       ? GameMaster.World.BattleEvent.EventMultipliers.GetMultiplierValue(this)
                       : 0f;
        }
        
        /// <summary>
        /// Only unequipped level-1 wearables of the current hero with no reforge powder to return.
        /// </summary>
        public bool CanSplitToParts()
        {
            return Level <= 1 &&
                   IsWearable() &&
                   !IsEquippedAnywhere() &&
                   ReforgePowderToReturn <= 0 &&
                   UserID == GameMaster.Hero.ID;
        }
        
        /// <summary>
        /// Creates the reward when null before the part lookup, so the caller gets an empty reward
        /// even if no part exists. Amount is PartsRequiredCount times one more than the boost
        /// level: 10 parts at BoostLevel 2 give 30.
        /// </summary>
        public void GeneratePartsReward(ref Reward reward)
        {
            if (reward == null)
            {
                reward = DataObject<RewardData>.Create<Reward>(new RewardData());
            }

            ItemTemplate partItemTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(TemplateID);
            if (partItemTemplate == null)
            {
                GLog.Warning("cannot find part for item", "item template: ", TemplateID);
                return;
            }

            int amount = partItemTemplate.Data.PartsRequiredCount * (BoostLevel + 1);
            GearItem partItem = CreateItem(partItemTemplate.ID, amount);
            reward.AddCustomItem(partItem);
        }

        /// <summary>
        /// One bundle file name per skill that GetPetSkills returns.
        /// </summary>
        public List<string> GetPetSpellPrefabNames()
        {
            List<PetSkill> skills = GetPetSkills();
            var result = new List<string>();

            for (int i = 0; i < skills.Count; i++)
            {
                result.Add(skills[i].GetSkillAnimationBundleInfo().FileName);
            }

            return result;
        }

        /// <summary>
        /// Null for non-pets; skill IDs the world does not know are skipped, so positions can shift
        /// against the template's PetSkills.
        /// </summary>
        public List<PetSkill> GetPetSkills()
        {
            if (!this.IsPet())
            {
                return null;
            }

            List<PetSkill> result = new List<PetSkill>();
            for (int i = 0, count = TemplateData.PetSkills.Count; i < count; i++)
            {
                int skillId = TemplateData.PetSkills[i];
                PetSkill skillForId = GameMaster.World.AbilitiySkills.GetSkill(skillId);

                if (skillForId == null)
                {
                    continue;
                }

                result.Add(skillForId);
            }

            return result;
        }

        public bool IsPet()
        {
            return Slot == EquipSlot.PetOne ||
                   Slot == EquipSlot.PetTwo ||
                   Slot == EquipSlot.PetThree;
        }

        /// <summary>Talents stand in the pet slots (EquipSlot.TalentOne is PetOne).</summary>
        public bool IsTalent()
        {
            return IsPet();
        }

        /// <summary>
        /// 1 to 3 for the numbered pet slots, 0 for anything else.
        /// </summary>
        public int GetPetSlotNumberFromEquipSlot()
        {
            switch(Slot)
            {
                case EquipSlot.PetOne:
                    return 1;
                case EquipSlot.PetTwo:
                    return 2;
                case EquipSlot.PetThree:
                    return 3;     
            }

            return 0;
        }

        /// <summary>
        /// Merged dot counts 1, 2 and 4 select skills 0, 1 and 2; any other count, 3 included,
        /// warns and gives null.
        /// </summary>
        public PetSkill GetPetSkill(int mergedDotsCount)
        {
            int skillIndex = -1;
            switch (mergedDotsCount)
            {
                case 1:
                    skillIndex = 0;
                    break;
                case 2:
                    skillIndex = 1;
                    break;
                case 4:
                    skillIndex = 2;
                    break;
            }

            if (skillIndex < 0)
            {
                GLog.Warning("Unknown merged dots count: ", mergedDotsCount);
                return null;
            }

            List<PetSkill> skills = GetPetSkills();
            if (skills.Count <= skillIndex)
            {
                GLog.Warning("petSkills count is smaller then actual index");
                return null;
            }

            return skills[skillIndex];
        }

        /// <summary>
        /// Fixed English rich-text labels for the first four qualities; Epic shows as champion.
        /// </summary>
        public string GetPetQualityFormattedString()
        {
            switch (Quality)
            {
                case ItemQuality.Common:
                    return "<color=\"blue\">common</color>";

                case ItemQuality.Uncommon:
                    return "<color=\"green\">uncommon</color>";

                case ItemQuality.Rare:
                    return "<color=\"blue\">rare</color>";

                case ItemQuality.Epic:
                    return "<color=\"yellow\">champion</color>";

                default:
                    return "<color=\"yellow\">unknown</color>";
            }
        }

        /// <summary>
        /// Uses the entry for the evolve level, warning and falling back to the last entry when the
        /// list is shorter.
        /// </summary>
        public AssetBundleInfo GetPetBackgroundGraphic()
        {
            if (!this.IsPet())
            {
                return null;
            }

            int index = PetEvolveLevel;
            List<int> backgroundGraphicIds = TemplateData.PetBackgroundGraphicsPerEvolve;
            if (backgroundGraphicIds.Count <= index)
            {
                GLog.Warning("Too small amount of pet background graphics in item template: " + TemplateID);
            }
            index = Math.Min(index, backgroundGraphicIds.Count - 1);
            int id = backgroundGraphicIds[index];
            
            return GameMaster.Resources.GetAssetBundleInfo(id);
        }

        /// <summary>
        /// Same fallback as GetPetBackgroundGraphic, over the animated graphics list.
        /// </summary>
        public AssetBundleInfo GetPetGraphic()
        {
            if (!this.IsPet())
            {
                return null;
            }

            int index = PetEvolveLevel;
            List<int> graphicIds = TemplateData.PetAnimatedGraphicsPerEvolve;
            if (graphicIds.Count <= index)
            {
                GLog.Warning("Too small amount of pet animated graphics in item template: " + TemplateID);
            }
            index = Math.Min(index, graphicIds.Count - 1);
            int id = graphicIds[index];
            
            return GameMaster.Resources.GetAssetBundleInfo(id);
        }

        /// <summary>
        /// The skill's position in the template's PetSkills indexes the stored PetSkillLevels; a
        /// skill missing from the template, or no stored level at that position, gives 0 with a
        /// warning.
        /// </summary>
        public int GetPetSkillLevel(int skillId)
        {
            if (TemplateData == null || !this.IsPet())
            {
                return 0;
            }

            int skillIndex = TemplateData.PetSkills.IndexOf(skillId);
            if (skillIndex < 0)
            {
                GLog.Warning("This pet doesn't contain such a skill",
                            "Searched for skill with id: " + skillId);
                return 0;
            }

            if (PetSkillsLevel.Count <= skillIndex)
            {
                GLog.Warning("Can't find skill level for required skillId in the pet.",
                    "Skill id: " + skillId,
                    "Pet Id: " + TemplateID);
                return 0;
            }

            return PetSkillsLevel[skillIndex];
        }

        /// <summary>
        /// Picks the evolve data by list position PetEvolveLevel + 1, not by its EvolveLevel field;
        /// a required item without an amount gets 0. Null for non-pets, at max evolve level or when
        /// no data exists.
        /// </summary>
        public List<GearItem> GetRequiredItemsForNextPetEvolve()
        {
            if (!this.IsPet() || IsMaxPetEvolveLevelReached)
            {
                return null;
            }

            PetEvolveData evolveData = TemplateData.PetEvolveDatas.Count > PetEvolveLevel + 1 ? TemplateData.PetEvolveDatas[PetEvolveLevel + 1] : null;
            if (evolveData == null || evolveData.RequiredItems == null)
            {
                GLog.Warning("cant' get items list required for evolve");
                return null;
            }

            var result = new List<GearItem>();
            for (int i = 0, count = evolveData.RequiredItems.Count; i < count; i++)
            {
                int reqItemTemplateId = evolveData.RequiredItems[i];
                int reqItemAmount = evolveData.RequiredAmounts.Count > i ? evolveData.RequiredAmounts[i] : 0;

                GearItem item = CreateItem((uint)reqItemTemplateId, reqItemAmount);

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Also 0 at max evolve level, since GetPetEvolveDataForEvolveLevel returns null once the
        /// maximum is reached.
        /// </summary>
        public int GetPetMaxSkillLevel()
        {
            if (!this.IsPet())
            {
                return 0;
            }

            PetEvolveData data = GetPetEvolveDataForEvolveLevel(PetEvolveLevel);
            return data != null ? data.MaxSkillUpgradeLevel : 0;
        }

        public int GetPetMaxSkillLevelOnNextLevel()
        {
            if (!this.IsPet() || IsMaxPetEvolveLevelReached)
            {
                return 0;
            }

            PetEvolveData data = GetPetEvolveDataForEvolveLevel(PetEvolveLevel + 1);
            return data != null ? data.MaxSkillUpgradeLevel : 0;
        }

        /// <summary>
        /// Finds the entry whose EvolveLevel field matches, for levels 0 to 3; null with a warning
        /// when none does.
        /// </summary>
        private PetEvolveData GetPetEvolveDataForEvolveLevel(int lvl)
        {
            if (!this.IsPet() || IsMaxPetEvolveLevelReached)
            {
                return null;
            }

            if (lvl < 0 || lvl > MAX_PET_EVOLVE_LEVEL)
            {
                return null;
            }

            for (int i = 0, count = TemplateData.PetEvolveDatas.Count; i < count; ++i)
            {
                if (TemplateData.PetEvolveDatas[i].EvolveLevel == lvl)
                {
                    return TemplateData.PetEvolveDatas[i];
                }
            }

            GLog.Warning("There is no evolve data for pet with level: " + lvl);
            return null;
        }

        /// <summary>
        /// Rebuilds the item from its template with the tapped amount, then opens one popup:
        /// giftbox first, since giftboxes also count as usable, then usable, then orb, else item
        /// details. A part shows the item it combines into, given the part's origin, with the part
        /// passed alongside.
        /// </summary>
        public static void OnRewardTap(GearItem item, int amount)
        {
            item = CreateItem(item.TemplateID, amount);

            if (item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = item,
                });
                return;
            }

            if (item.IsUsable())
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = item,
                });
                return;
            }

            if (item.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup 
                {
                    Glyph = item,
                    ShowButtons = false
                });
                return;
            }

            GearItem itemToShow = item.IsPart ? item.ShardCombineItem : item;
            if (item.IsPart)
            {
                itemToShow.Data.Origin = item.Origin;
            }

            PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
            {
                Item = itemToShow,
                ItemPart = item.IsPart ? item : null
            });
        }
        
        /// <summary>
        /// Slot-based form of the instance IsPet, for callers holding only an EquipSlot.
        /// </summary>
        public static bool IsPet(EquipSlot slot)
        {
            switch (slot)
            {
                case EquipSlot.PetOne:
                case EquipSlot.PetTwo:
                case EquipSlot.PetThree:
                    return true;
                default:
                    return false;
            }
        }
    }
}

/*
 * Slot requirements for battle-event multiplier slots, extending the craft requirements.
 * Battle-event tokens skip the amount, level, boost, enhance and set checks and pass on type rules
 * of their own.
 */
using Tornelia.Stone;
namespace Questland
{
    public class ModifierSlotRequirements : CraftSlotRequirements
    {
        /// <summary>
        /// Always false, whatever data was parsed.
        /// </summary>
        public override bool IsEmpty
        {
            get { return false; }
        }

        /// <summary>
        /// Items that are not tokens use the base rule. A token passes only when GearOnly is set
        /// and either no quality is required or the required quality equals the token's. The set id
        /// does not change the outcome.
        /// </summary>
        public override bool IsMeetingTypeRequirement(IItemModel item, bool setWarning = true)
        {
            if (!IsBattleEventToken(item))
            {
                return base.IsMeetingTypeRequirement(item, setWarning);
            }

            if (GearOnly && QualityToChoose == GearItem.ItemQuality.None)
            {
                return true;
            }

            if (GearOnly && QualityToChoose != GearItem.ItemQuality.None && QualityToChoose == item.Quality)
            {
                return true;
            }

            if (GearOnly && WearableSetID > 0 && QualityToChoose == GearItem.ItemQuality.None)
            {
                return true;
            }

            if (GearOnly && WearableSetID > 0 && QualityToChoose != GearItem.ItemQuality.None && QualityToChoose == item.Quality)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks stop at the first failure and set a localized warning when setWarning is true. A
        /// threshold of 0 turns off the level, boost, enhance and set checks. The type check is
        /// called with its default warning setting.
        /// </summary>
        public override bool IsMeetingRequirements(IItemModel item, bool setWarning = true)
        {
            if (!IsMeetingTypeRequirement(item))
            {
                return false;
            }

            if (IsBattleEventToken(item))
            {
                return true;
            }

            // Compared with the item's own amount, so needing 3 with 2 held fails.
            if (Amount > item.Amount)
            {
                if (setWarning)
                {
                    SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_AMOUNT", Amount));
                }
                return false;
            }

            if (UpgradeLevel > 0 && UpgradeLevel > item.Level)
            {
                if (setWarning)
                {
                    SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_UPGRADE_LEVEL", UpgradeLevel));
                }
                return false;
            }

            if (BoostLevel > 0 && BoostLevel > item.BoostLevel)
            {
                if (setWarning)
                {
                    SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_BOOST_LEVEL", BoostLevel));
                }
                return false;
            }

            if (EnhanceLevel > 0 && EnhanceLevel > item.EnhanceLevel)
            {
                if (setWarning)
                {
                    SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_ENHANCE_LEVEL", EnhanceLevel));
                }
                return false;
            }

            if (WearableSetID > 0 && WearableSetID != item.WearableSetID)
            {
                if (setWarning)
                {
                    // When the required set cannot be found, the check fails after a log entry and
                    // no warning is set.
                    WearableSet set = GameMaster.World.WearableSets.GetById(WearableSetID);
                    if (set == null)
                    {
                        GLog.Warning("Emblem of craft requirement is null");
                        return false;
                    }
                    SetWarning(Lexicon.GetByTextTag("T_CRAFT_REQ_WEARABLE_ITEM_SET", set.Name));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// A token is a usable item whose effect is BattleEventMultiplierToken, and null is not a
        /// token.
        /// </summary>
        private bool IsBattleEventToken(IItemModel item)
        {
            return item != null && item.IsUsable() && item.Effect == GearItem.ItemEffect.BattleEventMultiplierToken;
        }
    }
}

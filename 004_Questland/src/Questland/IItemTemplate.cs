/*
 * Describes the data of an item template as seen by other game code: identity and validity,
 * display text, equip slot and quality, graphics IDs, prices, stats and their increments, effects,
 * preview contents, parts, keys, banner, index and talent data. BonusItems is the only member with
 * a setter, so it is the one value callers may replace through this interface.
 */
using System.Collections.Generic;

namespace Questland
{
    public interface IItemTemplate
    {
        uint ID { get; }

        bool Valid { get; }

        uint WearableSetID { get; }

        string Name { get; }

        string Description { get; }

        /// <summary>
        /// Slot and Quality use the enums nested in GearItem, which are separate types from the
        /// Stone.DataFormat enums with the same names.
        /// </summary>
        GearItem.EquipSlot Slot { get; }

        GearItem.ItemQuality Quality { get; }

        int GraphicsID { get; }

        int IconSDGraphicsID { get; }

        int PreviewGraphicsID { get; }

        bool IsValuable { get; }

        int BuyPriceBasic { get; }

        int BuyPricePremium { get; }

        ItemStatsData Stats { get; }

        ItemStatsData StatIncrements { get; }

        List<ItemTemplateData.CombinedEffectData> CombinedEffects { get; }

        GearItem.ItemEffect Effect { get; }

        int EffectValue { get; }

        int EffectRequiredAmount { get; }

        int RequiredLevel { get; }

        List<List<uint>> PreviewItems { get; }

        int PreviewGold { get; }

        int PreviewPremium { get; }

        bool GuaranteedRewards { get; }

        int PartsRequiredCount { get; }

        int SortingOrder { get; }

        ItemData PartsCombinedItem { get; }

        List<uint> BonusItems { get; set; }

        UsableItemTargetPlace UsableItemTargetPlace { get; }

        bool IsHiddenInOrbList { get; }

        bool IsUniversalKey { get; }

        int UniversalKeyRollerID { get; }

        ItemTemplateData.BannerInfo Banner { get; }

        int IndexPoints { get; }

        bool VisibleInIndex { get; }

        int GraphicsBodyID { get; }

        bool IsGift { get; }

        int EventID { get; }

        DropRatesData DropRates { get; }

        ItemTemplateData.TalentInfo TalentInfo { get; }

        int[] PassiveSkillIDs { get; }
    }
}

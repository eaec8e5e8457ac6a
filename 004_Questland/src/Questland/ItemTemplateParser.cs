/*
 * Reads server dictionaries describing item templates into ItemTemplateData records held in the
 * shared GameMaster.World.ItemTemplates container. GetTargetObject and GetMultipleContainer tie
 * the parser to that container by template id, and ParseData fills one record. It reads flat
 * tagged fields first, then nested sections: stats, drop rates, pet, combined effects, usable
 * effect, giftbox preview, passive skill and banner. Nested reward and drop-rate payloads go to
 * the TemplateRewardParser and DropRatesParser this parser owns. NotifyFinished then recalculates
 * stats across the whole container.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
    public class ItemTemplateParser : Parser<ItemTemplate, ItemTemplateData>
    {
        #region TAGS/KEYS

        #region COMMON
        /// <summary>
        /// These are short keys of the server payload, and the same letter can mean different
        /// things at different nesting levels: "s" is the slot at top level, the skill list inside
        /// "pet" and the availability flag inside "banner". They only stay distinct because each is
        /// read from its own dictionary.
        /// </summary>
        private const string TAG_ID = "t";
        private const string TAG_NAME = "n";
        private const string TAG_SLOT = "s";
        private const string TAG_QUALITY = "q";
        private const string TAG_BUNDLE = "i";
        private const string TAG_BODY_BUNDLE = "i2";
        private const string TAG_PRICE_GOLD = "g";
        private const string TAG_PRICE_PREMIUM = "p";
        private const string TAG_DESCRIPTION = "d";
        private const string TAG_EVENT_ITEM = "rm";
        #endregion
        #region PET
        private const string TAG_PET = "pet";
        private const string TAG_PET_SKILLS = "s";
        private const string TAG_PET_GRAPHICS = "afront";
        private const string TAG_PET_EVOLVE = "evolve";
        private const string TAG_PET_BG_GRAPHICS = "aback";
        private const string TAG_PET_REQ_ITEMS_EVOLVE = "ii";
        private const string TAG_PET_REQ_FOR_LEVELS = "lvls";
        private const string TAG_PET_ICON_GRAPHICS = "imgs";
        #endregion
        #region GEAR
        private const string TAG_VALUABLE = "val";
        private const string TAG_STATS = "stats";
        private const string TAG_STAT_DAMAGE = "dmg";
        private const string TAG_STAT_DEFENCE = "def";
        private const string TAG_STAT_HEALTH = "hp";
        private const string TAG_STAT_MAGIC = "magic";
        private const string TAG_WEARABLE_IS_HIDDEN = "hid";
        private const string TAG_ORDER = "ord";
        private const string TAG_SET_ID = "set";
        private const string TAG_IS_UNIVERSAL_KEY = "is_uchest";
        private const string TAG_UNIVERSAL_KEY_ROLL_ID = "uchest_roll";
        #endregion
        #region INDEX
        private const string TAG_INDEX_POINTS = "ip";
        private const string TAG_HIDDEN_IN_INDEX = "si";
        #endregion
        #region COMBINED EFFECTS
        private const string TAG_COMBINED_EFFECTS = "ceff";
        private const string TAG_COMBINED_EFFECT_NAME = "n";
        private const string TAG_COMBINED_EFFECT_TYPE = "e";
        private const string TAG_COMBINED_EFFECT_VALUE = "v";
        private const string TAG_COMBINED_EFFECT_ITEM_PREFIX = "i";
        #endregion
        #region USABLE EFFECT
        private const string TAG_USABLE_EFFECT = "ueff";
        private const string TAG_USABLE_EFFECT_NAME = "n";
        private const string TAG_USABLE_EFFECT_VALUE = "p";
        private const string TAG_USABLE_EFFECT_REQUIRED = "c";
        private const string TAG_USABLE_EFFECT_PLACE = "t";
        #endregion
        private const string TAG_REQUIRED_LEVEL = "lvl";
        #region GIFTBOX ITEMS
        private const string TAG_PREVIEW = "preview";
        private const string TAG_PREVIEW_ITEMS = "items";
        private const string TAG_PREVIEW_GOLD = "gold";
        private const string TAG_PREVIEW_PREMIUM = "premium";
        private const string TAG_PREVIEW_GUARANTEED = "guaranteed";
        #endregion

        #region PART COLLECT
        private const string TAG_PARTS_REQUIRED = "req";
        private const string TAG_PARTS_COMBINED_ITEM = "ritem";
        #endregion

        #region GIFT

        private const string TAG_IS_SEND = "is_send";

        #endregion

        #region PASSIVE_SKILL
        private const string TAG_PASSIVE_SKILL_DATA = "pskl";
        private const int MAX_COMBINED_EFFECT_ITEMS = 6; // maximim "i" tag amount for combine effect
        #endregion
        
        #region BANNER

        private const string TAG_BANNER = "banner";
        private const string TAG_BANNER_START = "s";
        private const string TAG_BANNER_PART = "p";
        private const string TAG_BANNER_AVATAR = "g";
        private const string TAG_BANNER_COLOR = "c";
        private const string TAG_BANNER_ORDER = "o";
        #endregion

        protected const string TAG_DROP_RATES = "loot_chances";
        #endregion

        /// <summary>
        /// Created once per parser and reused for every template; it turns the "ritem" list into
        /// PartsCombinedItem.
        /// </summary>
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();
        
       
        /// <summary>
        /// Reused for every template, and only consulted while the DropRates game flag is on.
        /// </summary>
        private readonly DropRatesParser _dropRatesParser = new DropRatesParser();

        /// <summary>
        /// Recomputes stats over the whole ItemTemplates container in one call, rather than inside
        /// ParseData for each template.
        /// </summary>
        public override void NotifyFinished()
        {
            GameMaster.World.ItemTemplates.RecalculateStats();
        }

        /// <summary>
        /// Looks up the existing template by its "t" id; id starts at 0, which is what GetTemplate
        /// receives if the tag does not parse.
        /// </summary>
        protected override ItemTemplate GetTargetObject(Dictionary<string, object> data)
        {
            uint id = 0;
            TryParseType(TAG_ID, data, ref id);
            return GameMaster.World.ItemTemplates.GetTemplate(id);
        }

        protected override MultiDataContainer<ItemTemplate, ItemTemplateData> GetMultipleContainer()
        {
            return GameMaster.World.ItemTemplates;
        }

        /// <summary>
        /// Fills one ItemTemplateData in place. Sections differ in how a missing tag is treated:
        /// pet lists are always cleared, combined effects and preview data are cleared only when
        /// their key is present, and stats, usable effect, passive skill and banner fields are
        /// written only when their data is there, otherwise left untouched.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, ItemTemplateData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_NAME, data, ref storage.Name);
            // Trim is guarded because calling it on a null Name would throw.
            if (!string.IsNullOrEmpty(storage.Name))
            {
                storage.Name = storage.Name.Trim();
            }
            // Enum fields are read through a ServerDictionary lookup passed alongside the target
            // field.
            TryParseEnum(TAG_SLOT, data, ref storage.Slot, ServerDictionary.GearSlot);
            TryParseEnum(TAG_QUALITY, data, ref storage.Quality, ServerDictionary.GearItemQuality);
            TryParseType(TAG_BUNDLE, data, ref storage.GraphicsID);
            TryParseType(TAG_BODY_BUNDLE, data, ref storage.GraphicsBodyID);
            TryParseType(TAG_VALUABLE, data, ref storage.IsValuable);
            TryParseType(TAG_PRICE_GOLD, data, ref storage.BuyPriceBasic);
            TryParseType(TAG_IS_SEND, data, ref storage.IsGift);
            TryParseType(TAG_PRICE_PREMIUM, data, ref storage.BuyPricePremium);
            TryParseType(TAG_DESCRIPTION, data, ref storage.Description);
            TryParseType(TAG_WEARABLE_IS_HIDDEN, data, ref storage.IsHiddenInOrbList);
            TryParseType(TAG_ORDER, data, ref storage.SortingOrder);
            TryParseType(TAG_SET_ID, data, ref storage.WearableSetID);
            TryParseType(TAG_IS_UNIVERSAL_KEY, data, ref storage.IsUniversalKey);
            TryParseType(TAG_UNIVERSAL_KEY_ROLL_ID, data, ref storage.UniversalKeyRollerID);
            TryParseType(TAG_INDEX_POINTS, data, ref storage.IndexPoints);
            TryParseType(TAG_HIDDEN_IN_INDEX, data, ref storage.VisibleInIndex);
            TryParseType(TAG_EVENT_ITEM, data, ref storage.EventID);

            // Each stat tag holds a [base, increment] pair read by ParseStat. CalculateData runs
            // on both stat sets only after all four stats are read, and is skipped entirely when
            // "stats" is absent.
            var statsDict = ConvertToDict(TAG_STATS, data);
            if (statsDict != null)
            {
                ParseStat(TAG_STAT_DAMAGE, statsDict, ref storage.Stats.Attack, ref storage.StatIncements.Attack);
                ParseStat(TAG_STAT_DEFENCE, statsDict, ref storage.Stats.Defense, ref storage.StatIncements.Defense);
                ParseStat(TAG_STAT_HEALTH, statsDict, ref storage.Stats.Health, ref storage.StatIncements.Health);
                ParseStat(TAG_STAT_MAGIC, statsDict, ref storage.Stats.Magic, ref storage.StatIncements.Magic);
                storage.Stats.CalculateData();
                storage.StatIncements.CalculateData();
            }

            // Drop rates are read only while the DropRates flag is on; otherwise DropRates is left
            // unchanged even if "loot_chances" is sent.
            if (GameMaster.Flags.DropRates)
            {
                var rates = ConvertToDict(TAG_DROP_RATES, data);
                if (rates != null)
                {
                    // The as-cast yields null if the result is not a DropRates, and in that case
                    // the previous DropRates value is kept.
                    var parsedRates = _dropRatesParser.ParseToObject(rates) as DropRates;
                    if (parsedRates != null)
                    {
                        storage.DropRates = parsedRates.Data;
                    }
                }
            }

            // These pet lists are emptied on every parse, so a template sent without "pet" ends
            // with no skills, graphics or evolve data.
            storage.PetSkills.Clear();
            storage.PetAnimatedGraphicsPerEvolve.Clear();
            storage.PetBackgroundGraphicsPerEvolve.Clear();
            storage.PetEvolveDatas.Clear();
            storage.PetEvolveIconGraphics.Clear();

            var petDict = ConvertToDict(TAG_PET, data);
            if (petDict != null)
            {
                #region Parse skills
                var skillsList = ConvertToList(TAG_PET_SKILLS, petDict);
                if (skillsList != null)
                {
                    for (int i = 0, count = skillsList.Count; i < count; i++)
                    {
                        int skillId = Converter.ConvertToObject<int>(skillsList[i]);
                        storage.PetSkills.Add(skillId);
                    }

                    // The skills are kept even when the count is not three; the mismatch is only
                    // logged.
                    if (storage.PetSkills.Count != 3)
                    {
                        GLog.Warning("Pet have unknown skills amount");
                    }
                }
                #endregion
                #region Parse graphics
                // The three graphics lists are read independently; their lengths are not checked
                // against each other or against the evolve levels.
                var animatedGraphicsList = ConvertToList(TAG_PET_GRAPHICS, petDict);
                if (animatedGraphicsList != null)
                {
                    for (int i = 0, count = animatedGraphicsList.Count; i < count; i++)
                    {
                        var graphicId = Converter.ConvertToObject<int>(animatedGraphicsList[i]);
                        storage.PetAnimatedGraphicsPerEvolve.Add(graphicId);
                    }
                }

                var iconGraphicsList = ConvertToList(TAG_PET_ICON_GRAPHICS, petDict);
                if (iconGraphicsList != null)
                {
                    for (int i = 0, count = iconGraphicsList.Count; i < count; i++)
                    {
                        var graphicId = Converter.ConvertToObject<int>(iconGraphicsList[i]);
                        storage.PetEvolveIconGraphics.Add(graphicId);
                    }
                }

                var backgroundGraphicsList = ConvertToList(TAG_PET_BG_GRAPHICS, petDict);
                if (backgroundGraphicsList != null)
                {
                    for (int i = 0, count = backgroundGraphicsList.Count; i < count; i++)
                    {
                        var graphicId = Converter.ConvertToObject<int>(backgroundGraphicsList[i]);
                        storage.PetBackgroundGraphicsPerEvolve.Add(graphicId);
                    }
                }
                #endregion
                #region Parse pet evolve requirements
                // Evolve data pairs a shared item-id list "ii" with per-level rows in "lvls". Each
                // row starts with MaxSkillUpgradeLevel, followed by one amount per item id, offset
                // by one. Example: ii = [101, 102] and lvls = [[5, 3, 1], [10, 6, 2]] give level 0
                // with cap 5 needing 3 of 101 and 1 of 102, and level 1 with cap 10 needing 6 and
                // 2.
                var evolveDict = ConvertToDict(TAG_PET_EVOLVE, petDict);
                if (evolveDict != null)
                {
                    var evolveReqData = ConvertToList(TAG_PET_REQ_ITEMS_EVOLVE, evolveDict);
                    var lvlsList = ConvertToList(TAG_PET_REQ_FOR_LEVELS, evolveDict);

                    // Both lists are required; if either is missing, no evolve levels are
                    // produced.
                    if (evolveReqData != null 
                        && lvlsList != null)
                    {
                        for (int i = 0, count = lvlsList.Count; i < count; i++)
                        {
                            // A row that is not a list is skipped, but EvolveLevel still comes
                            // from the loop index, so later levels keep their positions and the
                            // numbering can have a gap.
                            var evolveLevelObj = ConvertToList(i, lvlsList);
                            if (evolveLevelObj == null)
                            {
                                continue;
                            }

                            var petEvolveData = new PetEvolveData { EvolveLevel = i };

                            TryParseFromList(0, evolveLevelObj, ref petEvolveData.MaxSkillUpgradeLevel);

                            for (int j = 0, limit = evolveReqData.Count; j < limit; j++)
                            {
                                int itemId = 0;
                                int itemAmount = 0;
                                // An id/amount pair is added only when both parse, so
                                // RequiredItems and RequiredAmounts stay the same length and
                                // index-aligned.
                                if (TryParseFromList(j, evolveReqData, ref itemId)
                                    && TryParseFromList(j + 1, evolveLevelObj, ref itemAmount))
                                {
                                    petEvolveData.RequiredItems.Add(itemId);
                                    petEvolveData.RequiredAmounts.Add(itemAmount);
                                }
                            }

                            storage.PetEvolveDatas.Add(petEvolveData);
                        }
                    }
                }
                #endregion
            }
            #region Parse combined effects
            ParseCombinedEffects(data, storage);
            #endregion
            TryParseType(TAG_REQUIRED_LEVEL, data, ref storage.RequiredLevel);
            TryParseType(TAG_PARTS_REQUIRED, data, ref storage.PartsRequiredCount);
            
            // This assignment runs for every template, whatever the "ritem" list holds, and hands
            // that list to the shared TemplateRewardParser.
            storage.PartsCombinedItem = _templateRewardParser.ParseItem( ConvertToList(TAG_PARTS_COMBINED_ITEM, data) );
            
            ParseUsableEffect(data, storage);
            ParseGiftboxItems(data, storage);
            ParsePassiveSkill(data, storage);
            ParseBanner(data, storage);
        }

        /// <summary>
        /// Reads a [base, increment] list. "dmg": [10, 2] sets stat 10 and increment 2, while [10]
        /// sets only the stat and leaves increment as it was; a missing tag changes neither.
        /// </summary>
        private void ParseStat(string tag, Dictionary<string, object> data, ref int stat, ref int increment)
        {
            var values = ConvertToList(tag, data);
            if (values == null)
            {
                return;
            }

            if (values.Count > 0)
                stat = Converter.ConvertToObject<int>(values[0]);
            if (values.Count > 1)
                increment = Converter.ConvertToObject<int>(values[1]);
        }

        /// <summary>
        /// The list is cleared whenever the key exists, before the value is converted. So a "ceff"
        /// value that does not convert to a list still wipes earlier effects, while an absent key
        /// keeps them.
        /// </summary>
        private void ParseCombinedEffects(Dictionary<string, object> data, ItemTemplateData storage)
        {
            if (data.ContainsKey(TAG_COMBINED_EFFECTS))
            {
                storage.CombinedEffects.Clear();
            }

            var effectsList = ConvertToList(TAG_COMBINED_EFFECTS, data);

            if (effectsList == null)
                return;

            //now we can parse all effects and create a single CombinedEffectData for each one
            for (int i = 0; i < effectsList.Count; i++)
            {
                var effectDict = Converter.ConvertToObject<Dictionary<string, object>>(effectsList[i]);

                var combinedEffectData = ParseSingleCombinedEffect(effectDict);

                if (combinedEffectData != null)
                {
                    storage.CombinedEffects.Add(combinedEffectData);
                }
            }
        }

        /// <summary>
        /// Builds one effect from its dictionary: name, ItemStat-mapped type and percentage value,
        /// then required item ids from consecutively numbered keys "i1" up to "i6". The first
        /// missing key ends the scan, so with i1, i2 and i4 present only i1 and i2 are read; keys
        /// beyond i6 are never read.
        /// </summary>
        private ItemTemplateData.CombinedEffectData ParseSingleCombinedEffect(Dictionary<string, object> effectData)
        {
            var data = new ItemTemplateData.CombinedEffectData();

            TryParseType(TAG_COMBINED_EFFECT_NAME, effectData, ref data.Name);
            TryParseEnum(TAG_COMBINED_EFFECT_TYPE, effectData, ref data.EffectType, ServerDictionary.ItemStat);
            TryParseType(TAG_COMBINED_EFFECT_VALUE, effectData, ref data.ValuePct);

            // parse all required itemIds for this effect
            for (int i = 1; i <= MAX_COMBINED_EFFECT_ITEMS; i++)
            {
                string itemTag = TAG_COMBINED_EFFECT_ITEM_PREFIX + i;

                if (!effectData.ContainsKey(itemTag))
                {
                    break;
                }

                uint itemId = 0;

                TryParseType(itemTag, effectData, ref itemId);

                data.RequiredItemTemplates.Add(itemId);
            }

            return data;
        }

        /// <summary>
        /// Reads a positional list: 0 name, 1 description, 2 effect type, 3 trigger type, 4 chance
        /// percent, 5 duration, 6 value. The index order here must match the server's list layout.
        /// </summary>
        private void ParsePassiveSkill(Dictionary<string, object> data, ItemTemplateData storage)
        {
            var passiveSkillData = ConvertToList(TAG_PASSIVE_SKILL_DATA, data);

            if (passiveSkillData != null)
            {
                TryParseFromList(0, passiveSkillData, ref storage.PassiveSkill.Name);
                TryParseFromList(1, passiveSkillData, ref storage.PassiveSkill.Description);
                TryParseEnumFromList(2, passiveSkillData, ref storage.PassiveSkill.EffectType , ServerDictionary.GetPassiveEffect);
                TryParseEnumFromList(3, passiveSkillData, ref storage.PassiveSkill.TriggerType, ServerDictionary.GetPassiveTrigger);
                TryParseFromList(4, passiveSkillData, ref storage.PassiveSkill.ChancePct);
                TryParseFromList(5, passiveSkillData, ref storage.PassiveSkill.Duration);
                TryParseFromList(6, passiveSkillData, ref storage.PassiveSkill.Value);
            }
        }

        /// <summary>
        /// Runs only when "ueff" converts to a dictionary; otherwise the usable-effect fields are
        /// left untouched, with no reset.
        /// </summary>
        private void ParseUsableEffect(Dictionary<string, object> data, ItemTemplateData storage)
        {
            var effectData = ConvertToDict(TAG_USABLE_EFFECT, data);

            if (effectData == null)
            {
                return;
            }

            TryParseEnum(TAG_USABLE_EFFECT_NAME, effectData, ref storage.Effect, ServerDictionary.GetItemEffect);
            TryParseType(TAG_USABLE_EFFECT_VALUE, effectData, ref storage.EffectValue);
            TryParseType(TAG_USABLE_EFFECT_REQUIRED, effectData, ref storage.EffectRequiredAmount);
            TryParseEnum(TAG_USABLE_EFFECT_PLACE, effectData, ref storage.UsableItemTargetPlace, ServerDictionary.GetUsableItemTargetPlace);
        }

        /// <summary>
        /// Preview fields are reset only when the "preview" key exists, so a template without it
        /// keeps its earlier preview. Each item entry is a list [templateId, amount] with a missing
        /// amount becoming 0, e.g. [[42, 3], [43]] yields {42, 3} and {43, 0}. Entries that are not
        /// lists, or are empty, are skipped.
        /// </summary>
        private void ParseGiftboxItems(Dictionary<string, object> data, ItemTemplateData storage)
        {
            if (data.ContainsKey(TAG_PREVIEW))
            {
                storage.PreviewItems.Clear();
                storage.PreviewGold = 0;
                storage.PreviewPremium = 0;
            }

            var preview = ConvertToDict(TAG_PREVIEW, data);
            if (preview == null)
            {
                return;
            }

            TryParseType(TAG_PREVIEW_GOLD, preview, ref storage.PreviewGold);
            TryParseType(TAG_PREVIEW_PREMIUM, preview, ref storage.PreviewPremium);
            TryParseBoolFromInt(TAG_PREVIEW_GUARANTEED, preview, ref storage.GuaranteedRewards);

            var items = ConvertToList(TAG_PREVIEW_ITEMS, preview);
            if (items == null)
            {
                return;
            }

            foreach (var elem in items.Each())
            {
                var list = elem as List<object>;
                if (list == null || list.Count < 1)
                {
                    continue;
                }

                uint templateId = Converter.ConvertToObject<uint>(list[0]);
                uint amount = list.Count > 1 ? Converter.ConvertToObject<uint>(list[1]) : 0;
                var itemInfo = new List<uint> {templateId, amount};
                storage.PreviewItems.Add(itemInfo);
            }
        }

        /// <summary>
        /// Static because it uses no parser instance state. Banner fields are overwritten only for
        /// tags present in the "banner" dictionary.
        /// </summary>
        private static void ParseBanner(Dictionary<string, object> data, ItemTemplateData storage)
        {
            var banner = ConvertToDict(TAG_BANNER, data);
            if (banner == null)
            {
                return;
            }

            TryParseType(TAG_BANNER_START, banner, ref storage.Banner.IsAvailable);
            TryParseEnum(TAG_BANNER_PART, banner, ref storage.Banner.Part, ServerDictionary.GetBannerPart);
            var colorCode = string.Empty;
            // Color changes only when the tag parses and ColorUtility accepts it as an HTML color
            // such as "#FF8000"; an invalid string keeps the previous color.
            if (TryParseType(TAG_BANNER_COLOR, banner, ref colorCode))
            {
                Color bannerColor;
                if (ColorUtility.TryParseHtmlString(colorCode, out bannerColor))
                {
                    storage.Banner.Color = bannerColor;
                }
            }

            TryParseType(TAG_BANNER_ORDER, banner, ref storage.Banner.Order);

            // Avatars are replaced as a whole when "g" is a list. Each entry is [avatarId, bundle]
            // and is kept only with a positive id and a non-empty bundle. A repeated id keeps the
            // last bundle, e.g. [[7, "a"], [7, "b"]] maps 7 to "b".
            var avatarsData = ConvertToList(TAG_BANNER_AVATAR, banner);
            if (avatarsData != null)
            {
                storage.Banner.AvatarIDs.Clear();
                
                for (int i = 0, count = avatarsData.Count; i < count; i++)
                {
                    var avatarObject = ConvertToList(i, avatarsData);
                    if (avatarObject != null)
                    {
                        int avatarId = 0;
                        TryParseFromList(0, avatarObject, ref avatarId);
                        string avatarBundle = null;
                        TryParseFromList(1, avatarObject, ref avatarBundle);
                        if (avatarId > 0 && !string.IsNullOrEmpty(avatarBundle))
                        {
                            storage.Banner.AvatarIDs[avatarId] = avatarBundle;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Turns server dictionaries describing crafting challenges into ChallengeCraftData records, each
 * with a reward, a list of numbered sub-challenges, and per-sub-challenge requirement and slot
 * lists. ParseData reads the top-level fields, registers a progress object for the challenge, then
 * hands the "subs" list to ParseSubChallenges, which calls ParseSingleSubChallenge for each
 * dictionary entry. Requirement lists go through ParseRequirements or ParseMultipleRequirements
 * into ParseRequirement, which decodes one positional list and fills a
 * SubChallengeCraftRequirementData through SetupRequirement. A batch first empties the world's
 * challenge container, and NotifyFinished raises NewChallengeCrafts once parsing ends.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
   
    public class ChallengeCraftParser : Parser<ChallengeCraft, ChallengeCraftData>
    {
        
        /// <summary>
        /// Top-level keys of a challenge dictionary. TAG_NAME, TAG_DESCRIPTION, TAG_GRAPHIC_ID and
        /// TAG_MAIN_REWARD are also reused for each sub-challenge dictionary.
        /// </summary>
        private const string TAG_ID = "id";
        private const string TAG_NAME = "name";
        private const string TAG_DESCRIPTION = "desc";
        private const string TAG_TAB_ID = "tab";
        private const string TAG_START_TIMESTAMP = "start";
        private const string TAG_END_TIMESTAMP = "end";
        private const string TAG_LIMIT = "limit";
        private const string TAG_IS_EXCHANGEABLE = "is_xchg_arrow";
        private const string TAG_GRAPHIC_ID = "backgr";
        private const string TAG_MAIN_REWARD = "rewards";
        private const string TAG_SUBCHALLENGES = "subs";
        private const string TAG_SORT_PRIORITY = "prio";
        private const string TAG_CUSTOM_BACKGROUND = "custom_bg";
        
        /// <summary>
        /// Keys inside a sub-challenge's "reqs" dictionary. Each one maps to a Minimum and a
        /// Maximum requirement type in ParseSingleSubChallenge.
        /// </summary>
        private const string TAG_SUBCHALLENGES_REQUIREMENTS = "reqs";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_SETS =  "sets";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_DIFF_SETS =  "diff_sets";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_AVG_POT =  "avg_pot";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_SUM_QUAL =  "sum_qual";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_SUM_SLOT =  "sum_slot";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_POT =  "pot";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_UPGRADE =  "upgrade";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_SUM_ORB =  "sum_orb";
        private const string TAG_SUBCHALLENGES_REQUIREMENTS_AVG_UPGRADE =  "avg_upgrade";
        private const string TAG_SUBCHALLENGES_COMPONENTS = "components";
        private const string TAG_SUBCHALLENGES_UNLIMITED = "unlim";

        private const string TAG_MULTISELECT_ENABLED = "multiselect";

        private const string TAG_SHOW_REWARD_ICON = "show_reward"; 
        
        
        /// <summary>
        /// Shared helper parsers, one instance per ChallengeCraftParser, reused for every component
        /// list and reward dictionary.
        /// </summary>
        private readonly CraftComponentParser _componentParser = new CraftComponentParser();

        private readonly RewardParser _rewardParser = new RewardParser();

        /// <summary>
        /// Empties the world's challenge container before a batch, so challenges left out of the
        /// new payload do not survive from an earlier one.
        /// </summary>
        protected override void BeforParseMultiple()
        {
            GameMaster.World.ChallengeCrafts.RemoveAllObjects();
        }

        /// <summary>
        /// Supplies the world's challenge container for multi-object parsing; it is the same
        /// container that BeforParseMultiple empties.
        /// </summary>
        protected override MultiDataContainer<ChallengeCraft, ChallengeCraftData> GetMultipleContainer()
        {
            return GameMaster.World.ChallengeCrafts;
        }

        /// <summary>
        /// Fields missing from the dictionary leave the matching storage field unchanged, because
        /// each TryParse call writes only when its key is found.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, ChallengeCraftData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_NAME, data, ref storage.Name);
            
            
            // Creates a progress entry keyed by storage.ID, so it must run after the ID parse. If
            // "id" is absent, the entry uses whatever ID the storage already held.
            GameMaster.World.ChallengeCrafts.Progresses.AddObject(DataObject<ChallengeCraftProgressData>.Create<ChallengeCraftProgress>(new ChallengeCraftProgressData{ID = storage.ID}));
            
            TryParseType(TAG_DESCRIPTION, data, ref storage.Description);

            TryParseType(TAG_TAB_ID, data, ref storage.TabID);
            TryParseType(TAG_START_TIMESTAMP, data, ref storage.StartTimestamp);
            TryParseType(TAG_END_TIMESTAMP, data, ref storage.EndTimestamp);
            TryParseType(TAG_LIMIT, data, ref storage.Limit);
            TryParseType(TAG_GRAPHIC_ID, data, ref storage.GraphicID);
            // The exchangeable flag arrives as an integer and is turned into a bool, while other
            // flags such as custom_bg are read directly as their field type.
            TryParseBoolFromInt(TAG_IS_EXCHANGEABLE, data, ref storage.IsExchangeable);

            TryParseType(TAG_SORT_PRIORITY, data, ref storage.SortPriority);

            TryParseType(TAG_CUSTOM_BACKGROUND, data, ref storage.HasCustomBackground);
            
            TryParseType(TAG_SHOW_REWARD_ICON, data, ref storage.ShowRewardIcon);
            

            // The reward is parsed into the existing storage.Reward object rather than replacing
            // it. A missing or non-dictionary "rewards" entry leaves that object as it was.
            Dictionary<string, object> rewardData = ConvertToDict(TAG_MAIN_REWARD, data);
            if (rewardData != null)
                _rewardParser.ParseToObject(rewardData, storage.Reward);
            
            // Sub-challenges are appended to storage.SubChallenges and that list is not cleared
            // here, so any entries already present remain.
            List<object> subChallenges = ConvertToList(TAG_SUBCHALLENGES, data);
            if (subChallenges != null)
                ParseSubChallenges(subChallenges, storage);

        }

        /// <summary>
        /// Walks the raw "subs" list and creates one SubChallengeCraftData for each dictionary
        /// element, linked to the parent through ChallengeParentID.
        /// </summary>
        void ParseSubChallenges(List<object> subChallengesList, ChallengeCraftData storage)
        {
            if (subChallengesList == null || storage == null)
                return;

            for (int i = 0, cnt = subChallengesList.Count; i < cnt; i++)
            {
                // Elements that are not dictionaries are skipped, but they still use up an index.
                // For example, [dict, 5, dict] gives sub-challenges with IDs 1 and 3.
                var elment = subChallengesList[i];
                var d = elment as Dictionary<string, object>;
                if (d == null)
                    continue;
                
                var subData = new SubChallengeCraftData{ID = i + 1, ChallengeParentID = storage.ID};
                
                // The sub-challenge is added to the parent before its fields are parsed, so it
                // stays in the list even if parsing stops partway.
                storage.SubChallenges.Add(subData);
                ParseSingleSubChallenge(d, subData);
            }
        }

        /// <summary>
        /// For keys whose value is a list of lists, such as "sets": each inner list becomes one
        /// requirement of the given type. Inner elements that are not lists are skipped.
        /// </summary>
        void ParseMultipleRequirements(string tag, Dictionary<string, object> reqs, SubChallengeCraftData storage, ChallengeCraftRequirementType type)
        {
            List<object> reqSets = ConvertToList(tag, reqs);
            if (reqSets != null)
            {
                for (int j = 0; j < reqSets.Count; j++)
                {
                    var element = reqSets[j];
                    var d = element as List<object>;
                    if (d == null)
                        continue;

                    ParseRequirement(d, type, storage);
                }
            }
        }
        /// <summary>
        /// Fills one sub-challenge: plain fields and reward first, then requirement records from
        /// "reqs", then slot entries from "components" followed by a SlotsNumber requirement.
        /// </summary>
        void ParseSingleSubChallenge(Dictionary<string, object> data,  SubChallengeCraftData storage)
        {
            if (data == null ||  storage == null)
                return;

            TryParseType(TAG_NAME, data, ref storage.Name);
            TryParseType(TAG_DESCRIPTION, data, ref storage.Description);

            TryParseType(TAG_SUBCHALLENGES_UNLIMITED, data, ref storage.Unlimited);
            TryParseType(TAG_GRAPHIC_ID, data, ref storage.GraphicID);

            
            TryParseType(TAG_MULTISELECT_ENABLED, data, ref storage.IsMultiSelectAvailable);

            Dictionary<string, object> rewardData = ConvertToDict(TAG_MAIN_REWARD, data);
            if (rewardData != null)
                _rewardParser.ParseToObject(rewardData, storage.Reward);


            Dictionary<string,object> requrements = ConvertToDict(TAG_SUBCHALLENGES_REQUIREMENTS, data);
            if (requrements != null)
            {
                // Each requirement key is parsed twice, once as the Maximum type and once as the
                // Minimum type, so one source list gives two records with the same min and max
                // values that differ only in RequirementType.
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SETS, requrements, storage,  ChallengeCraftRequirementType.MaximumItemsAmountOfSet);
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SETS, requrements, storage, ChallengeCraftRequirementType.MinimumItemsAmountOfSet);
                
                // Keys read through ParseRequirements hold a single flat list, such as [min, max],
                // instead of a list of lists.
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_DIFF_SETS, requrements, storage,  ChallengeCraftRequirementType.MinimumDifferentSets);
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_DIFF_SETS, requrements, storage,  ChallengeCraftRequirementType.MaximumDifferentSets);
                
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_AVG_POT, requrements, storage,  ChallengeCraftRequirementType.MaximumAveragePotential);
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_AVG_POT, requrements, storage,  ChallengeCraftRequirementType.MinimumAveragePotential);
                
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_POT, requrements, storage,  ChallengeCraftRequirementType.MaximumPotential);
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_POT, requrements, storage,  ChallengeCraftRequirementType.MinimumPotential);
                
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_AVG_UPGRADE, requrements, storage,  ChallengeCraftRequirementType.MaximumAverageUpgradeLevel);
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_AVG_UPGRADE, requrements, storage,  ChallengeCraftRequirementType.MinimumAverageUpgradeLevel);
                
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_UPGRADE, requrements, storage,  ChallengeCraftRequirementType.MaximumUpgradeLevel);
                ParseRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_UPGRADE, requrements, storage,  ChallengeCraftRequirementType.MinimumUpgradeLevel);
                
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_QUAL, requrements, storage,  ChallengeCraftRequirementType.MinimumItemsAmountOfQuality);
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_QUAL, requrements, storage,  ChallengeCraftRequirementType.MaximumItemsAmountOfQuality);
                
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_SLOT, requrements, storage,  ChallengeCraftRequirementType.MinimumItemsWithEquipSlot);
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_SLOT, requrements, storage,  ChallengeCraftRequirementType.MaximumItemsWithEquipSlot);
                
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_ORB, requrements, storage,  ChallengeCraftRequirementType.MinimumOrbsAmountWithStat);
                ParseMultipleRequirements(TAG_SUBCHALLENGES_REQUIREMENTS_SUM_ORB, requrements, storage,  ChallengeCraftRequirementType.MaximumOrbsAmountWithStat);                  
            }

            // Counts only components that parsed successfully. Placeholder entries are left out of
            // the count, and the SlotsNumber requirement below uses it as its minimum.
            int parsedComponentCount = 0;
            List<object> components = ConvertToList(TAG_SUBCHALLENGES_COMPONENTS, data);
            if (components != null)
            {
                for(int i=0; i< components.Count; i++)
                {
                    var element = components[i];
                    // A component that is not a list still adds an empty placeholder slot, which
                    // keeps SlotRequirements aligned one-to-one with the source positions.
                    var d = element as List<object>;
                    if (d == null)
                    {
                        storage.SlotRequirements.Add(new CraftSlotRequirementsData{IsEmpty = true});
                        continue;
                    }

                    
                    
                    // A component list that the component parser cannot turn into a
                    // CraftSlotRequirements also becomes an empty placeholder, and it is not
                    // counted.
                    var parsedCp = _componentParser.ParseToObject(d) as CraftSlotRequirements;
                    if (parsedCp != null)
                    {
                        storage.SlotRequirements.Add(parsedCp.Data);
                        ++parsedComponentCount;
                    }
                    else
                        storage.SlotRequirements.Add(new CraftSlotRequirementsData{IsEmpty = true});
                }

                
                // Adds a SlotsNumber requirement whenever a components list exists, even an empty
                // one. Its minimum is the parsed count, its maximum is 0, and it is marked active.
                // For example, [[...], "x", [...]] with both lists parsing gives three slots, one
                // of them empty, and a minimum of 2.
                var slotsRequirements = new SubChallengeCraftRequirementData();
                SetupRequirement(slotsRequirements, ChallengeCraftRequirementType.SlotsNumber, parsedComponentCount, 0, true,
                    GearItem.ItemQuality.Unknown, GearItem.EquipSlot.Unknown, GearItem.StatType.Unknown, 0);
                
                storage.Requirements.Add(slotsRequirements);
            }
        }

        /// <summary>
        /// Reads one flat list under the tag and decodes it as a single requirement of the given
        /// type. Nothing is added when the key is missing or is not a list.
        /// </summary>
        void ParseRequirements(string tag, Dictionary<string, object> reqs, SubChallengeCraftData storage, ChallengeCraftRequirementType type)
        {
            List<object> list = ConvertToList(tag, reqs);
            if (list != null)
            {
                ParseRequirement(list, type, storage);
            }
        }

        /// <summary>
        /// Decodes one positional requirement list. Keyed types (set, quality, orb stat, equip
        /// slot) hold the key at index 0, the minimum at 1 and the maximum at 2. All other types
        /// hold the minimum at 0 and the maximum at 1. For example, a sets entry [12, 2, 4] gives
        /// setID 12, min 2 and max 4.
        /// </summary>
        void ParseRequirement(List<object> data, ChallengeCraftRequirementType type, SubChallengeCraftData storage)
        {   
            
            if (storage == null || type == ChallengeCraftRequirementType.None)
                return;
            
            // Missing-data warnings are turned off while positional values are read, so a short
            // list raises no warning. They are turned back on at the end of the method.
            ServerDictionary.WarnAboutMissingData  = false;
            
            int min = 0, max = 0;

            bool isActiveSelf = false;
            
            uint setID = 0;
            GearItem.ItemQuality quality = GearItem.ItemQuality.Unknown;
            GearItem.EquipSlot equiSlot = GearItem.EquipSlot.Unknown;
            GearItem.StatType orbStat = GearItem.StatType.Unknown;
            
            // offset and maxOFfset are the list indexes of the minimum and maximum. Keyed types
            // shift both by one to make room for the key at index 0.
            int offset = 0;

            int maxOFfset = 1;
            switch (type)
            {
                    case ChallengeCraftRequirementType.MinimumItemsAmountOfSet:
                    case ChallengeCraftRequirementType.MaximumItemsAmountOfSet:
                        TryParseFromList(0, data, ref setID);
                        offset++;
                        maxOFfset++;
                        break;
                    
                    case ChallengeCraftRequirementType.MinimumItemsAmountOfQuality:
                    case ChallengeCraftRequirementType.MaximumItemsAmountOfQuality:
                        // Quality, orb stat and equip slot are looked up through ServerDictionary
                        // tables. Any field left unparsed keeps its Unknown default.
                        TryParseEnumFromList(0, data, ref quality, ServerDictionary.GearItemQuality);
                        offset++;
                        maxOFfset++;
                        break;
                    
                    case ChallengeCraftRequirementType.MinimumOrbsAmountWithStat:
                    case ChallengeCraftRequirementType.MaximumOrbsAmountWithStat:
                        TryParseEnumFromList(0, data, ref orbStat, ServerDictionary.ItemStat);
                        offset++;
                        maxOFfset++;
                        break;
                    
                    case ChallengeCraftRequirementType.MinimumItemsWithEquipSlot:
                    case ChallengeCraftRequirementType.MaximumItemsWithEquipSlot:
                        TryParseEnumFromList(0, data, ref equiSlot, ServerDictionary.GearSlot);
                        offset++;
                        maxOFfset++;
                        break;
                    case ChallengeCraftRequirementType.MinimumDifferentSets:
                    case ChallengeCraftRequirementType.MaximumDifferentSets:
                    case ChallengeCraftRequirementType.MinimumAverageUpgradeLevel:
                    case ChallengeCraftRequirementType.MaximumAverageUpgradeLevel:
                    case ChallengeCraftRequirementType.MinimumAveragePotential:
                    case ChallengeCraftRequirementType.MaximumAveragePotential:
                    
                    case ChallengeCraftRequirementType.MinimumPotential:
                    case ChallengeCraftRequirementType.MaximumPotential:
                    case ChallengeCraftRequirementType.MinimumUpgradeLevel:
                    case ChallengeCraftRequirementType.MaximumUpgradeLevel:
                        // Only these scalar types are marked IsActiveSelf. Keyed types, and any
                        // type not listed here, keep false.
                        isActiveSelf = true;
                        break;
            }
            
            TryParseFromList(offset, data, ref min);
            TryParseFromList(maxOFfset, data, ref max);

            var req = new SubChallengeCraftRequirementData();
            
            // Each call adds a new record, and Requirements is never cleared here, so repeated
            // keys add to the list.
            SetupRequirement(req, type,min, max, isActiveSelf, quality, equiSlot, orbStat, setID);
            storage.Requirements.Add(req);  
            
            ServerDictionary.WarnAboutMissingData  = true;
        }

        /// <summary>
        /// Copies all decoded values into one requirement record, overwriting every field it sets.
        /// Keyed values that do not apply to the type keep their Unknown or zero defaults.
        /// </summary>
        void SetupRequirement(
            SubChallengeCraftRequirementData data,
            ChallengeCraftRequirementType type,
            int min, int max, bool isActiveSelf,
            GearItem.ItemQuality quality,
            GearItem.EquipSlot slot,
            GearItem.StatType stat,
            uint setId)
        {
            data.SetId = setId;
            data.RequirementType = type;
            data.MinimumLimit = min;
            data.MaximumLimit = max;
            data.IsActiveSelf = isActiveSelf;
            data.RequiredEquipSlot = slot;
            data.RequiredQuality = quality;
            data.RequiredOrbStatType = stat;
        }

        /// <summary>
        /// Raises NewChallengeCrafts with no payload. Listeners read the refreshed data from
        /// GameMaster.World.ChallengeCrafts.
        /// </summary>
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewChallengeCrafts);
        }
    }
}

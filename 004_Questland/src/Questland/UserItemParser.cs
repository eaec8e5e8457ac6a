/*
 * Parses one player item into ItemData from a dictionary of sections keyed a (main fields), wear,
 * orb and pet, each a positional list. GetTargetObject finds the existing item from the id at
 * a[0]. ParseData fills the data section by section, logs warnings for an unknown origin or a
 * non-positive id, and turns amount 0 into 1. NotifyFinished stores the target's data into world
 * items, rechecks recipes and raises inventory, shop and glyph events on the next frame.
 * ParseMultipleItems runs ParseToObject over a list, and GetMultipleContainer points batches at
 * the world item store.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class UserItemParser : Parser<GearItem, ItemData>
    {
        /// <summary>
        /// Single-letter key holding the main positional list; position 0 of that list is the item
        /// id.
        /// </summary>
        private const string TAG_MAIN_DATA = "a";
        private const string TAG_WEARABLE_DATA = "wear";
        private const string TAG_ORB_DATA = "orb";
        private const string TAG_PET = "pet";

        public override void NotifyFinished()
        {
            // Item data is pushed only when a target exists, but the recipe checks and events
            // below run regardless.
            if(GetTargetObject() != null)
            {
                GameMaster.World.Items.UpdateOrAddItem(GetTargetObject().Data, true);
            }
	        GameplaySettings.CheckRecipies();
            GameplaySettings.UpdateNewActiveExtractRecipes();
            GameMaster.Events.RiseNextFrame(GameEventType.HeroInventoryChanged);
	        GameMaster.Events.RiseNextFrame(GameEventType.NewItemsShop);
	        GameMaster.Events.RiseNextFrame(GameEventType.GlyphDocked);
        }

        protected override GearItem GetTargetObject(Dictionary<string, object> data)
        {
            long itemID = 0;
            var itemData = ConvertToList(TAG_MAIN_DATA, data);
            if (itemData != null)
            {
                TryParseFromList(0, itemData, ref itemID);                
            }
            // Returns null when the main list is missing, when the id is 0 or below, or when the
            // world has no item with that id.
            return itemID > 0 ? GameMaster.World.Items.GetItem(itemID) : null;
        }

        protected override void ParseData(Dictionary<string, object> data, ItemData storage)
        {
            // The timestamp is set first, even if every section below is missing.
            storage.UpdateTimestamp = Timer.Timestamp();
			var itemData = ConvertToList(TAG_MAIN_DATA, data);
            if (itemData != null)
            {
                TryParseFromList(0, itemData, ref storage.Id);
                TryParseFromList(1, itemData, ref storage.TemplateID);
                TryParseFromList(2, itemData, ref storage.UserID);
                TryParseEnumFromList(3, itemData, ref storage.Origin, ServerDictionary.GetItemOrigin);
                TryParseFromList(4, itemData, ref storage.Owner);
                TryParseFromList(5, itemData, ref storage.Amount);
            }
            var wearableData = ConvertToList(TAG_WEARABLE_DATA, data);
            if (wearableData != null)
            {
                TryParseEnumFromList(0, wearableData, ref storage.EquippedOn, ServerDictionary.ItemEquippedPlace);
                TryParseFromList(1, wearableData, ref storage.Level);
                TryParseFromList(2, wearableData, ref storage.BoostLevel);
                // Index 3 is a list of flags; each entry above 0 becomes true, so [1,0,2] gives
                // true, false, true. The old flags are cleared only when a new list is present.
                if (wearableData.Count > 3)
                {
                    var effectsActive = wearableData[3].ConvertToObject<List<object>>();
                    if (effectsActive != null)
                    {
                        storage.ActiveEffects.Clear();
                        for (int i = 0; i < effectsActive.Count; i++)
                        {
                            int activationData = (effectsActive[i]).ConvertToObject<int>();
                            storage.ActiveEffects.Add(activationData > 0);
                        }
                    }
                }
                // Positions 4 to 11 follow. Positions 7 to 10 are the reforge bonus stats, and
                // CalculateData is called once all four have been read.
                TryParseFromList(4, wearableData, ref storage.UpgradeCurrencyLoaded);

                TryParseFromList(5, wearableData, ref storage.CollectionSlot);
                TryParseFromList(6, wearableData, ref storage.ReforgePoints);
                TryParseFromList(7, wearableData, ref storage.AdditionalStatsFromReforge.Attack);
                TryParseFromList(8, wearableData, ref storage.AdditionalStatsFromReforge.Defense);
                TryParseFromList(9, wearableData, ref storage.AdditionalStatsFromReforge.Health);
                TryParseFromList(10, wearableData, ref storage.AdditionalStatsFromReforge.Magic);
                TryParseFromList(11, wearableData, ref storage.ReforgePowderToReturn);
                storage.AdditionalStatsFromReforge.CalculateData();
            }
            var orbData = ConvertToList(TAG_ORB_DATA, data);
            if (orbData != null)
            {
                TryParseEnumFromList(0, orbData, ref storage.DockOwner, ServerDictionary.GearSlot);
                // Level is shared with the wear section, so when both sections are present the orb
                // value, read later, wins.
                TryParseFromList(1, orbData, ref storage.Level);
                TryParseFromList(2, orbData, ref storage.EnhanceLevel);
                TryParseFromList(3, orbData, ref storage.UpgradePoints);
            }
            var petData = ConvertToList(TAG_PET, data);
            // Cleared before the check, so an item without a pet section ends with no skill
            // levels.
            storage.PetSkillLevels.Clear();
            if (petData != null)
            {
                TryParseFromList(0, petData, ref storage.PetEvolveLevel);
                // Each of positions 1 to 3 adds one entry. The buffer is reset to 0 before each
                // read so one skill's value is not reused for the next.
                int buffer = 0;
                TryParseFromList(1, petData, ref buffer);
                storage.PetSkillLevels.Add(buffer);
                buffer = 0;
                TryParseFromList(2, petData, ref buffer);
                storage.PetSkillLevels.Add(buffer);
                buffer = 0;
                TryParseFromList(3, petData, ref buffer);
                storage.PetSkillLevels.Add(buffer);
            }
            
			if (storage.Origin == ItemOrigin.Unknown)
			{
				Log.Message(MessageType.Warning, "unknown item origin: ", data.Serialize(true));
			}

	        if (storage.Id <= 0)
	        {
		        Log.Message(MessageType.Warning, "wrong item id: ", storage.Id, "\n", data.Serialize(true));
	        }
			// A zero amount is stored as 1.
			if(storage.Amount == 0)
			{
				storage.Amount = 1;
			}
        }

        public List<ItemData> ParseMultipleItems(List<object> multiData, bool expectProperData = true)
        {
            var result = new List<ItemData>();
            if (multiData == null)
            {
                return result;
            }
            
            for (int i = 0; i < multiData.Count; i++)
            {
                // With expectProperData false, a non-dictionary entry keeps its slot as an empty
                // ItemData.
                if (!(multiData[i] is Dictionary<string, object>) && !expectProperData)
                {
                    result.Add(new ItemData());
                    continue;
                }
                
                var gearItem = ParseToObject(multiData[i] as Dictionary<string, object>) as GearItem;
                // Entries that do not yield a GearItem are dropped, so the result can be shorter
                // than the input.
                if (gearItem != null)
                {
                    result.Add(gearItem.Data);
                }
            }
            return result;
        }

        protected override MultiDataContainer<GearItem, ItemData> GetMultipleContainer()
        {
            return GameMaster.World.Items;
        }
    }
}

using System;
using System.Linq;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Model for sub challenge craft.
    /// </summary>
    public class SubChallengeCraft : DataObject<SubChallengeCraftData>
    {
        private const int MAXIMUM_SLOTS_NUMBER = 10;

        private LoadSubChallengeDelegate _loadSavedDataFunc;
        private SaveSubChallengeDelegate _saveSubSubChallengeDelegate;
        private Reward _cachedMainReward;
        private Dictionary<int, long> _savedData;
        private SubChallengeCraftRequirements _requirements;

        public Func<IItemModel[]> GetGearItemsForCraft = () => GameMaster.World.Hero.Gear.GetItemsForCraft().ToArray();
        public Func<uint, IItemModel[]> FindItemsByTemplateId = tmpId => GameMaster.World.Items.FindItemsByTemplateId(tmpId).Cast<IItemModel>().ToArray();

        /// <summary>
        /// ID of craft.
        /// </summary>
        public int ID { get { return Data.ID; } }

        /// <summary>
        /// Name of SubChallengeCraft model.
        /// </summary>
        public string Name { get { return Data.Name; } }

        /// <summary>
        /// Gets id of parent challenge
        /// </summary>
        public int ParentChallengeID { get { return Data.ChallengeParentID; } }

        /// <summary>
        ///  gets if of graphic resource
        /// </summary>
        public int GraphicID { get { return Data.GraphicID; } }

        /// <summary>
        /// gets description of super challenge, shown on pop up
        /// </summary>
        public string Description { get { return Data.Description; } }

        /// <summary>
        /// gets main reward of subchallenge
        /// </summary>
        public Reward MainReward
        {
            get
            {
                // Built once and reused on later reads.
                return _cachedMainReward ?? (_cachedMainReward = Create<Reward>(Data.Reward));
            }
        }

        /// <summary>
        /// Determines if a craft can be finished many times without blocking.
        /// </summary>
        public bool IsUnlimited { get { return Data.Unlimited; } }

        /// <summary>
        /// Determines if a craft can be made of multi selected items.
        /// </summary>
        public bool IsMultiSelectAvailable { get { return Data.IsMultiSelectAvailable; } }

        /// <summary>
        /// Gets list containing all of the requirements for insert items.
        /// </summary>
        public SubChallengeCraftRequirements SubChallengeCraftRequirements
        {
            get
            {
                // The requirements are built on first access and cached; later changes to
                // Data.Requirements are not picked up.
                if (_requirements != null)
                    return _requirements;

                _requirements = new SubChallengeCraftRequirements();

                foreach (var subRequirementsData in Data.Requirements)
                {
                    _requirements.AddObject(Create<SubChallengeCraftRequirement>(subRequirementsData));
                }

                return _requirements;
            }
        }

        /// <summary>
        /// Both delegates must be set before slots are read or changed; otherwise loads return null
        /// and saves are skipped.
        /// </summary>
        public void SetDataDelegates(LoadSubChallengeDelegate loadDelegate, SaveSubChallengeDelegate saveSubDelegate)
        {
            _saveSubSubChallengeDelegate = saveSubDelegate;
            _loadSavedDataFunc = loadDelegate;
        }

        /// <summary>
        /// Gets item from specified craft slot.
        /// </summary>
        /// <param name="slotNumber">Index of slot from which we want to get item.</param>
        /// <returns>Item from slot.</returns>
        public IItemModel GetItemFromSlot(int slotNumber)
        {
            var items = GetInsertedItems();

            if (items == null)
                return null;

            items.TryGetValue(slotNumber, out var itemToReturn);
            return itemToReturn;
        }

        /// <summary>
        /// Removes item from slot number index chosen in element index.
        /// </summary>
        /// <param name="slotNumber">key value of dictionary.</param>
        /// <returns>Determines if removing item was successful.</returns>
        public bool RemoveItem(int slotNumber)
        {
            var dataDictionary = GetSavedData();

            // Null means no load delegate was set, and nothing is removed. Removing a slot that is
            // not present still saves and returns true.
            if (dataDictionary == null)
                return false;

            if (_savedData == null)
            {
                _savedData = new Dictionary<int, long>();
            }

            _savedData.Remove(slotNumber);
            SaveData();
            return true;
        }

        /// <summary>
        /// Inserts Item into item slot number editing save file.
        /// </summary>
        /// <param name="slotNumber">index of element.</param>
        /// <param name="itemToInsert">inserted item.</param>
        /// <param name="simulateOnly">Check if it's possible to insert item without
        /// modifying value</param>
        /// <returns>Determines if inserting was successful.</returns>
        public bool InsertItem(int slotNumber, IItemModel itemToInsert, bool simulateOnly = false)
        {
            if (itemToInsert == null)
                return false;

            if (!IsAbleToInsertItem(slotNumber))
                return false;

            var slotRequirements = GetSlotRequirements(slotNumber);

            if (slotRequirements == null)
                return false;

            if (!slotRequirements.IsMeetingRequirements(itemToInsert, true))
                return false;

            // Simulation returns before saved data is loaded, so it never triggers a load or save.
            if (simulateOnly)
                return true;

            var dataDictionary = GetSavedData();

            if (dataDictionary == null)
                return false;

            // GetSavedData returned non-null, which guarantees _savedData is set here. A second
            // item for the same slot overwrites the first.
            _savedData[slotNumber] = itemToInsert.ID;

            SaveData();
            return true;
        }

        /// <summary>
        /// Clears saved data.
        /// </summary>
        public void ClearSavedData()
        {
            if (_savedData == null)
            {
                _savedData = new Dictionary<int, long>();
            }

            _savedData.Clear();
            SaveData();
        }

        /// <summary>
        /// Determines if its able to insert item in specified slot number.
        /// </summary>
        /// <param name="slotNumber">index of item requirements.</param>
        /// <returns>Determines if its possible to insert item into specified slot.</returns>
        public bool IsAbleToInsertItem(int slotNumber)
        {
            var element = GetSlotRequirements(slotNumber);
            return !(element == null);
        }

        private void SaveData()
        {
            // Without a save delegate, changes stay in memory only and a warning is logged.
            if (_saveSubSubChallengeDelegate == null)
            {
                Log.Message(MessageType.Warning, "Save Data Delegate for Sub Challenge craft is null");
                return;
            }

            if (_savedData == null)
            {
                Log.Message(MessageType.Warning, "Can't save null as save data");
                return;
            }

            // A failed save is only logged; the in-memory map keeps the change.
            if (!_saveSubSubChallengeDelegate.Invoke(ID, _savedData))
            {
                Log.Message(MessageType.Warning, "There was a problem with saving current data");
            }
        }

        private Dictionary<int, long> GetSavedData()
        {
            if (_savedData != null)
                return _savedData;

            if (_loadSavedDataFunc == null)
            {
                Log.Message(MessageType.Warning, "Load save data func is null");
                return null;
            }

            // When the loader yields null, an empty map is created and saved at once, so later
            // calls work with a persisted map.
            _savedData = _loadSavedDataFunc(ID);

            if (_savedData == null)
            {
                _savedData = new Dictionary<int, long>();
                SaveData();
            }

            return _savedData;
        }

        /// <summary>
        /// Counts slots whose requirements are not empty. Autofill and the autocraft count walk
        /// slots 1 to this number, so they assume the non-empty slots come first.
        /// </summary>
        public int GetNumberOfActiveSlots()
        {
            var number = 0;

            var slotsRequirements = GetSlotsRequirements();

            for (int i = 0, count = slotsRequirements.Count; i < count; i++)
            {
                var requirements = slotsRequirements[i];
                if (requirements.IsEmpty)
                    continue;

                number++;
            }

            return number;
        }

        /// <summary>
        /// Builds new requirement objects from Data on every call; nothing is cached, so each slot
        /// lookup pays this cost.
        /// </summary>
        private List<CraftSlotRequirements> GetSlotsRequirements()
        {
            var requirements = new List<CraftSlotRequirements>();
            foreach (var requirement in Data.SlotRequirements)
                requirements.Add(Create<CraftSlotRequirements>(requirement));

            return requirements;
        }

        /// <summary>
        /// Gets Slot requirements from listed once, index should start from 1.
        /// </summary>
        /// <param name="slotNumber">number of requirement.</param>
        /// <returns>Requirements for item - may be null.</returns>
        public CraftSlotRequirements GetSlotRequirements(int slotNumber)
        {
            if (slotNumber <= 0)
                return null;

            var slotRequirements = GetSlotsRequirements();

            return (slotNumber - 1) >= slotRequirements.Count ? null : slotRequirements[slotNumber - 1];
        }

        /// <summary>
        /// Get sub challenge inserted items.
        /// </summary>
        /// <param name="skipAutoInserted">Determines if to skip auto inserted items.</param>
        /// <returns>Dictionary containing inserted items.</returns>
        public Dictionary<int, IItemModel> GetInsertedItems(bool skipAutoInserted = false)
        {
            var dataDictionary = GetSavedData();

            if (dataDictionary == null)
                return null;

            var slotsRequirements = GetSlotsRequirements();

            var items = new Dictionary<int, IItemModel>();
            var indexesToRemove = new List<int>();

            var addedAutoItems = 0;

            foreach (var itemEntry in dataDictionary.Each())
            {
                var item = GameMaster.World.Items.GetItem(itemEntry.Value);

                if (item == null)
                {
                    indexesToRemove.Add(itemEntry.Key);
                    continue;
                }

                if (item.IsEquippedAnywhere())
                {
                    indexesToRemove.Add(itemEntry.Key);
                    continue;
                }

                if (!SubChallengeCraftRequirements.IsMeetingConditionsToInsert(item))
                {
                    indexesToRemove.Add(itemEntry.Key);
                    continue;
                }

                items[itemEntry.Key] = item;
            }

            // Second pass over the slot definitions: it clears empty slots, checks placed items
            // against their slot and fills slots that name a fixed item.
            if (slotsRequirements != null)
            {
                for (var i = 0; i < slotsRequirements.Count; i++)
                {
                    var index = i + 1;

                    var slotRequirements = slotsRequirements[i];

                    // Slot index = list position + 1, matching GetSlotRequirements.
                    if (slotRequirements == null || slotRequirements.IsEmpty)
                    {
                        indexesToRemove.Add(index);
                        continue;
                    }

                    // With skipAutoInserted, fixed-item slots are removed from the saved map as
                    // well as from the result, not just hidden.
                    if (skipAutoInserted && slotRequirements.Item != null)
                    {
                        indexesToRemove.Add(index);
                        continue;
                    }

                    IItemModel itemInSlot;
                    if (items.TryGetValue(index, out itemInSlot))
                    {
                        // A slot with a fixed item keeps its entry even when the placed item fails
                        // the checks, because the template search below replaces it.
                        if (!slotRequirements.IsMeetingRequirements(itemInSlot, true) &&
                            slotRequirements.Item == null)
                        {
                            indexesToRemove.Add(index);
                            continue;
                        }
                    }

                    if (slotRequirements.Item == null)
                        continue;

                    // Fixed-item slots are always refilled from the inventory by template and
                    // minimum boost and enhance level, overwriting whatever id was saved there.
                    var foundItem = FindFirstItemByTemplate(
                        slotRequirements.Item.TemplateID,
                        slotRequirements.BoostLevel,
                        slotRequirements.EnhanceLevel,
                        true);

                    if (foundItem != null)
                    {
                        dataDictionary[index] = foundItem.ID;
                        items[index] = foundItem;
                        addedAutoItems++;
                    }
                    else
                        indexesToRemove.Add(index);
                }
            }

            // Removal runs after both passes, so no dictionary is changed while it is being
            // enumerated.
            foreach (var index in indexesToRemove.Each())
            {
                items.Remove(index);
                dataDictionary.Remove(index);
            }

            // Persists only when something was pruned or auto-filled, so plain reads do not
            // trigger a save.
            if (indexesToRemove.Count > 0 || addedAutoItems > 0)
                SaveData();

            return items;
        }

        /// <summary>
        /// Determines if whole craft is able to craft.
        /// </summary>
        /// <returns>Determines if whole craft is able to craft.</returns>
        public bool IsAbleToCraft()
        {
            // A completed craft can be crafted again only when it is unlimited.
            if (IsCompleted() && !IsUnlimited)
                return false;

            var insertedItems = GetInsertedItems();

            var itemsList = new List<IItemModel>();
            foreach (var valuePair in insertedItems.Each())
            {
                itemsList.Add(valuePair.Value);
                var requirements = GetSlotRequirements(valuePair.Key);

                if (requirements == null)
                    continue;

                if (requirements.IsEmpty)
                    continue;

                if (!requirements.IsMeetingRequirements(valuePair.Value, true))
                    return false;
            }

            // Per-slot checks pass only when every placed item meets its own slot; the craft-wide
            // requirements are then checked against all placed items together.
            return SubChallengeCraftRequirements.AreAllRequirementsMeetingConditions(itemsList);
        }

        /// <summary>
        /// Gets all items which can be inserted into craft (including already inserted).
        /// </summary>
        /// <returns>list of items.</returns>
        private IList<IItemModel> GetItemsToInsert(bool ignoreInserted = false)
        {
            var gearItems = GetGearItemsForCraft();

            if (gearItems == null)
            {
                Log.Message(MessageType.Warning, "list of items is null.");
                return null;
            }

            var listOfItems = gearItems.ToList();

            // Already-inserted items are removed so they are not offered twice. The loop runs
            // backward so RemoveAt does not shift indexes still to be checked.
            if (!ignoreInserted)
            {
                var insertedItems = GetInsertedItems();
                var insertedList = new List<IItemModel>(insertedItems.Values);
                for (var i = listOfItems.Count - 1; i >= 0; i--)
                {
                    if (listOfItems[i] == null)
                        continue;

                    if (insertedList.Contains(listOfItems[i]))
                        listOfItems.RemoveAt(i);
                }
            }

            return listOfItems;
        }

        /// <summary>
        /// Determines if sub challenge is in progress - already sacrificed something.
        /// </summary>
        public bool IsInProgress()
        {
            if (IsCompleted())
                return false;

            // Only slots without a fixed item count, so auto-filled slots alone never make the
            // craft look in progress.
            var items = GetInsertedItems(true);
            return items != null && items.Count > 0;
        }

        /// <summary>
        /// Determines if sub challenge is completed.
        /// </summary>
        /// <returns>determines sub challenge state.</returns>
        public bool IsCompleted()
        {
            var craftProgress = GameMaster.World.ChallengeCrafts.Progresses.GetById(Data.ChallengeParentID);
            if (craftProgress == null)
                return false;

            return craftProgress.IsCompleted(ID);
        }

        /// <summary>
        /// Gets all items which can be inserted into requirement slot.
        /// </summary>
        /// <param name="slotNumber">index of slot starting from 1.</param>
        /// <param name="ignoreInserted">Optional - to not check if other selected items tmp ids are overlapping.</param>
        /// <param name="isForAutocraft">Optinal - to filter items which can be used for autocraft.</param>
        /// <returns>List of all items which can be insterted.</returns>
        public List<IItemModel> GetItemsToInsertIntoSlot(
            int slotNumber,
            bool ignoreInserted = false,
            bool isForAutocraft = false)
        {
            var itemsList = new List<IItemModel>();

            var requirements = GetSlotRequirements(slotNumber);

            if (requirements == null || requirements.IsEmpty)
                return itemsList;

            var list = GetItemsToInsert(ignoreInserted).ToList();

            foreach (var item in list.Each())
            {
                if (!requirements.IsMeetingRequirements(item, true))
                    continue;

                // Items with a battle event multiplier above 1 are left out of autocraft.
                if (isForAutocraft && item.GetBattleEventMultiplier() > 1)
                    continue;

                if (SubChallengeCraftRequirements.IsMeetingConditionsToInsert(item))
                    itemsList.Add(item);
            }

            return itemsList;
        }

        /// <summary>
        /// Gets all items, which lacks because of not accepted requirement.
        /// </summary>
        /// <param name="slotNumber">index of slot starting from 1.</param>
        /// <returns>List of all items which can't be insterted.</returns>
        public List<IItemModel> GetItemsNotAbleToInsertBecauseOfRequirements(int slotNumber)
        {
            var itemsList = new List<IItemModel>();

            var requirements = GetSlotRequirements(slotNumber);

            if (requirements == null || requirements.IsEmpty)
                return itemsList;

            var list = GetItemsToInsert().ToList();

            foreach (var item in list.Each())
            {
                if (!requirements.IsMeetingTypeRequirement(item, true))
                    continue;

                if (!requirements.IsMeetingRequirements(item, true))
                {
                    itemsList.Add(item);
                    continue;
                }

                if (!SubChallengeCraftRequirements.IsMeetingConditionsToInsert(item))
                    itemsList.Add(item);
            }

            return itemsList;
        }

        /// <summary>
        /// Returns the last match in the search order, not the first. With both minimum levels at 0
        /// any level is accepted. Equipped items are always skipped, whatever skipEquipped says.
        /// </summary>
        public IItemModel FindFirstItemByTemplate(uint templateId, int minBoostLevel, int minEnhanceLevel,
            bool skipEquipped = false)
        {
            var found = FindItemsByTemplateId(templateId);

            var foundList = new List<IItemModel>();

            for (int i = 0, count = found.Length; i < count; i++)
            {
                var item = found[i];
                if (item.TemplateID == templateId)
                {
                    if (item.IsEquippedAnywhere())
                        continue;

                    if (minEnhanceLevel == 0 && minBoostLevel == 0)
                    {
                        foundList.Add(item);
                    }
                    else if (item.BoostLevel >= minBoostLevel && item.EnhanceLevel >= minEnhanceLevel)
                    {
                        foundList.Add(item);
                    }
                }
            }

            return foundList.Count >= 1 ? foundList[foundList.Count - 1] : null;
        }

        public bool InsertItem(int slotNumber, long itemToInsert)
        {
            // Ids that do not resolve to a GearItem become null, and the insert then fails.
            var item = GameMaster.World.Items.GetItem(itemToInsert);
            return InsertItem(slotNumber, item);
        }

        /// <summary>
        /// Executes craft, by removing amount of needed items from inventory, instead of items.
        /// </summary>
        /// <param name="markAsCompleted"></param>
        public bool Craft(bool markAsCompleted = true)
        {
            if (!IsAbleToCraft())
                return false;

            var insertedItems = GetInsertedItems();

            if (insertedItems == null)
                return false;

            // Wearables and orbs are removed whole. Parts and usables lose the slot's Amount, and
            // nothing happens when Amount is 0 or less. Items of other kinds are left untouched.
            foreach (var insertedPair in insertedItems.Each())
            {
                if (insertedPair.Value.IsWearable() || insertedPair.Value.IsOrb)
                {
                    GameMaster.World.Items.RemoveItem(insertedPair.Value.ID);
                    continue;
                }

                if (insertedPair.Value.IsPart || insertedPair.Value.IsUsable())
                {
                    var requirement = GetSlotRequirements(insertedPair.Key);
                    if (requirement != null && requirement.Amount > 0)
                    {
                        // The amount is cast to GearItem; values that are not GearItem are passed
                        // as null.
                        GameMaster.World.Items.ChangeItemAmount(insertedPair.Value as GearItem, -requirement.Amount);
                    }
                    continue;
                }
            }

            // Completion is marked only when markAsCompleted is set and the parent progress
            // exists; the request is sent either way.
            var challengeCraft = GameMaster.World.ChallengeCrafts.Progresses.GetById(ParentChallengeID);
            if (challengeCraft != null && markAsCompleted)
                challengeCraft.SetAsDone(ID);

            var items = new List<IItemModel>();
            // The request lists items in slot order 1..MAXIMUM_SLOTS_NUMBER; items in slots above
            // that number are consumed but not reported.
            for (var i = 1; i <= MAXIMUM_SLOTS_NUMBER; i++)
            {
                IItemModel itemModel;
                if (insertedItems.TryGetValue(i, out itemModel))
                {
                    Log.Message(MessageType.Debug, "Item Inserted at index: ", i, " have tmpID:", itemModel.TemplateID);
                    items.Add(itemModel);
                }
            }

            GameMaster.Network.SendRequest(new CraftingChallengeCraftRequest(ParentChallengeID, ID, items), null, false, true);
            return true;
        }

        /// <summary>
        /// Gets average potential of items inserted into slot - for display purposes only.
        /// </summary>
        /// <param name="forcedItems">if we want to use other items than currently are inserted.</param>
        /// <returns></returns>
        public float GetAveragePotential(Dictionary<int, IItemModel> forcedItems = null)
        {
            var insertedItems = forcedItems ?? GetInsertedItems();

            float potential = 0;
            float cnt = 0;
            foreach (var item in insertedItems.Each())
            {
                var potentialItem = item.Value;
                if (potentialItem == null) continue;
                if (potentialItem.Potential == 0) continue;

                potential += potentialItem.TotalPotential;
                ++cnt;
            }

            // cnt is a float count, so the check uses a tolerance; no counted items yields 0
            // instead of dividing by zero.
            var result = GMath.AlmostEquals(cnt, 0f, 0.1f) ? 0 : potential / cnt;
            return result;
        }

        public string GetAveragePotentialText(Dictionary<int, IItemModel> forcedItems = null)
        {
            var averagePotential = GetAveragePotential(forcedItems);
            return TruncatePotential(averagePotential).ToString("0.0");
        }
        
        /// <summary>
        /// Truncates potential to one decimal place.
        /// </summary>
        /// <param name="potential"></param>
        /// <returns></returns>
        public static float TruncatePotential(float potential)
        {
            return (float)(Math.Truncate(10 * potential) / 10);
        }
        
        /// <summary>
        /// Calculates how many crafts would perform autocraft.
        /// </summary>
        /// <returns>count of possible crafts - max (long)</returns>
        public int GetPossibleAutoCraftCount()
        {
            var activeSlotCount = GetNumberOfActiveSlots();
            var allPossibleItems = new List<IItemModel>();

            // Items are collected without duplicates across slots, since one item may fit several
            // slots and can be used only once.
            for (int i = 1, count = activeSlotCount; i <= count; i++)
            {
                var slot = i;
                // ignoreInserted is true here, so items already placed still count toward possible
                // crafts. Items with a battle event multiplier above 1 are excluded.
                var items = GetItemsToInsertIntoSlot(slot, true, true);

                if (items == null)
                    continue;

                foreach (var item in items)
                {
                    if (allPossibleItems.Contains(item))
                        continue;

                    allPossibleItems.Add(item);
                }
            }

            // Integer division happens before Round, so the fraction is already lost: 7 distinct
            // items over 3 slots gives 2.
            return activeSlotCount > 0 ? GMath.Round(allPossibleItems.Count / activeSlotCount) : 0;
        }

        /// <summary>
        /// Tries to auto fill every free slot in craft with first possible item.
        /// </summary>
        /// <param name="ignoreEquipped">determines if we want to use non equipped items</param>
        /// <param name="insertToSlot">debug purposes only - default always should be true.</param>
        /// <returns>Determines if operation was successful.</returns>
        public bool TryAutoFillAllSlots(bool ignoreEquipped = false, bool insertToSlot = true)
        {
            GLog.Info($"-- Auto filling items in subCraft: {ID}, challengeCraft: {ParentChallengeID}");
            var activeSlotCount = GetNumberOfActiveSlots();
            var insertedItems = GetInsertedItems();
            var result = false;
            for (int i = 1, count = activeSlotCount; i <= count; i++)
            {
                GLog.Info($"-- Slot Number: {i}");
                var slot = i;
                // Occupied slots are kept unless ignoreEquipped is set, in which case they are
                // refilled.
                if (insertedItems.ContainsKey(slot) && !ignoreEquipped)
                {
                    GLog.Info($"Already equipped item at slot number");
                    continue;// if it's not filled properly - proceed anyway
                }

                // Items already placed in other slots are excluded here, so autofill will not put
                // the same item in two slots.
                var items = GetItemsToInsertIntoSlot(slot, false, true);
                if (items == null || items.Count <= 0)
                {
                    GLog.Info($"There are no items to insert into ");
                    continue;// if it's not filled properly - proceed anyway
                }

                // Sorting by rarity and then reversing puts the highest rarity first, and the
                // first item that inserts wins the slot.
                items.Sort((x, y) => x.CompareTo(y, InventorySort.Rarity));

                items.Reverse();

                for (int j = 0, count2 = items.Count; j < count2; j++)
                {
                    var item = items[j];

                    if (item == null)
                    {
                        GLog.Warning($"Somehow item in sorted list is null");
                        continue;
                    }

                    // With insertToSlot false nothing is inserted, yet the slot still counts as
                    // filled and result becomes true.
                    if (insertToSlot && !InsertItem(slot, item))
                    {
                        GLog.Warning($"Couldn't insert items into slots");
                        continue;
                    }

                    GLog.Info($"Inserted item id: {item.ID}");
                    result = true;
                    break;
                }
            }

            return result;
        }
    }
}

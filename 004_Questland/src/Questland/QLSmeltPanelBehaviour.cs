/*
 * Runs the smelt panel, where the player fills up to six slots with smeltable gear in exchange for
 * upgrade currency. Chosen items live in _selectedItems keyed by slot index, and icons are cached
 * per slot in _spawnedIcons. Changes go through SetItem or the inventory popup's close handler,
 * after which RefreshCountOfCurrency totals the currency by quality and redraws the reward icon.
 * Enabling the panel clears every slot. SmeltItems removes the items locally, claims and shows the
 * reward and resets the panel, and only then sends the smelt request.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLSmeltPanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Caps how many items the inventory popup may select and how many slots the close handler
        /// scans.
        /// </summary>
        private const int MAX_SMELT_SLOTS = 6;
        
        [SerializeField] private List<Button>          _slotsButtons;
        [SerializeField] private List<GameObject>      _emptySlots;
        [SerializeField] private List<RectTransform>   _iconParents;
        [SerializeField] private RectTransform         _recivedItemIconContainer;
        [SerializeField] private QLButtonLoader        _smeltButton;
        [SerializeField] private QLButtonLoader        _addGear;

        /// <summary>
        /// Maps slot index to the chosen item. A key exists only for filled slots, so Count is the
        /// number of items to smelt.
        /// </summary>
        private readonly Dictionary<int, GearItem>     _selectedItems = new Dictionary<int, GearItem>();
        /// <summary>
        /// Icons are hidden rather than destroyed on clear, and are reused by slot index.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon>   _spawnedIcons  = new Dictionary<int, QLItemIcon>();
        /// <summary>
        /// A running total that RefreshCountOfCurrency recomputes from scratch and ClearAllSlots
        /// sets to zero.
        /// </summary>
        private          int                           _countOfCalculatedItemUpgradeCurrencyAmount = 0;
        private          QLItemIcon                    _itemUpgradeCurrencyIconBehaviour;

        protected override void OnEnable()
        {
            // Reset runs before base OnEnable, so the panel opens empty each time.
            Reset();
            base.OnEnable();
        }

        private void Reset()
        {
            ClearAllSlots();
            Setup();
        }

        private void Setup()
        {
            // The Unity null check stops work when this runs from a callback after the panel's
            // object is gone.
            if (this == null || this.Destroyed()) return;
            SetButtonsDelegate();
            SetupItemUpgradeCurrency();
            SetupButtons();
        }

        private void SetupItemUpgradeCurrency()
        {
            if (_recivedItemIconContainer == null) return;
            QLItemIcon iconBehaviour = GetIcon(_recivedItemIconContainer, ref _itemUpgradeCurrencyIconBehaviour);
            // With nothing selected the reward icon is hidden. Otherwise it shows a currency item
            // holding the computed amount, sized to the container width.
            if (_selectedItems.Count <= 0)
            {
               iconBehaviour.gameObject.Deactivate();
               return;
            }
            GearItem currencyforSmelting = GearItem.CreateUpgradeCurrencyItemWithAmount(_countOfCalculatedItemUpgradeCurrencyAmount);

            QLItemIcon.Config config = new QLItemIcon.Config
            {
                Item = currencyforSmelting,
                IconSize = (int) _recivedItemIconContainer.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | 
                                   QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Level   
                
            };
            
            iconBehaviour.gameObject.Activate();
            iconBehaviour.Set(config);
        }
        
        private void RefreshCountOfCurrency()
        {
            // Sums the configured amount for each selected item's quality. For example, two items
            // whose quality maps to 5 give a total of 10.
            _countOfCalculatedItemUpgradeCurrencyAmount = 0;
            foreach (var item in _selectedItems.Each())
            {
                if (item.Value != null)
                {
                    _countOfCalculatedItemUpgradeCurrencyAmount +=  GameMaster.World.Config.GetCurrencyAmountForSmeltedItem(item.Value.Quality);
                }
            }
            SetupItemUpgradeCurrency();
        }

        private void SetButtonsDelegate()
        {
            for (int i = 0, count = _slotsButtons.Count; i < count; i++)
            {
                // Listeners are cleared before adding, so repeated Setup calls on each enable and
                // each popup close don't stack handlers.
                _slotsButtons[i].onClick.RemoveAllListeners();
                _slotsButtons[i].onClick.AddListener(ShowAvailableItemsToChoose);
            }
        }

        private void ShowAvailableItemsToChoose()
        {
            if (this == null || this.Destroyed()) return;
            // Offers every smeltable item not yet selected plus the selected ones, and passes the
            // latter as preselected. The popup stays open while the player selects.
            HashSet<long> itemsToChoose = new HashSet<long>(GetAvailableItems());
            List<GearItem> selecteditems = new List<GearItem>(_selectedItems.Values);
            List<long> selectedItems = new List<long>();
            for (int i = 0, count = selecteditems.Count; i < count; i++)
            {
                itemsToChoose.Add(selecteditems[i].ID);
                selectedItems.Add(selecteditems[i].ID);
            }
            QLHeroInventoryPopupBehaviour.Config config = new QLHeroInventoryPopupBehaviour.Config
            {
                SelectedItems = selectedItems,
                ItemsToChoose = itemsToChoose,
                HowManyCanBeSelected = MAX_SMELT_SLOTS,
                CloseOnSelected = false,
                ReverseSort = true,
            };

            PopupManager.Instance.ShowPopup(
                PopupType.HeroInventory,
                config, onOpened: null,
                onClosed: () =>
                {
                    // The close handler works on the same selectedItems list that was passed to
                    // the popup as SelectedItems.
                    if (this == null || this.Destroyed()) return;
                    List<int> emptySlots = new List<int>();
                    //clear wrong
                    for (int i = 0; i < MAX_SMELT_SLOTS; i++)
                    {
                        // First pass: a slot whose item is still in the list keeps it, and that id
                        // is dropped from the list. Any other slot is cleared and recorded as
                        // empty. Example: slots 0 and 1 hold A and B and the list is [B, C]; slot
                        // 0 empties, slot 1 keeps B, and the list becomes [C].
                        if (_selectedItems.ContainsKey(i) && selectedItems.Contains(_selectedItems[i].ID))
                        {
                            selectedItems.Remove(_selectedItems[i].ID);
                        }
                        else
                        {
                            if (_selectedItems.ContainsKey(i) && _selectedItems[i] != null)
                            {
                                _emptySlots[i].gameObject.SetActive(true);
                                _spawnedIcons[i].gameObject.SetActive(false);
                                _selectedItems.Remove(i);
                            }

                            // Never-filled slots are recorded too, so emptySlots ends up in
                            // ascending index order.
                            emptySlots.Add(i);
                        }
                    }

                    //fill empty with items to add
                    for (int i = 0, count = selectedItems.Count;  i < count && i < MAX_SMELT_SLOTS; i++)
                    {
                        GearItem item = GameMaster.World.Items.GetItem(selectedItems[i]);
                        if (item == null || _selectedItems.ContainsValue(item)) continue;
                        if (emptySlots.Count <= 0) break;
                        SetItem(emptySlots[0], selectedItems[i]);
                        emptySlots.RemoveAt(0);
                    }
                    RefreshCountOfCurrency();
                    // Setup re-registers the slot buttons and refreshes the reward icon and button
                    // states after the changes.
                    Setup();
                });
        }

        private void SetItem(int slotIndex, long id)
        {
            // An index beyond either slot list is rejected with a warning.
            if (slotIndex >= _emptySlots.Count || slotIndex >= _iconParents.Count)
            {
                if (slotIndex < _emptySlots.Count) _emptySlots[slotIndex].gameObject.SetActive(true);
                Log.Message(MessageType.Warning, "slot index bigger than slots number");
                return;
            }

            // The item is looked up in hero gear, while the close handler's check uses world
            // items.
            GearItem itemToSet = GameMaster.Hero.Gear.GetItem(id);
            if (itemToSet == null)
            {
                _emptySlots[slotIndex].gameObject.SetActive(true);
                Log.Message(MessageType.Warning, "selected item is null, id: " + id);
                return;
            }
            _emptySlots[slotIndex].gameObject.SetActive(false);

            QLItemIcon iconBehaviour = GetIconBehaviour(slotIndex);
            if (iconBehaviour == null)
            {
                Log.Message(MessageType.Warning, $"icon for slot index = {slotIndex} is null");
                return;
            }
            // The item is stored only once its icon exists, so every entry added here has an icon
            // in _spawnedIcons.
            _selectedItems[slotIndex] = itemToSet;
            QLItemIcon.Config config = new QLItemIcon.Config
            {
                Item = itemToSet,
                IconSize = (int) _iconParents[slotIndex].sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | 
                                   QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected | 
                                   QLItemIcon.RemovableElement.Amount|
                                   QLItemIcon.RemovableElement.Level    
            };
            iconBehaviour.Set(config);

            // Each call recomputes the whole total, so FillItems refreshes once per item it
            // places.
            RefreshCountOfCurrency();
            
            SetupButtons();
        }

        private QLItemIcon GetIconBehaviour(int i)
        {
            if (_spawnedIcons.ContainsKey(i) && _spawnedIcons[i] != null)
            {
                // A cached icon is reactivated, because clearing hides icons instead of destroying
                // them.
                _spawnedIcons[i].gameObject.SetActive(true);
                return _spawnedIcons[i];
            }

            // A null result is still stored, so the next call finds a null entry and tries
            // creating the icon again.
            _spawnedIcons[i] = ResourceLoader.CreateIcon(_iconParents[i]);
            
            if (_spawnedIcons[i] == null)
            {
                Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
                return null;
            }

            return _spawnedIcons[i];
        }

        private void SetupButtons()
        {
            if (_addGear == null || _smeltButton == null) return;
            // Add is enabled only while unselected smeltable items remain, and smelt only while at
            // least one item is selected.
            _addGear.IsEnabled = GetAvailableItems().Count > 0;
            _smeltButton.IsEnabled = _selectedItems.Count > 0;
        }

        private void ClearAllSlots()
        {
            for (int i = 0, count = _emptySlots.Count; i < count; i++)
            {
                _emptySlots[i].gameObject.SetActive(true);
            }
            _countOfCalculatedItemUpgradeCurrencyAmount = 0;
            _selectedItems.Clear();
            DestroyAllIcons();
        }

        private void DestroyAllIcons()
        {
            // Only deactivates the icons, keeping them in _spawnedIcons for GetIconBehaviour to
            // reuse.
            foreach (var item in _spawnedIcons.Each())
            {
                item.Value.gameObject.SetActive(false);
            }
        }

        public void SmeltItems()
        {
            if (_selectedItems.Count <= 0)
            {
                // An empty selection shows the smelt alert instead of smelting.
                AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_SMELT);
                return;
            }
            Reward reward = new Reward();
            // The reward is built from the total computed before Reset zeroes it.
            GearItem currencyforSmelting = GearItem.CreateUpgradeCurrencyItemWithAmount(_countOfCalculatedItemUpgradeCurrencyAmount);
            if (currencyforSmelting != null)
            {
                reward.AddCustomItems(new List<GearItem>()
                {
                     currencyforSmelting
                });
            }
            List<long> smeltingList = new List<long>();
            // Ids are collected and the items removed from world items before the request goes
            // out. Reset then clears the slots, and the request has no response handler attached.
            foreach (var item in _selectedItems.Each())
            {
                smeltingList.Add(item.Value.ID);
                GameMaster.World.Items.RemoveItem(item.Value.ID);
            }
            if (currencyforSmelting != null)
            {
                reward.Claim();
                reward.Show();
            }
            Reset();
            GameMaster.Network.SendRequest(new CraftingItemsSmeltRequest(smeltingList));
        }

        public List<long> GetAvailableItems()
        {
            // Lists ids of smeltable gear not already in a slot. A null list from gear gives an
            // empty result.
            List<long> list = new List<long>();
            List<GearItem> items = GameMaster.World.Hero.Gear.GetSmeltableItems();
            if (items == null) return list;
            for (int i = 0, count = items.Count; i < count; i++)
            {
                GearItem item = items[i];
                if (_selectedItems.ContainsValue(item)) continue;
                list.Add(item.ID);
            }

            return list;
        }

        public void FillItems()
        {
            // Auto-fills free slots in slot order from the available items, taking only Common and
            // Uncommon quality. A skipped id is removed and i-- retries the same slot with the
            // next id, and filling stops when the list runs out. Example: available [rare, common]
            // with slot 0 free drops the rare, then places the common in slot 0.
            List<long> list = GetAvailableItems();
            
            for (int i = 0, count = _iconParents.Count; i < count; i++)
            {
                if (_selectedItems.ContainsKey(i) && _selectedItems[i] != null) continue;
                if (list.Count <= 0) return;
                GearItem item= GameMaster.World.Hero.Gear.GetItem(list[0]);
                if (item == null)
                {
                    list.RemoveAt(0);
                    i--;
                    continue;
                }

                if (item.Quality != GearItem.ItemQuality.Common && item.Quality != GearItem.ItemQuality.Uncommon)
                {
                    list.RemoveAt(0);
                    i--;
                    continue;
                }
                
                SetItem(i, list[0]);
                list.RemoveAt(0);
            }
        }
        
        private QLItemIcon GetIcon(RectTransform parentforIcon, ref QLItemIcon itemIconBehaviour)
        {
            // Creates the icon under the parent on first use and stores it through the ref field,
            // so later calls return the same icon.
            if (itemIconBehaviour != null)
            {
                return itemIconBehaviour;
            }
            itemIconBehaviour = ResourceLoader.CreateIcon(parentforIcon);
            return itemIconBehaviour;
        }
        
    }
}

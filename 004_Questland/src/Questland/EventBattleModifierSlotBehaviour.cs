/*
 * Requirement slot for battle event multipliers, built on ChallengeCraftRequirementSlot. Setup
 * binds a BattleEventMultiplierSlot, plus a HeroProfile in the first overload, and passes the
 * slot's requirements to the base Setup. The inserted item comes from the profile when the
 * component is marked as a hero profile slot, otherwise from the slot; candidate items always come
 * from the slot. A click opens the filtered hero inventory popup for a single pick. The chosen id
 * is inserted, or taken off for id 0, after which OnItemChanged fires and an ItemChanged event is
 * raised on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class EventBattleModifierSlotBehaviour : ChallengeCraftRequirementSlot
    {
        [SerializeField] private GameObject _lineLeft;
        [SerializeField] private GameObject _lineRight;
        [SerializeField] private GameObject _gearSlotIcon;
        [SerializeField] private GameObject[] _gearSlotEquipSlotsIcons;
        [SerializeField] private bool _isHeroProfileSlot;

        private BattleEventMultiplierSlot _slot;
        private HeroProfile _profile;
        /// <summary>
        /// Lets OnItemSelected apply only the first selection per popup opening. It is reset to
        /// false just before the popup is shown.
        /// </summary>
        private bool _isSent;

        public void TemplateSpawner_OnSpawned(OnSpawnedMessageParams parameters)
        {
            // Templates spawned in any column other than 0 hide the left line object.
            if (parameters.Column != 0)
            {
                _lineLeft.SetActive(false);
            }
        }

        public override void OnClickButton()
        {
            // Hero profile slots go to OpenHeroItemFromTheProfile instead of the filter popup.
            if (_isHeroProfileSlot)
            {
                OpenHeroItemFromTheProfile();
                return;
            }

            // The lock is set when the popup opens and cleared in its close callback, so further
            // clicks cannot open a second popup meanwhile.
            if (IsFilterPopupOpenLocked)
            {
                return;
            }
            var itemsPossibleToInsert = GetItemsPossibleToInsert();
            var itemsThatNotSuitable = GetItemsNotPossibleToInsert();

            // Item ids are gathered into sets for the popup's ItemsToChoose and ItemsNotActive.
            // GetItemsNotPossibleToInsert here always returns an empty list, so unsuitableItems
            // stays empty.
            var unsuitableItems = new HashSet<long>();
            var suitableItems = new HashSet<long>();
            // GetItemsPossibleToInsert returns null when no slot is bound, which ends the click
            // here.
            if(itemsPossibleToInsert == null || itemsThatNotSuitable == null)
            {
                return;
            }
            for (int i = itemsPossibleToInsert.Count - 1; i >= 0; i--)
            {
                var item = itemsPossibleToInsert[i];
                suitableItems.Add(item.ID);
            }

            for (int i = itemsThatNotSuitable.Count - 1; i >= 0; i--)
            {
                var item = itemsThatNotSuitable[i];
                unsuitableItems.Add(item.ID);
            }
            var itemToSetup = TryGetInsertedItem();

            // When nothing fits, nothing is inserted, and a requirement check left an error text,
            // that text is shown as an alert. It is then cleared so the same message is not
            // repeated on the next click.
            if (itemsPossibleToInsert.Count == 0 && itemToSetup == null && !string.IsNullOrEmpty(CraftSlotRequirements.LastErrorResult))
            {
                AlertManager.Instance.ShowAlert("T_CRAFT_REQ_ALERT_ATTRIBUTES_NOT_MET", CraftSlotRequirements.LastErrorResult);
                CraftSlotRequirements.LastErrorResult = string.Empty;
                return;
            }

            var filter = GameMaster.World.ItemFilters.GetFilter();
            if (filter == null)
            {
                Log.Message(MessageType.Warning, "Item filter is null");
                return;
            }
            // The lock is taken only after every early return, so a failed attempt never leaves it
            // set.
            IsFilterPopupOpenLocked = true;

            // The filter is narrowed by this slot's requirement before the popup uses it.
            filter.SetupFilter(null, _requirement);

            // One item can be selected and the popup closes on selection. User sorting is off in
            // favour of the BattleEventMultiplier order.
            var config = new QLFilteredInventoryPopupBehaviour.FilteredConfig
            {
                SelectedItems = null,
                OnItemSelectedAction = OnItemSelected,
                HowManyCanBeSelected = 1,
                CloseOnSelected = true,
                ItemsToChoose = suitableItems,
                ItemsNotActive = unsuitableItems,
                RemoveButton = true,
                Filter = filter,
                IsSortingEnabled = false,
                ForcedSortingType = InventorySort.BattleEventMultiplier
            };

            _isSent = false;

            PopupManager.Instance.ShowPopup(PopupType.HeroInventoryWithFilter, config, 
                () =>
                {
                    IsFilterPopupOpenLocked = false;
                    return;
                });
        }

        private void OpenHeroItemFromTheProfile()
        {
        }

        private void OnItemSelected(long id)
        {
            if (_isSent)
            {
                return;
            }
            _isSent = true;

            // An id of 0 means the item was removed: the slot takes it off and the gear slot icon
            // is hidden.
            if (id == 0)
            {
                if (_slot != null)
                {
                    _slot.TakeOff();
                }
                OnItemChanged.Invoke();
                // ItemChanged is raised on the next frame rather than immediately. Listeners
                // invoked through OnItemChanged run first.
                GameMaster.Events.RiseNextFrame(GameEventType.ItemChanged);
                SetupGearSlotIcon(null);
                return;
            }
            if (_slot != null)
            {
                _slot.InsertItem(id);
                // The icon is updated only when a slot is bound. Listeners and the event still
                // fire without one.
                SetupGearSlotIcon(GameMaster.World.Items.GetItem(id));
            }
            OnItemChanged.Invoke();
            GameMaster.Events.RiseNextFrame(GameEventType.ItemChanged);
        }

        protected override void SetupSlotCustom()
        {
            var item = TryGetInsertedItem();
            SetupGearSlotIcon(item);
        }

        private void SetupGearSlotIcon(IItemModel item)
        {
            // Unity's overloaded null check guards against running on a destroyed component.
            if (this == null || this.Destroyed())
            {
                return;
            }

            // The whole gear icon is hidden when there is no item, no requirement, or the
            // requirement names no equip slot.
            if (item == null || _requirement == null || _requirement.RequairedSlot == GearItem.EquipSlot.None)
            {
                _gearSlotIcon.SetActive(false);
                return;
            }
            _gearSlotIcon.SetActive(true);
            
            // Every equip slot icon is switched off first, so at most one shows afterwards.
            foreach (var slot in _gearSlotEquipSlotsIcons)
            {
                slot.SetActive(false);    
            }

            // The inspector array order is fixed: 0 chest, 1 hands, 2 head, 3 main hand, 4 off
            // hand, 5 ring, 6 legs, 7 talisman, 8 amulet. The array therefore needs nine entries.
            switch (_requirement.RequairedSlot)
            {
                case GearItem.EquipSlot.Head:
                    _gearSlotEquipSlotsIcons[2].SetActive(true);
                    break;
                case GearItem.EquipSlot.Chest:
                    _gearSlotEquipSlotsIcons[0].SetActive(true);
                    break;
                case GearItem.EquipSlot.Hands:
                    _gearSlotEquipSlotsIcons[1].SetActive(true);
                    break;
                case GearItem.EquipSlot.Legs:
                    _gearSlotEquipSlotsIcons[6].SetActive(true);
                    break;
                case GearItem.EquipSlot.Ring:
                    _gearSlotEquipSlotsIcons[5].SetActive(true);
                    break;
                case GearItem.EquipSlot.Amulet:
                    _gearSlotEquipSlotsIcons[8].SetActive(true);
                    break;
                case GearItem.EquipSlot.MainHand:
                    _gearSlotEquipSlotsIcons[3].SetActive(true);
                    break;
                case GearItem.EquipSlot.OffHand:
                    _gearSlotEquipSlotsIcons[4].SetActive(true);
                    break;
                case GearItem.EquipSlot.Talisman:
                    _gearSlotEquipSlotsIcons[7].SetActive(true);
                    break;
            }
        }

        public void Setup(BattleEventMultiplierSlot slot, HeroProfile profile)
        {
            if (slot == null)
            {
                // The cast selects the CraftSlotRequirements overload of the base Setup. The
                // previously bound _slot and _profile are not cleared here.
                Setup((CraftSlotRequirements)null);
                return;
            }
            _slot = slot;
            _profile = profile;
            Setup(slot.GetRequirements());
        }

        /// <summary>
        /// This overload binds no profile, so _profile keeps whatever an earlier call stored.
        /// </summary>
        public void Setup(BattleEventMultiplierSlot slot, bool isLast)
        {
            if (slot == null)
            {
                Setup(default(CraftSlotRequirements));
                return;
            }
            _slot = slot;
            Setup(slot.GetRequirements());
        }

        protected override IItemModel TryGetInsertedItem()
        {
            if (_isHeroProfileSlot)
            {
                // Profile slots read the item from the profile using the slot's row and id. This
                // needs both a profile and a slot, otherwise the result is null.
                return _profile != null && _slot != null ? _profile.GetInsertedMultiplierItem(_slot.Row, _slot.ID) : null;
            }
            return _slot != null ? _slot.GetInsertedItem() : null;
        }

        protected override List<IItemModel> GetItemsPossibleToInsert()
        {
            var items = _slot != null ? _slot.GetItemsPossibleToInsert() : null;

            return items;
        }

        protected override List<IItemModel> GetItemsNotPossibleToInsert()
        {
            // Always empty, so the popup greys out no items.
            return new List<IItemModel>();
        }

        protected override void SetupRequiredEmblem()
        {
            // The emblem is hidden when there is no requirement or the wearable set id is not
            // positive.
            if(_requirement == null || _requirement.WearableSetID <= 0)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            var emblemSetItem = GameMaster.World.WearableSets.GetSetIconItem(_requirement.WearableSetID);
            if (emblemSetItem == null)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            // _reqEmblemIcon is passed by ref, so GetIcon can assign the field it returns.
            var icon = GetIcon(ref _reqEmblemIcon, _reqEmblemIconParent);
            if (icon == null)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }
            var config = new QLItemIcon.Config
            {
                Item = emblemSetItem,
                IconSize = (int)_reqEmblemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
            };
            icon.Set(config);
            _reqEmblemIconParent.gameObject.Activate();
        }
    }
}

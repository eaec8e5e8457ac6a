/*
 * Renders one crafting-challenge slot in Unity UI and lets the player fill it. Each Setup overload
 * stores a CraftSlotRequirements, taken either from a SubChallengeCraft by slot number or passed
 * in directly, and then runs SetupSlot. SetupSlot calls each visual step in a fixed order, and
 * each step reads _requirement and, where needed, the inserted item to toggle labels, frames,
 * icons and markers. OnClickButton, which is also wired to the inserted item's icon, opens a
 * filtered inventory picker built from the sub-challenge's insertable and blocked items. The
 * picked item, or in multi-select mode the selection left when the popup closes, is written back
 * into the sub-challenge and the static OnItemChanged event is raised. Subclasses can override the
 * item lookups, the emblem display and a custom setup hook.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Questland
{
    public class ChallengeCraftRequirementSlot : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI _reqBoost;
        [SerializeField] protected TextMeshProUGUI _reqLevel;
        [SerializeField] protected TextMeshProUGUI _reqAmount;
        [SerializeField] protected TextMeshProUGUI _reqEnhance;
        [SerializeField] protected TextMeshProUGUI _plusSign;
        [SerializeField] protected QLItemQualityStarsBehaviour _stars;
        /// <summary>
        /// Indexed by equip slot in SetupReqEquipslot: Chest 0, Hands 1, Head 2, MainHand 3,
        /// OffHand 4, Ring 5, Legs 6, Talisman 7, Amulet 8, and index 10 for the part-only marker.
        /// Only index 10 is bounds-checked, so the list needs at least nine entries whenever a gear
        /// slot requirement is shown.
        /// </summary>
        [SerializeField] protected List<GameObject> _listOfSlotIcons;
        /// <summary>
        /// Indexed by quality minus Common minus one, so the first entry stands for the quality one
        /// step above Common.
        /// </summary>
        [SerializeField] protected List<GameObject> _orbFrames;
        /// <summary>
        /// Indexed by quality minus Common, so the first entry stands for Common.
        /// </summary>
        [SerializeField] protected List<GameObject> _partFrames;
        /// <summary>
        /// Indexed the same way as _partFrames: quality minus Common, with Common at index 0.
        /// </summary>
        [SerializeField] protected List<GameObject> _frames;
        /// <summary>
        /// Expected order is Attack, Defence, Health, Magic. With fewer than four entries,
        /// SetupStatType hides them all.
        /// </summary>
        [SerializeField] protected List<GameObject> _statTypes;
        [SerializeField] protected GameObject _universalGearPartFrame;
        [SerializeField] protected GameObject _universalOrbFrame;
        [SerializeField] protected GameObject _lockedSlotInfo;
        [SerializeField] protected RectTransform _itemIconParent;
        [SerializeField] protected RectTransform _reqItemIconParent;
        [SerializeField] protected RectTransform _reqEmblemIconParent;
        [SerializeField] protected GameObject _insertedItem;
        [SerializeField] protected GameObject _notInsertedItem;

        /// <summary>
        /// Created lazily by GetIcon under _itemIconParent and reused on every later Setup call.
        /// </summary>
        private QLItemIcon _icon;
        private QLItemIcon _reqItemIcon;
        /// <summary>
        /// Lazily created and protected, so subclasses can reuse it through GetIcon.
        /// </summary>
        protected QLItemIcon _reqEmblemIcon;

        protected CraftSlotRequirements _requirement;
        private SubChallengeCraft _subChallenge;
        /// <summary>
        /// Key passed to every sub-challenge slot method. It is -1 when the slot is set up from
        /// requirements alone.
        /// </summary>
        private int _slotNumber;

        /// <summary>
        /// Set just before the picker popup is shown and cleared by the popup's close callback, so
        /// repeated clicks cannot open a second picker while one is pending.
        /// </summary>
        protected bool IsFilterPopupOpenLocked = false;

        /// <summary>
        /// Static, so it is shared by every slot instance and outlives them. It is raised after any
        /// insert or removal made through this class.
        /// </summary>
        public static readonly UnityEvent OnItemChanged = new UnityEvent();

        /// <summary>
        /// When craft is null, _requirement is not reset and keeps the value from any earlier Setup
        /// call.
        /// </summary>
        public void Setup(SubChallengeCraft craft, int slotNumber)
        {
            _subChallenge = craft;
            _slotNumber = slotNumber;


            if (_subChallenge != null)
            {
                _requirement = _subChallenge.GetSlotRequirements(_slotNumber);
            }

            SetupSlot();
        }

        /// <summary>
        /// Clears the sub-challenge, so the default inserted-item lookups return null and
        /// OnClickButton returns early, which makes the slot display-only.
        /// </summary>
        public void Setup(CraftSlotRequirements requirements)
        {
            _subChallenge = null;
            _slotNumber = -1;

            _requirement = requirements;

            SetupSlot();
        }

        /// <summary>
        /// The steps are largely independent of each other. SetupSlotCustom runs last so a subclass
        /// sees every standard element already configured.
        /// </summary>
        private void SetupSlot()
        {
            SetupRequiredBoost();
            SetupRequiredEnhance();
            SetupRequiredAmount();
            SetupRequiredLevel();
            SetupQualityStars();
            SetupReqEquipslot();
            SetupReqQualityFrame();
            SetupOrbQualityFrame();
            SetupPartOnlyFrame();
            SetupInsertedItem();
            SetupRequiredItem();
            SetupStatType();
            SetupUniversalSlots();
            SetupLockedSlotIcon();
            SetupPlusSign();
            SetupRequiredEmblem();
            SetupSlotCustom();
        }


        protected virtual void SetupSlotCustom()
        {
        }

        /// <summary>
        /// Shows the wearable-set emblem only while nothing is inserted and the requirement names a
        /// set ID above zero. Every failed lookup hides the emblem parent instead of leaving a
        /// stale icon.
        /// </summary>
        protected virtual void SetupRequiredEmblem()
        {
            IItemModel insertedItem = TryGetInsertedItem();

            if (insertedItem != null || _requirement == null || _requirement.WearableSetID <= 0)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            // The set may have no icon item, which is handled right below.
            var item = GameMaster.World.WearableSets.GetSetIconItem(_requirement.WearableSetID);


            if (item == null)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }


            QLItemIcon icon = GetIcon(ref _reqEmblemIcon, _reqEmblemIconParent);
            if (icon == null)
            {
                _reqEmblemIconParent.gameObject.Deactivate();
                return;
            }

            // The icon is sized from its own parent's width, with level and amount badges
            // stripped.
            var cfg = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int) _reqEmblemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.Amount
            };

            icon.Set(cfg);

            _reqEmblemIconParent.gameObject.Activate();
        }


        /// <summary>
        /// Virtual so subclasses can supply an inserted item without a sub-challenge. The base
        /// version returns null when there is no sub-challenge.
        /// </summary>
        protected virtual IItemModel TryGetInsertedItem()
        {
            if (_subChallenge == null)
                return null;

            return _subChallenge.GetItemFromSlot(_slotNumber);
        }

        /// <summary>
        /// OnClickButton reads Count on this result without a null check, so an override must
        /// return a list whenever _subChallenge is set.
        /// </summary>
        protected virtual List<IItemModel> GetItemsPossibleToInsert()
        {
            if (_subChallenge == null)
                return null;

            return _subChallenge.GetItemsToInsertIntoSlot(_slotNumber, false, false);
        }

        /// <summary>
        /// Items returned here are shown in the picker but marked inactive, as opposed to left out.
        /// </summary>
        protected virtual List<IItemModel> GetItemsNotPossibleToInsert()
        {
            if (_subChallenge == null)
                return null;

            return _subChallenge.GetItemsNotAbleToInsertBecauseOfRequirements(_slotNumber);
        }


        /// <summary>
        /// A missing or empty requirement is shown as a locked slot.
        /// </summary>
        private void SetupLockedSlotIcon()
        {
            if (_requirement == null || _requirement.IsEmpty)
            {
                _lockedSlotInfo.Activate();
            }
            else
            {
                _lockedSlotInfo.Deactivate();
            }
        }


        /// <summary>
        /// Shows a stat icon only for an orb-only requirement that has a known stat and no specific
        /// item. For example, Defence activates _statTypes[1]; stat values outside the four cases
        /// activate nothing.
        /// </summary>
        private void SetupStatType()
        {
            if (_requirement == null || _requirement.Item != null || _requirement.OrbOnly == false || _requirement.RequiredOrbStat == GearItem.StatType.Unknown ||
                _statTypes.Count < 4) {

                for (int i = 0, count = _statTypes.Count; i < count; i++) {

                    var typeIcon = _statTypes[i];

                    typeIcon.Deactivate();
                }
                return;
            }


            switch (_requirement.RequiredOrbStat) {
                case GearItem.StatType.Attack:
                    _statTypes[0].Activate();
                    break;
                case GearItem.StatType.Defence:
                    _statTypes[1].Activate();
                    break;
                case GearItem.StatType.Health:
                    _statTypes[2].Activate();
                    break;
                case GearItem.StatType.Magic:
                    _statTypes[3].Activate();
                    break;
            }

        }

        /// <summary>
        /// Shows the exact item the slot demands. Tapping it opens ShowPopupItem for that item
        /// rather than the picker.
        /// </summary>
        private void SetupRequiredItem()
        {
            if (_requirement == null || _requirement.Item == null)
            {
                _reqItemIconParent.gameObject.Deactivate();
                return;
            }

            QLItemIcon icon = GetIcon(ref _reqItemIcon, _reqItemIconParent);

            GearItem requiredItem = _requirement.Item;
            if (requiredItem == null || icon == null)
            {
                _reqItemIconParent.gameObject.Deactivate();
                return;
            }


            _reqItemIconParent.gameObject.Activate();

            // Size is taken from _itemIconParent's width, the same as the inserted item's icon.
            // Level, enhance, price, amount and selection badges are removed.
            var cfg = new QLItemIcon.Config
            {
                Item = requiredItem,
                IconSize = (int)_itemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
                ColliderEnabled = true,
                OnItemSelected = l => ShowPopupItem(requiredItem),
                HoldActionEnabled = true,
                ShowAmountInPreview = false,
                IconType = IconType.Icon
            };
            icon.Set(cfg);
        }

        /// <summary>
        /// Shows the inserted item only while it still passes IsMeetingRequirements. Otherwise the
        /// empty-slot visuals appear even if the sub-challenge holds an item.
        /// </summary>
        private void SetupInsertedItem()
        {
            QLItemIcon icon = GetIcon(ref _icon, _itemIconParent);
            IItemModel itemFromSlot = TryGetInsertedItem();

            if (itemFromSlot == null || icon == null || _requirement.IsMeetingRequirements(itemFromSlot, true) == false)
            {
                _insertedItem.Deactivate();
                _notInsertedItem.Activate();
                return;
            }
            _insertedItem.Activate();
            _notInsertedItem.Deactivate();

            // The cast yields null for item models that are not GearItem. Tapping the icon reopens
            // the picker through OnClickButton.
            var cfg = new QLItemIcon.Config
            {
                Item = itemFromSlot as GearItem,
                IconSize = (int)_itemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount,
                ColliderEnabled = true,
                OnItemSelected = l => OnClickButton(),
                HoldActionEnabled = true,
                IconType = IconType.Icon
            };
            icon.Set(cfg);

        }

        /// <summary>
        /// Picks the popup by item kind, checked in order: gift box, usable, orb, then gear
        /// details. An item that is both a gift box and usable gets the package popup.
        /// </summary>
        private void ShowPopupItem(GearItem item) {
            if (item == null)
                return;


            if (item.IsGiftbox) {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config {
                    ItemToBuy = item
                });
            }
            else if (item.IsUsable()) {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config {
                    ItemToBuy = item
                });
            }
            else if (item.IsOrb) {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup {
                    Glyph = item,
                    ShowButtons = false
                });
            }
            else {
                // For a part, the details popup shows the combined whole item, and the part is
                // passed separately as ItemPart.
                var wholeItem = item.IsPart ? item.ShardCombineItem : item;

                if (item.IsPart) {
                    // Copies the part's Origin onto the whole item's data before it is displayed.
                    wholeItem.Data.Origin = item.Origin;
                }

                PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters {
                    Item = wholeItem,
                    ItemPart = item.IsPart ? item : null
                });
            }
        }


        /// <summary>
        /// Shows "+N", for example BoostLevel 3 gives "+3". The label is blank for zero, negative
        /// or empty requirements.
        /// </summary>
        private void SetupRequiredBoost()
        {
            if (_requirement == null || _requirement.BoostLevel <= 0 || _requirement.IsEmpty)
            {
                _reqBoost.text = string.Empty;
            }
            else
            {
                _reqBoost.text = string.Format("+{0}", _requirement.BoostLevel);
            }
        }

        /// <summary>
        /// Same rule as the boost label, for example EnhanceLevel 2 gives "+2".
        /// </summary>
        private void SetupRequiredEnhance()
        {
            if (_requirement == null || _requirement.EnhanceLevel <= 0 || _requirement.IsEmpty)
            {
                _reqEnhance.text = string.Empty;
            }
            else
            {
                _reqEnhance.text = string.Format("+{0}", _requirement.EnhanceLevel);
            }
        }

        /// <summary>
        /// Shows inserted versus required amount. With Amount 5, nothing inserted gives "0/5" and
        /// an inserted stack of 3 gives "3/5".
        /// </summary>
        private void SetupRequiredAmount()
        {
            if (_requirement == null || _requirement.Amount <= 0 || _requirement.IsEmpty)
            {
                _reqAmount.text = string.Empty;
            }
            else
            {
                IItemModel inserted = TryGetInsertedItem();
                _reqAmount.text = string.Format("{0}/{1}", (inserted != null ? inserted.Amount : 0), _requirement.Amount);
            }
        }

        /// <summary>
        /// Shows the bare number, for example UpgradeLevel 20 gives "20".
        /// </summary>
        private void SetupRequiredLevel()
        {
            if (_requirement == null || _requirement.UpgradeLevel <= 0 || _requirement.IsEmpty)
            {
                _reqLevel.text = string.Empty;
            }
            else
            {
                _reqLevel.text = _requirement.UpgradeLevel.ToString();
            }
        }

        /// <summary>
        /// Stars appear only for a gear-only quality requirement that has no specific item.
        /// </summary>
        private void SetupQualityStars()
        {
            if (_requirement == null || _requirement.QualityToChoose == GearItem.ItemQuality.Unknown || _requirement.IsEmpty || _requirement.GearOnly == false ||
                _requirement.Item != null) {
                _stars.gameObject.Deactivate();
            }
            else {
                _stars.SetQuality(_requirement.QualityToChoose, QLGrid.ChildAlign.Left);
            }
        }


        /// <summary>
        /// The plus sign is visible for a non-empty requirement without a specific item. Alpha is
        /// 0.25 only for an empty requirement that still names an equip slot; otherwise it is 1.
        /// </summary>
        private void SetupPlusSign()
        {
            _plusSign.gameObject.SetActive(_requirement != null && _requirement.IsEmpty == false && _requirement.Item == null);
            _plusSign.alpha = _requirement != null && (_requirement.IsEmpty && _requirement.RequairedSlot != GearItem.EquipSlot.Unknown) ? 0.25f : 1f;
        }

        /// <summary>
        /// Decision order: a missing or empty requirement shows the gear/part frame; a set quality
        /// or specific item shows neither frame; otherwise orb-only shows the orb frame and
        /// anything else shows the gear/part frame.
        /// </summary>
        private void SetupUniversalSlots()
        {
            if (_requirement == null || _requirement.IsEmpty)
            {
                _universalGearPartFrame.Activate();
                _universalOrbFrame.Deactivate();
                return;
            }


            if (_requirement.QualityToChoose != GearItem.ItemQuality.Unknown || _requirement.Item != null) {

                _universalGearPartFrame.Deactivate();
                _universalOrbFrame.Deactivate();
                return;
            }


            if (_requirement.OrbOnly == false) {
                _universalGearPartFrame.Activate();
                _universalOrbFrame.Deactivate();
            }
            else {
                _universalGearPartFrame.Deactivate();
                _universalOrbFrame.Activate();
            }
        }

        /// <summary>
        /// All slot icons are hidden first, so a reused slot shows no stale icon. The part-only
        /// marker and a gear slot icon can both end up active when PartOnly and GearOnly are both
        /// set.
        /// </summary>
        private void SetupReqEquipslot()
        {
            //SlotIcons Disable
            foreach (var icon in _listOfSlotIcons)
            {
                icon.Deactivate();
            }

            if (_requirement != null && _requirement.PartOnly && _requirement.Item == null)
            {
                // Index 10 is the fixed position of the part-only marker in _listOfSlotIcons.
                int pos = 10;//last
                if (_requirement.PartOnly && pos < _listOfSlotIcons.Count)
                {
                    _listOfSlotIcons[pos].SetActive(true);
                }
            }
            if (_requirement == null || _requirement.RequairedSlot == GearItem.EquipSlot.Unknown || _requirement.Item != null || _requirement.GearOnly == false || _requirement.IsEmpty)
            {
                return;
            }

            // EquipSlot values without a case, such as any added later, activate no icon.
            switch (_requirement.RequairedSlot)
            {
                case GearItem.EquipSlot.Head:
                    _listOfSlotIcons[2].SetActive(true);
                    break;
                case GearItem.EquipSlot.Chest:
                    _listOfSlotIcons[0].SetActive(true);
                    break;
                case GearItem.EquipSlot.Hands:
                    _listOfSlotIcons[1].SetActive(true);
                    break;
                case GearItem.EquipSlot.Legs:
                    _listOfSlotIcons[6].SetActive(true);
                    break;
                case GearItem.EquipSlot.Ring:
                    _listOfSlotIcons[5].SetActive(true);
                    break;
                case GearItem.EquipSlot.Amulet:
                    _listOfSlotIcons[8].SetActive(true);
                    break;
                case GearItem.EquipSlot.MainHand:
                    _listOfSlotIcons[3].SetActive(true);
                    break;
                case GearItem.EquipSlot.OffHand:
                    _listOfSlotIcons[4].SetActive(true);
                    break;
                case GearItem.EquipSlot.Talisman:
                    _listOfSlotIcons[7].SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// The frame index is QualityToChoose minus Common: Common gives 0 and a quality two steps
        /// above Common gives 2. Qualities below Common clamp to 0, and an index past the list end
        /// shows no frame.
        /// </summary>
        private void SetupReqQualityFrame()
        {
            foreach (var item in _frames.Each())
            {
                item.Deactivate();
            }

            if (_requirement == null || _requirement.IsEmpty || _requirement.GearOnly == false || _requirement.Item != null || _requirement.QualityToChoose == GearItem.ItemQuality.Unknown)
            {
                return;
            }

            int itemQualityIndex = 0; //common


            itemQualityIndex = (int)(_requirement.QualityToChoose) - (int)(GearItem.ItemQuality.Common);
            if (itemQualityIndex < 0)
            {
                itemQualityIndex = 0;
            }

            if (itemQualityIndex < _frames.Count)
            {
                _frames[itemQualityIndex].SetActive(true);
            }
        }

        /// <summary>
        /// Common is excluded here, so the index shifts down by one: a quality one step above
        /// Common gives 0.
        /// </summary>
        private void SetupOrbQualityFrame()
        {
            foreach (var item in _orbFrames.Each()) {
                item.Deactivate();
            }

            if (_requirement == null || _requirement.IsEmpty || _requirement.Item != null || _requirement.OrbOnly == false ||
                _requirement.QualityToChoose == GearItem.ItemQuality.Unknown || _requirement.QualityToChoose == GearItem.ItemQuality.Common) {
                return;
            }

            int itemQualityIndex = 0; //common

            itemQualityIndex = (int)(_requirement.QualityToChoose) - (int)(GearItem.ItemQuality.Common) - 1;
            if (itemQualityIndex < 0) {
                itemQualityIndex = 0;
            }

            if (itemQualityIndex < _orbFrames.Count) {
                _orbFrames[itemQualityIndex].SetActive(true);
            }

        }

        /// <summary>
        /// Uses the same index rule as the gear quality frame, but for part-only requirements.
        /// </summary>
        private void SetupPartOnlyFrame()
        {
            foreach (var item in _partFrames.Each())
            {
                item.Deactivate();
            }

            if (_requirement == null || _requirement.IsEmpty || _requirement.Item != null || _requirement.PartOnly == false || _requirement.QualityToChoose == GearItem.ItemQuality.Unknown)
            {
                return;
            }

            int itemQualityIndex = 0;//common

            itemQualityIndex = (int)(_requirement.QualityToChoose) - (int)(GearItem.ItemQuality.Common);
            if (itemQualityIndex < 0)
            {
                itemQualityIndex = 0;
            }

            if (itemQualityIndex < _partFrames.Count)
            {
                _partFrames[itemQualityIndex].SetActive(true);
            }
        }


        /// <summary>
        /// Creates the icon under parent on first use and stores it through the ref into the
        /// caller's field, so later calls reuse it. Callers still check the result for null.
        /// </summary>
        protected QLItemIcon GetIcon(ref QLItemIcon icon, Transform parent)
        {
            if (icon != null)
                return icon;

            icon = ResourceLoader.CreateIcon(parent);
            return icon;
        }


        /// <summary>
        /// Does nothing for display-only, empty or fixed-item slots, or while a picker is already
        /// open or pending.
        /// </summary>
        public virtual void OnClickButton()
        {
            if (_requirement == null || _requirement.IsEmpty || _subChallenge == null || _requirement.Item != null)
                return;

            if (PopupManager.Instance.IsPopupVisible(PopupType.HeroInventoryWithFilter) || IsFilterPopupOpenLocked)
                return;

            var possibleItemsToInsert = GetItemsPossibleToInsert();
            var itemsNotActive = GetItemsNotPossibleToInsert();

            // IDs are gathered into sets for the popup: the active set holds choosable items, and
            // the other holds items shown but blocked by requirements.
            var notActiveHashSet = new HashSet<long>();
            var activeHashSet = new HashSet<long>();


            for (int i = possibleItemsToInsert.Count - 1; i >= 0; i--)
            {
                var item = possibleItemsToInsert[i];
                activeHashSet.Add(item.ID);
            }

            for (int i = itemsNotActive.Count - 1; i >= 0; i--)
            {
                var item = itemsNotActive[i];
                notActiveHashSet.Add(item.ID);
            }

            var alreadyInsertedItem = TryGetInsertedItem();
            // When nothing can be inserted, nothing is inserted yet, and a requirement check left
            // a message in the static LastErrorResult, that message is shown as an alert and
            // cleared so it is not reused. With no message, the picker opens even with zero
            // candidates.
            if (possibleItemsToInsert.Count == 0 && alreadyInsertedItem == null && string.IsNullOrEmpty(CraftSlotRequirements.LastErrorResult) == false)
            {
                AlertManager.Instance.ShowAlert("T_CRAFT_REQ_ALERT_ATTRIBUTES_NOT_MET", CraftSlotRequirements.LastErrorResult);
                CraftSlotRequirements.LastErrorResult = string.Empty;

                return;
            }
                                        


            // Single-select callback. ID 0 comes from the popup's remove button and empties the
            // slot; any other ID is inserted. Both paths raise OnItemChanged.
            OnItemSelected itemSelected = (long id) =>
            {
                if (id == 0)
                {
                    _subChallenge.RemoveItem(_slotNumber);
                    OnItemChanged.Invoke();
                }
                else
                {
                    _subChallenge.InsertItem(_slotNumber, id);

                    OnItemChanged.Invoke();
                }
            };


            List<long> insertedItems = null;
            System.Action multiSelectAction = null;
            // In multi-select mode, the selection is seeded with the items already inserted, and
            // those items are also added to the choosable set so they can be deselected.
            if (_subChallenge.IsMultiSelectAvailable)
            {
                insertedItems = new List<long>();

                var insertedItemsFilter = _subChallenge.GetInsertedItems(false);
                foreach (var item in insertedItemsFilter)
                {
                    insertedItems.Add(item.Value.ID);
                    activeHashSet.Add(item.Value.ID);
                }

                // The same list object is passed as SelectedItems and read again by the close
                // callback.
                multiSelectAction = () =>
                {
                    OnMultiSelectionPopupIsClosed(insertedItems);
                };
            }

            // The filter is keyed by parent challenge and sub-challenge. A null filter aborts
            // before the lock is set, so a later click can try again.
            ItemFilter filter = GameMaster.World.ItemFilters.GetFilter(_subChallenge.ParentChallengeID, _subChallenge.ID);

            if (filter == null)
            {
                Log.Message(MessageType.Warning, "Item filter is null");
                return;
            }

            // The lock is released only by the close callback passed to ShowPopup below.
            IsFilterPopupOpenLocked = true;
            filter.SetupFilter(_subChallenge, _requirement);

            
            var cfg = new QLFilteredInventoryPopupBehaviour.FilteredConfig
            {
                SelectedItems = _subChallenge.IsMultiSelectAvailable ? insertedItems : null,
                OnItemSelectedAction = _subChallenge.IsMultiSelectAvailable ? null : itemSelected,
                HowManyCanBeSelected = _subChallenge.IsMultiSelectAvailable ? _subChallenge.GetNumberOfActiveSlots() : 1,
                CloseOnSelected = !_subChallenge.IsMultiSelectAvailable,
                ItemsToChoose = activeHashSet,
                ItemsNotActive = notActiveHashSet,
                RemoveButton = !_subChallenge.IsMultiSelectAvailable,
                Filter = filter
            };

            // The tutorial event is raised before the popup is shown.
            GameMaster.Events.Rise(GameEventType.TutorialChallengeCraftCustomEvent);

            PopupManager.Instance.ShowPopup(PopupType.HeroInventoryWithFilter, cfg, () => IsFilterPopupOpenLocked = false, multiSelectAction);
        }


        /// <summary>
        /// Reconciles the sub-challenge with the final multi-selection. The guard stops it when the
        /// component has been destroyed before the popup closed.
        /// </summary>
        private void OnMultiSelectionPopupIsClosed(List<long> items)
        {
            if (this == null || this.Destroyed() || items == null)
            {
                return;
            }

            // For example, inserted {1:A, 2:B} with selection [B, C]: A is removed from slot 1, B
            // stays and leaves the list, and the remaining [C] later fills slot 1.
            var insertedItems = _subChallenge.GetInsertedItems(false);
            List<int> idsToRemove = new List<int>();
            foreach (var item in insertedItems)
            {
                var insertedItemModel = item.Value;
                if (insertedItemModel == null || items.Contains(insertedItemModel.ID) == false)
                {
                    _subChallenge.RemoveItem(item.Key);
                    // Keys are collected and removed after the loop, because the collection cannot
                    // change while it is being enumerated.
                    idsToRemove.Add(item.Key);
                }
                else
                {
                    items.Remove(insertedItemModel.ID);
                }
            }

            for (int i = 0, count = idsToRemove.Count; i < count; i++)
            {
                insertedItems.Remove(idsToRemove[i]);
            }

            if (items.Count > 0)
            {
                idsToRemove.Clear();

                // Slots are numbered from 1 to the active slot count. New IDs fill free slots in
                // order, and IDs left over when no free slot remains are dropped.
                for (int i = 1, count = _subChallenge.GetNumberOfActiveSlots(); i <= count; i++)
                {
                    if (items.Count <= 0)
                    {
                        break;
                    }

                    if (insertedItems.ContainsKey(i))
                    {
                        continue;
                    }

                    long itemId = items[0];
                    items.RemoveAt(0);
                    _subChallenge.InsertItem(i, itemId);
                }

                // Both branches raise OnItemChanged, so listeners refresh even when the selection
                // only removed items.
                OnItemChanged.Invoke();
            }
            else
            {
                OnItemChanged.Invoke();
            }
        }
    }
}

/*
 * Drives one collection panel: it shows the hero's collection slots, the summed stat bonus of the
 * items placed in them, the unlock cost and currency, and a drop-down of gear and collection bonus
 * sets. OnEnable numbers the slots first and then rebuilds everything through UpdateCollection,
 * which reads hero, gear and config state and pushes it into the slot widgets and labels. Game
 * events only raise _refreshCollection, so Update does the rebuild at most once per frame.
 * _normalMode picks between the normal and upgrade views. The bonus-set drop-down has its own
 * path: ToggleBonusSets opens it, then a tab method fills a lazily spawned pool of entries.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;

namespace Questland
{
    public class QLCollectionsPanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Draws the currency icon at 90% size and the amount at full size, for example icon then
        /// "250".
        /// </summary>
        private const string FORMAT_UNLOCK_COST = "<size=90%>{0}<size=100%>{1}";
        /// <summary>
        /// Active over total combined effects, e.g. "3/7".
        /// </summary>
        private const string FORMAT_BONUS_COUNT = "{0}/{1}";

        [SerializeField]
        private TextMeshProUGUI _toUnlockLabel = null;
        [SerializeField]
        private TextMeshProUGUI _requairedLabel = null;
        [SerializeField]
        private TextMeshProUGUI _bonusSetsLabel = null;
        [SerializeField]
        private TextMeshProUGUI _panelTitle = null;
        [SerializeField]
        private TextMeshProUGUI _damageValue = null;
        [SerializeField]
        private TextMeshProUGUI _armorValue = null;
        [SerializeField]
        private TextMeshProUGUI _healthValue = null;
        [SerializeField]
        private TextMeshProUGUI _magicValue = null;
        [SerializeField]
        private List<QLCollectionSlot> _slots = null;
        [SerializeField]
        private TextMeshProUGUI _requiredLevel = null;
        [SerializeField]
        private TextMeshProUGUI _currencyLabel = null;
        [SerializeField]
        private GameObject _lvlToLow = null;


        [SerializeField]
        private GameObject _bonusSets;
        [SerializeField]
        private GameObject _bonusSetsButtonHover;
        [SerializeField]
        private GameObject _arrowDown;
        [SerializeField]
        private GameObject _arrowUp;
        [SerializeField]
        private ScrollRect _bonusView;
        [SerializeField]
        private GameObject _bonusHeaderFrame;
        [SerializeField]
        private GameObject _bonusSetsGearButtonHover;
        [SerializeField]
        private GameObject _bonusSetsCollectionOneButtonHover;
        [SerializeField]
        private GameObject _bonusSetsCollectionTwoButtonHover;
        [SerializeField]
        private TextMeshProUGUI _bonusSetsGearTF;
        [SerializeField]
        private TextMeshProUGUI _bonusSetsCollectionOneTF;
        [SerializeField]
        private TextMeshProUGUI _bonusSetsCollectionTwoTF;
        [SerializeField]
        private Color _inactiveTab;
        [SerializeField]
        private Color _activeTab;
        [SerializeField]
        private Material _activeButtonFontMaterial;
        [SerializeField]
        private Material _inactiveButtonFontMaterial;
        [SerializeField]
        private GameObject _collectionContainer;

        [SerializeField]
        private QLPointerNotifier _dropDownBack;
        private Vector3 _dropDownPos;

        [SerializeField]
        private GameObject _bonusSlotTemplate = null;
        [SerializeField]
        private QLGrid _bonusSlotsGrid = null;
        [SerializeField]
        private ScrollRectSnap _horizontalSnap = null;
        [SerializeField]
        private GameObject _bonusesDrag = null;

        [SerializeField]
        private GameObject _normalModeObject = null;
        [SerializeField]
        private GameObject _upgradeModeObject = null;
        [SerializeField]
        private GameObject _unlockFirstModeObject = null;

        [SerializeField]
        private QLButtonLoader _buttonUpgradeMode = null;
        [SerializeField]
        private QLButtonLoader _buttonNormalMode = null;

        [SerializeField]
        private TextMeshProUGUI _slotUnlockInfo = null;
        [SerializeField]
        private TextMeshProUGUI _slotUnlockCost = null;
        [SerializeField]
        private TextMeshProUGUI _currencyIcon = null;
        [SerializeField]
        private TextMeshProUGUI _statsInfo = null;
        [SerializeField]
        private TextMeshProUGUI _selectInfo = null;
        [SerializeField]
        private TMPContentWidthFitter _bonusesAmount = null;
        [SerializeField]
        private TextMeshProUGUI _unlockFirstSlotCost = null;
        [SerializeField]
        private TextMeshProUGUI _unlockFirstSlotText = null;

        /// <summary>
        /// Pool of bonus-set entries, created once on the first fill and reused afterwards; null
        /// until the drop-down is first filled with items.
        /// </summary>
        private List<QLCollectionBonusSetBehaviour> _spawnedBonusSets;
        [SerializeField]
        private CollectionsType _collectionType = CollectionsType.Collection1;

        /// <summary>
        /// Canvas added to the currency icon's parent only while a slot upgrade popup is open, so
        /// the icon draws above that popup.
        /// </summary>
        private Canvas _currencyCanvas;

        /// <summary>
        /// True shows the normal or unlock-first view; false shows the upgrade view. Every change
        /// must be followed by UpdateCollection.
        /// </summary>
        private bool _normalMode = true;

        /// <summary>
        /// Set by game events and consumed by Update, so several events in one frame cause a single
        /// rebuild.
        /// </summary>
        private bool _refreshCollection;

        /// <summary>
        /// Display order of bonus-set entries by equip slot; its count (nine) also sets how many
        /// pooled entries are spawned.
        /// </summary>
        private readonly List<GearItem.EquipSlot> _bonusSortOrder = new List<GearItem.EquipSlot>()
        {
            GearItem.EquipSlot.Head,
            GearItem.EquipSlot.Chest,
            GearItem.EquipSlot.Hands,
            GearItem.EquipSlot.Legs,
            GearItem.EquipSlot.MainHand,
            GearItem.EquipSlot.OffHand,
            GearItem.EquipSlot.Amulet,
            GearItem.EquipSlot.Ring,
            GearItem.EquipSlot.Talisman,
        };


		protected override void Awake()
        {
            ListenToEvents(new GameEventType[] { GameEventType.HeroInventoryChanged, GameEventType.LocalizationChanged, GameEventType.HeroStatsChanged,
                GameEventType.PopupOpened, GameEventType.PopupClosed, GameEventType.StatsUpdateUnfreeze});
            base.Awake();

            if (_dropDownBack != null)
            {
                // A pointer press on the backdrop closes the open drop-down. Presses that land on
                // the drag area or the header frame are ignored so scrolling or using the header
                // does not close it.
                _dropDownBack.OnPointerDownDataDelegate = (eventData) =>
                {
                    if (eventData.pointerEnter == _bonusesDrag || eventData.pointerEnter == _bonusHeaderFrame)
                    {
                        return;
                    }
                    ToggleBonusSets();
                };
            }
        }


        protected override void UpdateLocalization()
        {
            // Shows the feature unlock level, or 999 when the level lookup returns a negative
            // value.
            _requiredLevel.text = ColectionEnableLevel(_collectionType) + " " + Lexicon.Get(LexiconTags.B_LEVEL).ToUpper();
			_requairedLabel.text = Lexicon.Get(LexiconTags.I_REQUAIRED).ToUpper();
			_toUnlockLabel.text = Lexicon.Get(LexiconTags.I_TO_UNLOCK).ToUpper();
			_bonusSetsLabel.text = Lexicon.Get(LexiconTags.T_BONUS_SETS).ToUpper();
			_panelTitle.text = Lexicon.Get(LexiconTags.I_COLLECTION);

            _buttonUpgradeMode.UpdateContent(Lexicon.GetByTextTag("B_UPGRADE_MODE"));
            _buttonNormalMode.UpdateContent(Lexicon.Get(LexiconTags.B_BACK).ToUpper());

            _slotUnlockInfo.text = Lexicon.GetByTextTag("I_SLOT_UNLOCK_COST");
            _statsInfo.text = Lexicon.GetByTextTag("I_COLL_STATS_INFO");
            _selectInfo.text = Lexicon.GetByTextTag("I_SELECT_SLOT_TO_UPGRADE");
            _unlockFirstSlotText.text = Lexicon.GetByTextTag("I_UNLOCK_FIRST_SLOT");
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroInventoryChanged:
                    // In upgrade mode, stat or inventory changes do not rebuild the slots; the
                    // currency label is still updated.
                    if (_normalMode) _refreshCollection = true;
                    RefreshCurrencyAmount();
                    break;
                // Always queues a rebuild, in either mode.
                case GameEventType.StatsUpdateUnfreeze:
                    _refreshCollection = true;
                    break;
                case GameEventType.PopupClosed:
                    {
                        var popupType = (PopupType)gameEvent.Parameter;
                        // Removes the temporary sorting canvas once the slot upgrade popup closes,
                        // which returns the currency icon to the panel's normal draw order.
                        if (popupType == PopupType.CollectionSlotUpgrade && _currencyCanvas != null)
                        {
                            Destroy(_currencyCanvas);
                            _currencyCanvas = null;
                        }
                    }
                    break;
                case GameEventType.PopupOpened:
                    {
                        var popupType = (PopupType)gameEvent.Parameter;
                        if (popupType == PopupType.CollectionSlotUpgrade)
                        {
                            // The canvas is reused if it already exists, and its sorting order is
                            // raised to the popup's current depth each time the popup opens.
                            if (_currencyCanvas == null)
                            {
                                _currencyCanvas = _currencyIcon.transform.parent.gameObject.AddComponent<Canvas>();
                            }
                            _currencyCanvas.overrideSorting = true;
                            _currencyCanvas.sortingOrder = PopupManager.Instance.CurrentDepth();
                        }
                    }
                    break;
            }
            base.OnGameEvent(gameEvent);
        }


        void Update()
        {
            if (_refreshCollection)
            {
                _refreshCollection = false;
                UpdateCollection();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Must come before UpdateCollection: GetItemForSlot and UpdateItems match items by the
            // SlotNumber assigned here.
            UpdateSlots();
            UpdateCollection();
            // Any horizontal snap between panels closes the drop-down; OnDisable removes this
            // handler.
            _horizontalSnap.OnSnapBeginEvent += CloseDropMenu;

            _currencyIcon.text = QLTextIconGetter.GetIconString((_collectionType == CollectionsType.Collection1) ? QLTextIconType.Scroll1 : QLTextIconType.Scroll2);
        }

        protected override void OnDisable()
        {
            _horizontalSnap.OnSnapBeginEvent -= CloseDropMenu;
            // Closes the drop-down so the panel opens with it closed the next time it is enabled.
            CloseDropMenu();
            base.OnDisable();
        }

        public void SelectUpgradeMode()
        {
            _normalMode = false;
            UpdateCollection();
        }

        public void SelectNormalMode()
        {
            _normalMode = true;
            UpdateCollection();
        }
		
		private void UpdateSlots()
		{
			// Slot i gets number i + 1, so the first widget is slot 1, and its stat type comes
			// from config for that collection.
			for (int i = 0; i < _slots.Count; i++)
			{
                int slotNumber = i + 1;
                _slots[i].StatType = GameMaster.World.Config.GetCollectionSlotType(_collectionType, slotNumber);
                _slots[i].SlotNumber = slotNumber;
                _slots[i].CollectionType = _collectionType;
                _slots[i].GetComponent<ISplittableUI>().Split();
			}
		}

		void UpdateCollection()
		{
			var items = GameMaster.Hero.Gear.GetCollection(_collectionType);
            RefreshCurrencyAmount();

            // Exactly one of the four view objects ends up active. If the level is too low, only
            // _lvlToLow shows. Otherwise normal mode with 0 unlocked slots shows the unlock-first
            // view, normal mode with 1 or more shows the normal view, and upgrade mode shows the
            // upgrade view.
            bool heroLevelIsTooLow = GameMaster.Hero.Stats.Level < GameMaster.World.FeaturesUnlock.UnlockLevel(FeaturesUnlock.TypeFromCollection(_collectionType));
            _lvlToLow.gameObject.ChangeActive(heroLevelIsTooLow);
            _normalModeObject.ChangeActive(!heroLevelIsTooLow && _normalMode && GameMaster.Hero.Stats.GetCollectionUnlockedSlots(_collectionType) > 0);
            _unlockFirstModeObject.ChangeActive(!heroLevelIsTooLow && _normalMode && GameMaster.Hero.Stats.GetCollectionUnlockedSlots(_collectionType) == 0);
            _upgradeModeObject.ChangeActive(!heroLevelIsTooLow && !_normalMode);

            var unlockAmount = GameMaster.World.Config.GetCollectionUnlockCost(_collectionType);
            _slotUnlockCost.text = string.Format(FORMAT_UNLOCK_COST, QLTextIconGetter.GetIconString((_collectionType == CollectionsType.Collection1) ? QLTextIconType.Scroll1 : QLTextIconType.Scroll2), unlockAmount);
            // The unlock-first view shows the same formatted cost string.
            _unlockFirstSlotCost.text = _slotUnlockCost.text;

            // Once 10 slots are unlocked, the unlock cost line and its caption are hidden.
            var notMaxSlots = GameMaster.Hero.Stats.GetCollectionUnlockedSlots(_collectionType) < 10;
            _slotUnlockInfo.gameObject.ChangeActive(notMaxSlots);
            _slotUnlockCost.gameObject.ChangeActive(notMaxSlots);

            UpdateItems(items);

            SetStats(items);

            // The bonus count is taken from every item the hero has equipped, not only this
            // collection's items.
            SetBonusCount();
        }

        private void RefreshCurrencyAmount()
        {
            if (_currencyLabel == null)
            {
                return;
            }

            _currencyLabel.text = GetCurrencyAmount().ToString();
        }

        private void SetBonusCount()
        {
            if (_bonusesAmount == null)
            {
                return;
            }

            _bonusesAmount.gameObject.Activate();

            // Adds up total and active combined effects over every item equipped on the hero.
            var allGear = GameMaster.World.Items.GetEquippedItems(GearItem.EquipedPlace.Hero);
            int combinedEffectsAmount = 0;
            int activeCombinedEffectsAmount = 0;
            foreach (var gear in allGear)
            {
                combinedEffectsAmount += gear.GetCombinedEffetsCount();
                activeCombinedEffectsAmount += gear.GetActiveCombinedEffectsCount();
            }

            _bonusesAmount.SetText(string.Format(FORMAT_BONUS_COUNT, activeCombinedEffectsAmount, combinedEffectsAmount));
        }

        private int GetCurrencyAmount()
        {
            return GameMaster.World.Items.ItemAmount(GameMaster.World.Config.GetCollectionCurrencyTemplateID(_collectionType));
        }

		/// <summary>
		/// Looks up each item's stat type from config by its collection slot, sums the values per
		/// type, rounds them, and shows "+value" or "--" when the rounded total is zero or less.
		/// For example, two Attack slots worth 12.4 and 3.3 sum to 15.7 before rounding. Stat types
		/// outside the four cases are skipped.
		/// </summary>
		private void SetStats(ReadOnlyCollection<GearItem> collection)
        {
			var headStat = 0.0f;
			var damageStat = 0.0f;
			var defenceStat = 0.0f;
			var magicStat = 0.0f;

            for (int i = 0; i < collection.Count; i++)
			{
				var statType = GameMaster.World.Config.GetCollectionSlotType(_collectionType, collection[i].CollectionSlot);
				var statValue = collection[i].GetCollectionStatValue();
				switch (statType)
                {
                    case GearItem.StatType.Health:
						headStat += statValue;
						break;
					case GearItem.StatType.Attack:
						damageStat += statValue;
						break;
					case GearItem.StatType.Defence:
						defenceStat += statValue;
						break;
					case GearItem.StatType.Magic:
						magicStat += statValue;
						break;
                }
			}

			var health = GMath.Round(headStat);
			var damage = GMath.Round(damageStat);
			var armor = GMath.Round(defenceStat);
			var magic = GMath.Round(magicStat);
			_damageValue.text = damage > 0 ? "+" + StringFormatter.StatNumber(damage) : "--";
            _armorValue.text = armor > 0 ? "+" + StringFormatter.StatNumber(armor) : "--";
            _healthValue.text = health > 0 ? "+" + StringFormatter.StatNumber(health) : "--";
            _magicValue.text = magic > 0 ? "+" + StringFormatter.StatNumber(magic) : "--";
        }

        /// <summary>
        /// Returns the first item whose CollectionSlot matches, or null for an empty slot; the slot
        /// widgets receive that null.
        /// </summary>
        private GearItem GetItemForSlot(ReadOnlyCollection<GearItem> collection, int slotNumber)
		{
			for (int i = 0; i < collection.Count; i++)
			{
                if (collection[i].CollectionSlot == slotNumber)
                {
                    return collection[i];
                }
			}
            return null;
        }

		private void UpdateItems(ReadOnlyCollection<GearItem> collection)
        {
            int currentUnlockedSlotsAmount = GameMaster.Hero.Stats.GetCollectionUnlockedSlots(_collectionType);

			for (int i = 0; i < _slots.Count; i++)
			{
                // A slot at or past the unlocked count whose unlock level is above the hero's
                // level is locked in both modes before anything else is checked.
                if (i >= currentUnlockedSlotsAmount && GameMaster.Hero.Stats.Level < GameMaster.World.Config.GetCollectionSlotUnlockLevel(_collectionType, _slots[i].SlotNumber))
                {
                    _slots[i].SetLocked();
                    continue;
                }

                var slot = GetItemForSlot(collection, _slots[i].SlotNumber);
				if (_normalMode)
				{
                    // With 3 unlocked slots in normal mode, indexes 0 to 2 show their items and
                    // index 3 can be unlocked (if the level check above passed). Indexes 4 and up
                    // stay locked.
                    if (i < currentUnlockedSlotsAmount)
                    {
                        _slots[i].SetNormal(slot);
                    }
                    else if (i == currentUnlockedSlotsAmount)
                    {
                        _slots[i].SetAbleToUnlock();
                    }
                    else
                    {
                        _slots[i].SetLocked();
                    }
                }
				else
				{
                    if (i < currentUnlockedSlotsAmount)
                    {
                        // i + 1 equals the slot number assigned in UpdateSlots.
                        _slots[i].SetUpgrade(slot, GameMaster.Hero.Stats.GetCollectionSlotUpgrade(_collectionType, i + 1));
                    }
                    else
                    {
                        _slots[i].SetLocked();
                    }
                }
			}
		}

        private void CloseDropMenu()
        {
            // Does nothing when the drop-down is already closed, so OnDisable and snap events
            // cannot open it.
            if (!_bonusSets.activeSelf)
            {
                return;
            }

            ToggleBonusSets();
        }

		public void ToggleBonusSets()
        {
            // With nothing equipped, it shows an alert and the drop-down stays as it is.
            List<GearItem> items = new List<GearItem>(GameMaster.Hero.Gear.GetAllEquippedItems().Values);
            if (items.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_NO_ITEMS_EQUIPPED);
                return;
            }

            // The popup must be toggled first, because SetBonusSets does nothing while it is
            // closed. Opening always starts on the gear tab.
            ToggleBonusSetPopup();
            if (_bonusSets.activeSelf)
            {
                ToggleBonusGearSet();
            }
        }


		public void ToggleBonusGearSet()
        {
			List<GearItem> items = new List<GearItem>(GameMaster.Hero.Gear.GetAllEquippedItems().Values);
			if (items.Count <= 0)
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_NO_ITEMS_EQUIPPED);
				return;
			}

			SetBonusSetButtons(_bonusSetsGearButtonHover);
			SetBonusSets(items, false);

        }

        public void ToggleBonusCollectionOneSet()
        {
            // Each tab handler copies the items into a new list because SetBonusSets sorts the
            // list in place.
            List<GearItem> items = new List<GearItem>(GameMaster.Hero.Gear.GetCollection(CollectionsType.Collection1));
            if (items.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_COLLECTION_ALERT_NO_ITEMS);
                return;
            }

            SetBonusSetButtons(_bonusSetsCollectionOneButtonHover);
            SetBonusSets(items, true);
        }

        public void ToggleBonusCollectionTwoSet()
        {
            List<GearItem> items = new List<GearItem>(GameMaster.Hero.Gear.GetCollection(CollectionsType.Collection2));
            if (items.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_COLLECTION_ALERT_NO_ITEMS);
                return;
            }

            SetBonusSetButtons(_bonusSetsCollectionTwoButtonHover);
            SetBonusSets(items, true);
        }

		private void ToggleBonusSetPopup()
        {
			bool active = true;

			// Flips the drop-down's active state, then styles the header and arrows from the new
			// state.
			_bonusSets.ChangeActive(!(_bonusSets.activeSelf == active));
			_bonusSetsButtonHover.ChangeActive(_bonusSets.activeSelf);
			_bonusSetsLabel.color = (_bonusSets.activeSelf ? _inactiveTab : _activeTab);
			_bonusSetsLabel.fontMaterial = _bonusSets.activeSelf ? _activeButtonFontMaterial : _inactiveButtonFontMaterial;
			_arrowDown.ChangeActive(!_bonusSets.activeSelf);
			_arrowUp.ChangeActive(_bonusSets.activeSelf);
        }

		/// <summary>
		/// Shows the hover object only for the chosen tab button. The chosen label gets the
		/// _inactiveTab colour and the active font material, the others the reverse, matching the
		/// header styling used while the drop-down is open.
		/// </summary>
		private void SetBonusSetButtons(GameObject activeButton)
		{
			_bonusSetsGearTF.color = (_bonusSetsGearButtonHover == activeButton ? _inactiveTab : _activeTab);
			_bonusSetsCollectionOneTF.color = (_bonusSetsCollectionOneButtonHover == activeButton ? _inactiveTab : _activeTab);
			_bonusSetsCollectionTwoTF.color = (_bonusSetsCollectionTwoButtonHover == activeButton ? _inactiveTab : _activeTab);

			_bonusSetsGearTF.fontMaterial = _bonusSetsGearButtonHover == activeButton ? _activeButtonFontMaterial : _inactiveButtonFontMaterial;
			_bonusSetsCollectionOneTF.fontMaterial = _bonusSetsCollectionOneButtonHover == activeButton ? _activeButtonFontMaterial : _inactiveButtonFontMaterial;
			_bonusSetsCollectionTwoTF.fontMaterial = _bonusSetsCollectionTwoButtonHover == activeButton ? _activeButtonFontMaterial : _inactiveButtonFontMaterial;


			_bonusSetsGearButtonHover.ChangeActive(_bonusSetsGearButtonHover == activeButton);
			_bonusSetsCollectionOneButtonHover.ChangeActive(_bonusSetsCollectionOneButtonHover == activeButton);
			_bonusSetsCollectionTwoButtonHover.ChangeActive(_bonusSetsCollectionTwoButtonHover == activeButton);
		}

        
		private void SetBonusSets(List<GearItem> gear, bool collectionList)
        {
            // Returns while the drop-down is closed, so the tab handlers only refresh its content
            // when it is open.
            if (!_bonusSets.activeSelf)
            {
                return;
            }
            if (_spawnedBonusSets == null)
            {
                _spawnedBonusSets = new List<QLCollectionBonusSetBehaviour>();

                for (int i = 0; i < _bonusSortOrder.Count; i++)
                {
                    var go = Instantiate(_bonusSlotTemplate);
                    _bonusSlotsGrid.AddChild(go.transform);
                    _spawnedBonusSets.Add(go.GetComponent<QLCollectionBonusSetBehaviour>());
                }
            }

            // Orders entries by _bonusSortOrder. A slot missing from that list has index -1 and
            // sorts first.
            gear.Sort((x, y) =>
            {
                return _bonusSortOrder.IndexOf(x.Slot).CompareTo(_bonusSortOrder.IndexOf(y.Slot));
            });

            // Hides the whole pool, then shows one entry per item, so entries from an earlier tab
            // never linger. At most nine items are shown.
            for (int i = 0; i < _spawnedBonusSets.Count; i++)
            {
                _spawnedBonusSets[i].gameObject.Deactivate();
            }

            for (int i = 0; i < gear.Count && i < _spawnedBonusSets.Count; i++)
            {
                _spawnedBonusSets[i].gameObject.Activate();
                _spawnedBonusSets[i].Setup(gear[i], collectionList);
            }

			// Lays the grid out again for the new entries and scrolls the view back to the top.
			_bonusSlotsGrid.Reposition(false);
			_bonusView.verticalNormalizedPosition = 1;
        }


		/// <summary>
		/// Starts at -1, so Collection3 and any other value outside the two cases fall back to 999
		/// when their lookup gives a negative result.
		/// </summary>
		private static int ColectionEnableLevel(CollectionsType type)
		{
			int levelValue = -1;

			switch (type)
			{
                case CollectionsType.Collection1:
					levelValue = GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.Collection1);
                    break;
                case CollectionsType.Collection2:
					levelValue = GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.Collection2);
                    break;
                case CollectionsType.Collection3:
					levelValue = GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.Collection3);
                    break;
			}
			if (levelValue < 0)
			{
				levelValue = 999;
			}

			return levelValue;
		}
    }
}

/*
 * Shows a popup that describes one orb (a GearItem) and offers actions on it. SetupContent
 * receives a GlyphPopupSetup and copies the fields it uses into private state. SetupComponent then
 * fills the main icon, texts, buttons, equipped-bonus icon, bonus-item list and multiplier badge,
 * in that order. The click handlers later read the stored _orbItem to open upgrade, swap or
 * enhance popups, to undock the orb, or to buy it. A GlyphDocked event rebuilds the buttons, and
 * disabling the popup clears the orb and purchase state through Reset.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;
using Zenject;

namespace Questland {
    /// <summary>
    /// Expects SetupContent to run before any click handler, because the handlers read the orb that
    /// SetupContent stored.
    /// </summary>
    public class QLOrbPopupBehaviour : GenericPopupBehaviour {
        /// <summary>
        /// Parameter object for SetupContent. Only Glyph, ToBuy, OnBuy, ShowButtons and
        /// IsSpawnedFromIndex are read in this class.
        /// </summary>
        public class GlyphPopupSetup {
            public List<long> ItemsList;
            public GearItem Glyph { get; set; }
            public long HeroProfileID;
            public bool Swipeable;
            public bool ShowRunes;
            public bool InCollection;
            public bool ToBuy { get; set; }
            public Action OnBuy { get; set; }
            /// <summary>
            /// Defaults to true, so a setup that leaves it unset shows the action-button container
            /// and hides the lone close button.
            /// </summary>
            public bool ShowButtons = true;
            public GetItem CustomItemProvider;
            public Action<GearItem> CustomMarkItemAsSeen;
            public bool IsSpawnedFromIndex;
        }

        /// <summary>
        /// The orb being shown. Reset sets it to null. The upgrade, change and enhance handlers
        /// read its ID without a null check, so they rely on a glyph having been supplied.
        /// </summary>
        private GearItem _orbItem;
        private Action _onBuy;
        private bool _isToBuy;
        private bool _showButtons;
        private bool _showIndexStatus;
        private QLItemIcon _equippedBonusIcon;
        private QLItemIcon _itemIcon;

        /// <summary>
        /// Bonus-item icons keyed by their index in the template's BonusItems list. They are kept
        /// between setups, hidden by ResetIcons and re-activated by GetIcon rather than created
        /// again.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
        /// <summary>
        /// SetupBonusesGroupPosition uses the short width when the equipped-bonus icon is visible
        /// and takes up part of the row, and the long width otherwise.
        /// </summary>
        private const float BONUSES_GROUP_SHORT_WIDTH = 440.0f;
        private const float BONUSES_GROUP_LONG_WIDTH = 567.0f;

        [SerializeField]
        private QLButtonLoader _unequipButton;

        [SerializeField]
        private QLButtonLoader _enhanceButton;

        [SerializeField]
        private QLButtonLoader _changeButton;

        [SerializeField]
        private QLButtonLoader _upgradeButton;

        [SerializeField]
        private QLButtonLoader _buyButton;

        [SerializeField]
        private QLButtonLoader _closeButton;

        [SerializeField]
        private GameObject _buttonsContainer;

        [SerializeField]
        private TMPro.TextMeshProUGUI _quality;

        [SerializeField]
        private TMPro.TextMeshProUGUI _name;

        [SerializeField]
        private TMPro.TextMeshProUGUI _stat;

        [SerializeField]
        private TMPro.TextMeshProUGUI _potential;

        [SerializeField]
        private TMPro.TextMeshProUGUI _title;

        [SerializeField]
        private TMPro.TextMeshProUGUI _enhanceLevel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _upgradeLevel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _shortLevelLabel;

        [SerializeField]
        private UUITextMeshProColorPalette _colorPalette;

        [SerializeField]
        private GameObject _iconParent;

        [SerializeField]
        private Transform _equippedBonusContainer;

        [SerializeField]
        private GameObject _equippedBonusIconParent;

        [SerializeField]
        private TMPro.TextMeshProUGUI _activeBonus;

        [SerializeField]
        private TMPro.TextMeshProUGUI _thisOrbBonus;

        [SerializeField]
        private TMPro.TextMeshProUGUI _enhancePoints;

        [SerializeField]
        private QLGrid _gridForRewards;

        [SerializeField]
        private GameObject _iconsParent;

        [SerializeField]
        private RectTransform _bonusesGroup;

        [SerializeField]
        private GameObject _allBonusesGroupLongParent;

        [SerializeField]
        private GameObject _allBonusesGroupShortParent;

        [SerializeField]
        private ScrollRectEx _view;

        [Header("Multiplier")]
        [SerializeField]
        private SwitchBehaviour _isMultiplierActive;

        [SerializeField]
        private TMPro.TextMeshProUGUI _multiplierText;

        /// <summary>
        /// Subscribes to both events and fills the localized labels before the base Awake runs.
        /// </summary>
        protected override void Awake() {
            ListenToEvents(new[] {GameEventType.LocalizationChanged, GameEventType.GlyphDocked});
            UpdateStaticText();
            base.Awake();
        }

        /// <summary>
        /// Entry point used when the popup is shown. The parameter is cast directly to
        /// GlyphPopupSetup.
        /// </summary>
        public void SetupContent(object parameter) {
            if (parameter == null) {
                Log.Message(MessageType.Error, "Orb popup have to be initialized by GlyphPopupSetup");
            }

            GlyphPopupSetup setup = (GlyphPopupSetup)parameter;
            SetupComponent(setup);
        }

        /// <summary>
        /// Only GlyphDocked is handled here. This includes the event raised by OnClickUnequip, so
        /// the enabled state of the change and unequip buttons follows the orb's current IsDocked
        /// value.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent) {
            switch (gameEvent.Type) {
                case GameEventType.GlyphDocked:
                    SetupButtons();
                    break;
            }
        }

        /// <summary>
        /// Runs the base teardown first and then clears state. Reset repeats the same enabled and
        /// GameMaster guard.
        /// </summary>
        protected override void OnDisable() {
            base.OnDisable();

            if (!enabled || !GameMaster.IsInstanceCreated()) {
                return;
            }

            Reset();
        }

        protected override void UpdateLocalization() {
            UpdateStaticText();
        }

        /// <summary>
        /// The state fields are assigned before any Setup call because SetupButtons and
        /// SetupBuyButton read _showButtons and _isToBuy. The bonus icons are activated before
        /// SortedReposition so the grid lays out the current set, and the scroll view is then
        /// returned to its left edge.
        /// </summary>
        private void SetupComponent(GlyphPopupSetup setup) {
            _orbItem = setup.Glyph;
            _isToBuy = setup.ToBuy;
            _onBuy = setup.OnBuy;
            _showButtons = setup.ShowButtons;
            _showIndexStatus = setup.IsSpawnedFromIndex;
            SetAsSeen();

            SetItemIcon(_orbItem);
            SetupBaseValues();
            UpdateStaticText();
            SetupButtons();
            SetupBuyButton();
            SetEquippedBonusIcon();
            SetupListOfPossibleItems();
            SetupMultiplier();
            _gridForRewards.SortedReposition();
            _view.horizontalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Hides the badge when there is no orb or no event multiplier is active. Otherwise the
        /// text becomes, for example, "x2" when GetBattleEventMultiplier returns 2.
        /// </summary>
        private void SetupMultiplier() {
            if (_orbItem == null || !_orbItem.HeveEventBattleMultiplierActive) {
                _isMultiplierActive.SetValue(false, false);
                return;
            }
            _isMultiplierActive.SetValue(true, false);
            _multiplierText.text = $"x{_orbItem.GetBattleEventMultiplier()}";
        }

        private void SetAsSeen() {
            if (_orbItem == null) {
                return;
            }
            if (_orbItem.IsNew()) {
                _orbItem.MarkSeen();
            }
        }

        /// <summary>
        /// The container is hidden first, so it stays hidden when there is no orb or no matching
        /// bonus. The icon is created once and reused on later setups.
        /// </summary>
        private void SetEquippedBonusIcon() {
            _equippedBonusContainer.gameObject.SetActive(false);
            if (_orbItem == null) {
                return;
            }

            if (HasBonus()) {
                if (_equippedBonusIcon == null) {
                    _equippedBonusIcon = ResourceLoader.CreateIcon(_equippedBonusIconParent.transform);
                }

                // The item the hero has equipped in the slot where the orb is docked. This is null
                // when the orb is not docked.
                var equippedBonus = _orbItem.IsDocked ? GameMaster.World.Hero.Gear.GetEquippedItemAtSlot(_orbItem.DockOwner) : null;

                QLItemIcon.Config config = new QLItemIcon.Config {
                    Item = equippedBonus, 
                    IconSize = 75,
                    ShowLevel = false, 
                    ShowEnhance = true, 
                    ShowBoost = true
                };
                _equippedBonusIcon.Set(config);
                _equippedBonusContainer.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// True only when the orb is docked, an item sits in its dock slot, and that item's
        /// template is listed in the orb's BonusItems. For example, with BonusItems [10, 20], an
        /// equipped template of 20 gives true and a template of 30 gives false.
        /// </summary>
        private bool HasBonus() {
            var equippedBonus = _orbItem.IsDocked ? GameMaster.World.Hero.Gear.GetEquippedItemAtSlot(_orbItem.DockOwner) : null;
            return _orbItem.IsDocked && equippedBonus != null && GameMaster.World.ItemTemplates.GetTemplateData(_orbItem.TemplateID).BonusItems.Contains(equippedBonus.TemplateID);
        }

        /// <summary>
        /// Builds the label even when the button will stay hidden. The text-only label is replaced
        /// by a gold price when Basic is above 0. When Premium is also above 0, the gems call runs
        /// after the gold one.
        /// </summary>
        private void SetupBuyButton() {
            var glyph = _orbItem;
            if (glyph == null) {
                _buyButton.gameObject.SetActive(false);
                return;
            }

            _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"));

            if (glyph.ShopBuyPrice.Basic > 0) {
                int value = glyph.ShopBuyPrice.Basic;
                _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"), value, QLTextIconType.Gold);
            }

            if (glyph.ShopBuyPrice.Premium > 0) {
                int value = glyph.ShopBuyPrice.Premium;
                _buyButton.UpdateContent(Lexicon.GetByTextTag("B_BUY"), value, QLTextIconType.Gems);
            }

            // Visible only in purchase mode.
            _buyButton.gameObject.SetActive(_isToBuy);
        }

        /// <summary>
        /// When the popup was opened from the items index, a template that has not been discovered
        /// is drawn at 0.2 alpha. A discovered template, or a popup opened from anywhere else,
        /// passes a null override and keeps the normal color.
        /// </summary>
        private void SetItemIcon(GearItem orb) {
            if (orb == null) {
                return;
            }
            CreateIcon();

            Color? overrideColor = null;
            if (_showIndexStatus) {
                var itemsIndex = Di.Resolve<ItemsIndex>();
                overrideColor = itemsIndex.HasBeenDiscovered(orb.TemplateID) ? (Color?)null : new Color(1.0f, 1.0f, 1.0f, 0.2f);
            }

            QLItemIcon.Config config = new QLItemIcon.Config {
                Item = orb,
                IconSize = 237,
                IconType = IconType.Preview,
                ColliderEnabled = false,
                ShowLevel = false, 
                ShowEnhance = false,
                OverrideIconColor = overrideColor
            };
            _itemIcon.Set(config);
        }

        /// <summary>
        /// Lazily creates the single large preview icon under _iconParent.
        /// </summary>
        private void CreateIcon() {
            if (_itemIcon != null) {
                return;
            }
            QLItemIcon icon = ResourceLoader.CreateIcon(_iconParent.transform);
            _itemIcon = icon.GetComponent<QLItemIcon>();
        }

        /// <summary>
        /// Returns the cached icon for this index, re-activated, when it still exists. Otherwise it
        /// creates one under _iconsParent, adds it to the reward grid, resets its scale and
        /// position, and names it after the index. It returns null when creation fails, and only
        /// successful icons are cached.
        /// </summary>
        private QLItemIcon GetIcon(int index) {
            if (_spawnedIcons.ContainsKey(index) && _spawnedIcons[index] != null) {
                _spawnedIcons[index].gameObject.SetActive(true);
                return _spawnedIcons[index];
            }
            var icon = ResourceLoader.CreateIcon(_iconsParent.transform);
            if (icon == null) {
                Log.Message(MessageType.Error, "Item Icon Prefab is null");
                return null;
            }
            _gridForRewards.AddChild(icon.transform);
            icon.transform.localScale = Vector3.one;
            icon.transform.localPosition = Vector3.zero;
            icon.name = index.ToString();

            var component = icon.GetComponent<QLItemIcon>();
            if (component == null) {
                Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
                return null;
            }
            _spawnedIcons[index] = component;
            return component;
        }

        /// <summary>
        /// Hides every cached icon, so indices skipped in the next listing remain hidden.
        /// </summary>
        private void ResetIcons() {
            foreach (var pair in _spawnedIcons.Each()) {
                if (pair.Value != null) {
                    pair.Value.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Moves and resizes the bonus group to match one of the two layout anchors, using the same
        /// docked-bonus test as SetEquippedBonusIcon.
        /// </summary>
        private void SetupBonusesGroupPosition() {
            if (HasBonus()) {
                _bonusesGroup.SetUIWidth(BONUSES_GROUP_SHORT_WIDTH);
                _bonusesGroup.transform.localPosition = _allBonusesGroupShortParent.transform.localPosition;
            }
            else {
                _bonusesGroup.SetUIWidth(BONUSES_GROUP_LONG_WIDTH);
                _bonusesGroup.transform.localPosition = _allBonusesGroupLongParent.transform.localPosition;
            }
        }

        /// <summary>
        /// Shows one icon per bonus template of the orb, built as a level-1 item. The list index is
        /// used as the icon key even when an entry is skipped. For example, with three templates
        /// where the second is hidden, only the icons keyed 0 and 2 are shown.
        /// </summary>
        private void SetupListOfPossibleItems() {
            ResetIcons();
            if (_orbItem == null) {
                return;
            }
            SetupBonusesGroupPosition();
            var uniqueBonuses = GameMaster.World.ItemTemplates.GetTemplateData(_orbItem.TemplateID).BonusItems;
            for (int i = 0, j = uniqueBonuses.Count; i < j; i++) {
                GearItem itemToShow = GearItem.CreateItem(uniqueBonuses[i], 1);
                if (itemToShow == null) {
                    continue;
                }
                if (itemToShow.IsHiddenInOrbList) {
                    continue;
                }
                QLItemIcon itemIcon = GetIcon(i);
                if (itemIcon == null) {
                    continue;
                }

                QLItemIcon.Config config = new QLItemIcon.Config {
                    Item = itemToShow,
                    IconSize = 75,
                    ElementsToRemove = QLItemIcon.RemovableElement.Level,
                };
                itemIcon.Set(config);
            }
        }

        /// <summary>
        /// Fills the descriptive texts. The upgrade-level block is hidden when Level is 0. Enhance
        /// points appear only when the OrbEnhanceValue flag is on and the field is assigned.
        /// </summary>
        private void SetupBaseValues() {
            GearItem glyph = _orbItem;
            if (glyph == null) {
                return;
            }

            _name.text = glyph.Name.ToUpper();
            _quality.text = Lexicon.GetItemQuality(glyph.Quality) + " " + Lexicon.Get(LexiconTags.T_ORB);
            _colorPalette.ColorIndex = GearItem.GetQualityColorIndex(glyph.Quality);
            _colorPalette.updateColor();
            _potential.text = Lexicon.Get(LexiconTags.I_POTENTIAL) + ": " + glyph.Potential;
            _title.text = (Lexicon.GetStatShortcut(glyph.GetOrbType()) + " " + Lexicon.Get(LexiconTags.T_ORB));
            _enhanceLevel.text = glyph.GetOrbEnhanceLevel();
            _upgradeLevel.transform.parent.gameObject.SetActive(glyph.Level > 0);
            _upgradeLevel.text = "" + glyph.Level;
            _stat.text = glyph.GetFullOrbStat();

            if (GameMaster.Flags.OrbEnhanceValue && _enhancePoints != null) {
                _enhancePoints.text = Lexicon.GetByTextTag("L_ORB_ENHANCE_POINTS", glyph.GetEnhancePoints());
            }
        }

        /// <summary>
        /// Called from Awake, on localization changes and on each setup. The two bonus labels are
        /// filled only when both fields are assigned.
        /// </summary>
        private void UpdateStaticText() {
            _enhanceButton.UpdateContent(Lexicon.GetByTextTag("B_ENHANCE"));
            _changeButton.UpdateContent(Lexicon.GetByTextTag("B_SWAP"));
            _upgradeButton.UpdateContent(Lexicon.GetByTextTag("B_UPGRADE"));
            _unequipButton.UpdateContent(Lexicon.GetByTextTag("B_UNEQUIP"));
            _closeButton.UpdateContent(Lexicon.GetByTextTag("B_CLOSE"));
            _shortLevelLabel.text = Lexicon.GetByTextTag("T_LEVEL_SHORTCUT");
            if (_activeBonus != null && _thisOrbBonus != null) {
                _activeBonus.text = Lexicon.GetByTextTag("I_ACTIVE_BONUS");
                _thisOrbBonus.text = Lexicon.GetByTextTag("I_THIS_ORB_BONUS");
            }
        }

        /// <summary>
        /// The button container and the lone close button are mutually exclusive. All four action
        /// buttons are hidden first, so a null orb leaves none of them visible. Change and unequip
        /// are enabled only for a docked orb, and all four stay hidden in purchase mode.
        /// </summary>
        private void SetupButtons() {
            _buttonsContainer.SetActive(_showButtons);
            _closeButton.gameObject.SetActive(!_showButtons);
            _changeButton.gameObject.SetActive(false);
            _enhanceButton.gameObject.SetActive(false);
            _upgradeButton.gameObject.SetActive(false);
            _unequipButton.gameObject.SetActive(false);

            GearItem glyph = _orbItem;
            if (glyph == null) {
                return;
            }

            _changeButton.IsEnabled = glyph.IsDocked;
            _unequipButton.IsEnabled = glyph.IsDocked;
            _enhanceButton.IsEnabled = true;
            _upgradeButton.IsEnabled = true;
            _enhanceButton.gameObject.SetActive(!_isToBuy);
            _changeButton.gameObject.SetActive(!_isToBuy);
            _upgradeButton.gameObject.SetActive(!_isToBuy);
            _unequipButton.gameObject.SetActive(!_isToBuy);
        }

        /// <summary>
        /// Hides the action buttons and drops the orb and purchase state, so a reused popup does
        /// not carry over a previous purchase callback.
        /// </summary>
        private void Reset() {
            if (!enabled || !GameMaster.IsInstanceCreated()) {
                return;
            }

            _changeButton.gameObject.SetActive(false);
            _enhanceButton.gameObject.SetActive(false);
            _upgradeButton.gameObject.SetActive(false);

            _orbItem = null;
            _isToBuy = false;
            _onBuy = null;
        }

        public void OnClickClose() {
            PopupManager.Instance.HidePopup(PopupType.Glyph);
        }

        public void OnClickUpgradeButton() {
            // Passes the orb to the upgrade popup as the "glyphID" entry of a dictionary.
            PopupManager.Instance.ShowPopup(PopupType.GlyphUpgrade, new Dictionary<string, object> {{"glyphID", _orbItem.ID}});
        }

        public void OnClickChangeButton() {
            // Reads the orb again from the world item store by ID so the swap popup receives its
            // current DockOwner slot. Closing the swap popup also closes this one.
            GearItem mainGlyph = GameMaster.World.Items.GetItem(_orbItem.ID);

            if (mainGlyph == null) {
                Log.Message(MessageType.Error, "Couldn't retrieve orb by id: " + _orbItem.ID);
                return;
            }

            QLOrbEnhancePopupBehaviour.Setup setup = new QLOrbEnhancePopupBehaviour.Setup {
                ChangeGlyphOption = true,
                MainGlyph = _orbItem.ID,
                Slot = mainGlyph.DockOwner
            };

            PopupManager.Instance.ShowPopup(PopupType.GlyphSwap, setup, onClosed: () => {
                PopupManager.Instance.HidePopup(PopupType.Glyph);               
            });
        }

        /// <summary>
        /// Clears the dock data locally and stores it before the server request is sent. The popup
        /// closes only when the request callback runs. The events are raised immediately, so
        /// GlyphDocked rebuilds this popup's buttons at once with change and unequip disabled.
        /// </summary>
        public void OnClickUnequip() {
            if (_orbItem == null || _orbItem.IsDocked == false) {
                return;
            }

            _orbItem.Data.DockOwner = GearItem.EquipSlot.Unknown;
            _orbItem.Data.EquippedOn = GearItem.EquipedPlace.None;
            _orbItem.Data.Owner = 0;

            GameMaster.World.Items.UpdateOrAddItem(_orbItem.Data);
            GameMaster.Network.SendRequest(new ItemUndockGlyphRequest(_orbItem.ID), (ItemUndockGlyphRequest request) => {
                PopupManager.Instance.HidePopup(PopupType.Glyph);
            });
            GameMaster.Events.Rise(GameEventType.OrbQuickMenuHide);
            GameMaster.Events.Rise(GameEventType.GlyphDocked);
        }

        public void OnClickExitButton() {
            PopupManager.Instance.HidePopup(PopupType.Glyph);
        }

        /// <summary>
        /// Opens the glyphs viewer for enhancing this orb, passing the candidate glyphs from
        /// HeroGear.
        /// </summary>
        public void OnClickEnhanceButton() {
            List<GearItem> glyphs = HeroGear.GetGlyphsToEnhance(_orbItem.ID);
            if (glyphs == null) {
                Log.Message(MessageType.Warning, "Cant get glyphs to enhance");
            }
            
            QLOrbEnhancePopupBehaviour.Setup setup = new QLOrbEnhancePopupBehaviour.Setup {
                ChangeGlyphOption = false,
                MainGlyph = _orbItem.ID,
                GlyphsToShow = glyphs
            };

            PopupManager.Instance.ShowPopup(PopupType.GlyphsViewer, setup);
        }

        /// <summary>
        /// Prices come from BuyPrice. For item-shop orbs an active ShopSale modifier scales both
        /// prices; for example, 1000 gold with a modifier of 0.8 becomes GMath.Round(800) = 800.
        /// Funds are checked before the shop type is resolved.
        /// </summary>
        public void OnClickBuyButton() {
            if (_orbItem == null) {
                return;
            }

            int gold = _orbItem.BuyPrice.Basic;
            int gems = _orbItem.BuyPrice.Premium;

            if (_orbItem.Origin == ItemOrigin.ItemShop) {
                var eventModifier = GameMaster.World.EventNew.GetSubEventByType(SubeventType.ShopSale);
                if (eventModifier != null && eventModifier.ModifierValue > 0) {
                    gold = GMath.Round(gold * eventModifier.ModifierValue);
                    gems = GMath.Round(gems * eventModifier.ModifierValue);
                }
            }
            
            if (!GameMaster.Hero.Stats.Money.IsEnough(new Currency(gold, gems))) {
                AlertManager.Instance.ShowAlert(LexiconTags.I_NEED_MORE_MONEY);
                return;
            }

            var shopType = ShopType.Unknown;
            switch (_orbItem.Origin) {
                case ItemOrigin.PremiumShop:
                    shopType = ShopType.Premium;
                    break;
                case ItemOrigin.ItemShop:
                    shopType = ShopType.Item;
                    break;
                // Aborts before any money is spent. Origins not listed here keep ShopType.Unknown
                // and continue with the purchase.
                case ItemOrigin.Unknown:
                    Log.Message(MessageType.Error, "Tried to buy item but origin is unkown");
                    return;
            }
            // Money is spent locally. A premium-shop purchase adds one to the hero's usable item
            // matching the orb's Effect, while any other origin removes the orb object from the
            // world items. The inventory event, the buy callback, the sound and the shop request
            // then follow, and the popup closes without waiting for a response.
            GameMaster.Hero.Stats.SpendMoney(new Currency(gold, gems));
            if (_orbItem.Origin == ItemOrigin.PremiumShop) {
                var usable = GameMaster.Hero.Gear.GetUsableItem(_orbItem.Effect);
                if (usable != null) {
                    GameMaster.World.Items.ChangeItemAmount(usable, 1);
                }
            }
            else {
                GameMaster.World.Items.RemoveObject(_orbItem);
            }
            GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
            _onBuy?.Invoke();
            Audio.PlaySound("shop_buy");
            GameMaster.Network.SendRequest(new ShopBuyRequest(shopType, _orbItem.Owner, 1));
            PopupManager.Instance.HidePopup(PopupType.Glyph);
        }
    }
}

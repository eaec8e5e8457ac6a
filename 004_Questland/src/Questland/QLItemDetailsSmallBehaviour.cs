/*
 * Fills a small item-details panel and keeps it placed on screen. SetupAll reads a Parameters
 * object, then runs SetValues (which ends in SetupStats), SetupItemIcon, SetupBoostLevel and
 * SetupSetName in that order. For a shard part, the text, stats and set come from the item it
 * combines into, while the icon shows the part itself. SetupStats picks one of three stat layouts
 * from where the item is equipped and its level, and all of them write into the same index-aligned
 * name, value, icon and arrow lists. Update moves the panel every frame, and ChangeStatsView flips
 * between current and base stats.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemDetailsSmallBehaviour : ExtendedMonoBehaviour
    {
        #region variables
        /// <summary>
        /// When true, neither UpdatePosition nor the fixed-Y pinning in Update moves the container.
        /// </summary>
        [SerializeField]
        private bool _forceDisabledPosition;

        [SerializeField]
        private TextMeshProUGUI _quality;

        [SerializeField]
        protected TextMeshProUGUI _name;

        [SerializeField]
        protected RectTransform _iconParent;

        [SerializeField]
        private UUITextMeshProColorPalette _qualityColor;

        [SerializeField]
        protected TextMeshProUGUI _labelPotential;

        /// <summary>
        /// Local Y given to _positionContainer when the touch is at or below the split line;
        /// _bottomLocation is used when the touch is above it.
        /// </summary>
        [SerializeField]
        private float _topLocation;

        [SerializeField]
        private float _bottomLocation;

        [SerializeField]
        private GameObject _positionContainer;

        [SerializeField]
        private TextMeshProUGUI _slotName;

        [SerializeField]
        protected QLItemBonusBehaviour _itemBonusBehaviour;

        [SerializeField]
        protected GameObject _parentPanel;

        [SerializeField]
        private List<TextMeshProUGUI> _statNames;

        [SerializeField]
        private List<TMPContentWidthFitter> _statValues;

        [SerializeField]
        private List<Image> _statIcon;

        [SerializeField]
        private List<Image> _arrows;

        [SerializeField]
        protected TextMeshProUGUI _changeStatsViewLabel;

        [SerializeField]
        private RectTransform _setIconParent;

        [SerializeField]
        private TextMeshProUGUI _txtSetName;

        [SerializeField]
        private GameObject _setContainer;

        /// <summary>
        /// Fraction of Screen.height where UpdatePosition splits top from bottom; with a height of
        /// 1920 and 0.5, a touch at y 1000 sends the panel to _bottomLocation and one at 960 sends
        /// it to _topLocation.
        /// </summary>
        [SerializeField]
        [Range(0.0F, 1.0F)]
        private float _screenCenterOffset = 0.5F;

        /// <summary>
        /// Colour of stat values while base stats are shown; _activeStatColor is used for current
        /// values.
        /// </summary>
        [SerializeField]
        private Color _baseStatColor = new Color(36.0F / 255.0F, 245.0F / 255.0F, 253.0F / 255.0F); //[24F5FD]

        [SerializeField]
        private Color _normalStatColor = new Color(155.0F / 255.0F, 143.0F / 255.0F, 125.0F / 255.0F); //[9B8F7D]

        [SerializeField]
        private Color _activeStatColor = new Color(254.0F / 255.0F, 247.0F / 255.0F, 224.0F / 255.0F); //[FEF7E0]

        /// <summary>
        /// Red and pink mark the cut stats of collection items above level 1: pink for the
        /// collection slot's own stat and red for the rest.
        /// </summary>
        [SerializeField]
        private Color _redStatColor = new Color(233.0F / 255.0F, 77.0F / 255.0F, 45.0F / 255.0F); //[E94D2D]

        [SerializeField]
        private Color _pinkStatColor = new Color(255.0F / 255.0F, 162.0F / 255.0F, 144.0F / 255.0F); //[FFA290]
        #endregion

        #region initialization
        /// <summary>
        /// The small popup calls this before it shows. Anything that isn't a Parameters clears the
        /// labels and keeps the position flags from an earlier call; the icon is left as it was.
        /// </summary>
        public void SetupAll(object parameter)
        {
            // Each new item opens in the current-stats view, so the toggle is reset before
            // SetValues draws the stats.
            _showingBaseStats = false;

            if(!(parameter is Parameters))
            {
                SetValues(null);
                SetupItemIcon(null);
            }
            else
            {
                Parameters param = (Parameters) parameter;

                _updatePosition = param.UpdatePosition;
                _yPosition = param.YPosition;
                _showAmount = param.ShowAmount;
                // A null item logs a warning and returns before the boost, set and position steps
                // run.
                if(param.Item == null)
                {
                    SetValues(null);
                    SetupItemIcon(null);
                    Log.Message(MessageType.Warning, "Item is null in parameter");
                    return;
                }

                _isPart = param.Item.IsPart;
                // Parts show the name and stats of the combined item but keep their own icon;
                // _isPart must be set before SetValues because the quality text reads it.
                GearItem item = _isPart ? param.Item.ShardCombineItem : param.Item;
                SetValues(item);
                SetupItemIcon(param.Item);
                // Must follow SetValues: it appends a suffix to the name text that SetValues has
                // just written.
                SetupBoostLevel();
                SetupSetName();

                if(_updatePosition)
                    UpdatePosition();
            }
        }
        #endregion

        #region IExtendedMonoBehaviour
        /// <summary>
        /// Both forward to the QLItemDetailsPopupBehaviour found on _parentPanel on each call, so
        /// that component must be present there.
        /// </summary>
        public void Show(Parameters param)
        {
            _parentPanel.GetComponent<QLItemDetailsPopupBehaviour>().Show(param);
        }

        public void Hide()
        {
            _parentPanel.GetComponent<QLItemDetailsPopupBehaviour>().Hide();
        }
        #endregion

        #region GetText
        protected string GetQualityText(GearItem.ItemQuality quality)
        {
            return Lexicon.GetItemQuality(quality);
        }
        #endregion

        #region Setup Set

        /// <summary>
        /// Creates the icon once and reuses it for later items; if creation fails, _icon stays null
        /// and the next call tries again.
        /// </summary>
        protected virtual void CreateIcon()
        {
            if(_icon != null)
                return;

            _icon = ResourceLoader.CreateIcon(_iconParent.transform);

            if(_icon == null)
                Log.Message(MessageType.Warning, "QLItemDetailsSmallBehaviour: icon not created");
        }

        protected virtual void SetupSetName()
        {
            // A WearableSetID of 0 means the item belongs to no set, so the label is cleared and
            // the container is hidden.
            if(Item == null || Item.WearableSetID == 0)
            {
                _txtSetName.text = string.Empty;
                _setContainer.Deactivate();
                return;
            }

            _setContainer.Activate();

            _txtSetName.text = GameMaster.World.WearableSets.GetSetName(Item.WearableSetID) ?? string.Empty;

            if(_setIconParent == null)
                return;

            // The set is pictured by a representative item; if none is returned, the set name
            // stays visible without an icon.
            GearItem setItem = GameMaster.World.WearableSets.GetSetIconItem(Item.WearableSetID);

            if(setItem == null)
                return;

            SetupSetIcon();

            // The icon size is the parent width truncated to int, and the amount and level badges
            // are removed.
            var config = new QLItemIcon.Config
            {
                Item = setItem,
                IconSize = (int) _setIconParent.sizeDelta.x,
                ElementsToRemove =
                    QLItemIcon.RemovableElement.Amount |
                    QLItemIcon.RemovableElement.Level
            };

            if(_setIcon == null)
                return;

            _setIcon.Set(config);
            _setIconParent.gameObject.Activate();
        }

        private void SetupSetIcon()
        {
            if(_setIcon != null)
                return;

            _setIcon = ResourceLoader.CreateIcon(_setIconParent.transform);

            if(_setIcon == null)
                Log.Message(MessageType.Warning, "QLItemDetailsSmallBehaviour: set icon not created");
        }

        #endregion

        #region Setup sub methods
        /// <summary>
        /// A null item leaves the previous icon untouched.
        /// </summary>
        private void SetupItemIcon(GearItem item)
        {
            if(item == null)
                return;

            CreateIcon();

            if(_icon == null)
                return;

            _iconParent.gameObject.Activate();

            // The icon is 5 units smaller than its parent, so a width of 100.0 gives 95. Removing
            // no elements keeps the amount badge when ShowAmount was requested, and the level
            // badge appears only above level 0.
            _icon.Set(new QLItemIcon.Config
            {
                Item = item,
                IconSize = ((int) _iconParent.sizeDelta.x) - 5,
                ForceAmount = -1,
                ColliderEnabled = false,
                ShowBoost = false,
                ShowEnhance = false,
                ElementsToRemove = _showAmount ? 0 : QLItemIcon.RemovableElement.Amount,
                ShowLevel = item.Level > 0
            });
        }

        /// <summary>
        /// Stores the item in Item, which every later step reads. With null it shows the unknown
        /// slot and quality in gray and hides the potential label; otherwise it also feeds the
        /// bonus panel and redraws the stats.
        /// </summary>
        protected virtual void SetValues(GearItem item)
        {
            Item = item;

            if(Item == null)
            {
                _slotName.text = Lexicon.GetEquipSlot(GearItem.EquipSlot.Unknown).ToUpper();
                _labelPotential.gameObject.Deactivate();
                _quality.text = GetQualityText(GearItem.ItemQuality.Unknown);
                _quality.color = Color.gray;
                _name.text = string.Empty;
            }
            else
            {
                _slotName.text = Lexicon.GetEquipSlot(Item.IsPart ? Item.ShardCombineItem.Slot : Item.Slot).ToUpper();
                // Potential is hidden for usable and valuable items and for the glyph, exact-shard
                // and guild-banner slots.
                _labelPotential.gameObject.ChangeActive(!Item.IsUsable() && !Item.IsValuable && Item.Slot != GearItem.EquipSlot.Glyphs && Item.Slot != GearItem.EquipSlot.ExactShard && Item.Slot != GearItem.EquipSlot.GuildBanner);
                // The boost-potential suffix is appended only when BoostLevel is above 0.
                _labelPotential.text = string.Format("{0}: <color=#FFCE2F>{1}</color>", Lexicon.GetByTextTag("I_POTENTIAL"), Item.Potential) + (Item.BoostLevel > 0 ? string.Format(" <color=#BBFE58>+{0}</color>", StringFormatter.Round(Item.BoostPotential, 1)) : string.Empty);
                _quality.text = _isPart ? string.Format("{0} <color=#FEF7E0FF>{1}</color>", GetQualityText(Item.Quality), Lexicon.GetByTextTag("I_ITEM_DETAILS_PART_OF")) : GetQualityText(Item.Quality);
                _qualityColor.ColorIndex = Item.GetQualityColorIndex();
                _qualityColor.updateColor();
                _name.text = Item.Name != null ? Item.Name.ToUpper() : string.Empty;

                _itemBonusBehaviour.SetItem(Item);
                SetupStats();
            }
        }

        /// <summary>
        /// Needs at least four entries, indexed Magic 0, Defence 1, Attack 2, Health 3, which is
        /// not the Health-first order of the stat rows. Other stat types and null entries are
        /// ignored, and nothing is deactivated here.
        /// </summary>
        protected void EnableEffectIcon(List<GameObject> effectIcons, GearItem.StatType effecType)
        {
            if(effectIcons.Count < 4)
                return;

            switch(effecType)
            {
                case GearItem.StatType.Magic:
                    if(effectIcons[0] != null)
                        effectIcons[0].Activate();

                    break;
                case GearItem.StatType.Defence:
                    if(effectIcons[1] != null)
                        effectIcons[1].Activate();

                    break;
                case GearItem.StatType.Attack:
                    if(effectIcons[2] != null)
                        effectIcons[2].Activate();

                    break;
                case GearItem.StatType.Health:
                    if(effectIcons[3] != null)
                        effectIcons[3].Activate();

                    break;
            }
        }

        /// <summary>
        /// Places the panel away from the touch: a touch above the split line sends it to
        /// _bottomLocation, otherwise it goes to _topLocation. With no touch, it stays where it
        /// was.
        /// </summary>
        protected virtual void UpdatePosition()
        {
            if (!GestureRecognizer.IsAnyTouch() || _forceDisabledPosition)
                return;

            float position = GestureRecognizer.CurrentPosition().y;
            _positionContainer.transform.localPosition = position > Screen.height * _screenCenterOffset ? new Vector3(0.0F, _bottomLocation, 0.0F) : new Vector3(0.0F, _topLocation, 0.0F);
        }

        /// <summary>
        /// Skipped for valuables, orbs, parts, usable items and unboosted items; with BoostLevel 3,
        /// a name "SWORD" becomes "SWORD" followed by a coloured "+3".
        /// </summary>
        protected virtual void SetupBoostLevel()
        {
            if(Item == null || Item.IsValuable || Item.IsOrb || Item.IsPart || Item.IsUsable() || Item.BoostLevel == 0)
                return;

            _name.text = string.Format("{0} <color=#BBFE58FF>+{1}", _name.text, Item.BoostLevel);
        }
        #endregion

        #region unity stuff
        /// <summary>
        /// Runs every frame and either follows the touch or re-applies the fixed _yPosition,
        /// changing only Y.
        /// </summary>
        protected virtual void Update()
        {
            if(_updatePosition)
                UpdatePosition();
            else if(!_forceDisabledPosition)
            {
                Vector3 position = _positionContainer.transform.localPosition;
                position.y = _yPosition;
                _positionContainer.transform.localPosition = position;
            }

            // Setting CheckHideOnUpdate to false keeps the popup open when the recognizer stops
            // reporting a single touch.
            if(CheckHideOnUpdate && !GestureRecognizer.IsSingleTouch())
                PopupManager.Instance.HidePopup(PopupType.ItemDetailsSmall);
        }
        #endregion

        /// <summary>
        /// Subclasses may return false to show stat shortcuts instead of abbreviations.
        /// </summary>
        protected virtual bool ShortStatNames()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the four stat rows. Arrows are hidden first so that a previous cut-stat view
        /// leaves none behind.
        /// </summary>
        protected void SetupStats()
        {
            if(_arrows != null)
            {
                for(int i = 0, c = _arrows.Count; i < c; i++)
                    _arrows[i].gameObject.Deactivate();
            }

            if(Item == null)
                return;

            // Collection items above level 1 use the cut layout, and other collection items use
            // the plain collection layout; neither layout reads the base-stats toggle.
            if(Item.EquippedOn == GearItem.EquipedPlace.Collection1 ||
               Item.EquippedOn == GearItem.EquipedPlace.Collection2)
            {
                if(Item.Level > 1)
                    SetupCollectionCutStats();
                else
                    SetupCollectionStats();

                return;
            }

            bool inCollection = Item.EquippedOn == GearItem.EquipedPlace.Collection1 || Item.EquippedOn == GearItem.EquipedPlace.Collection2;

            GearItem.StatType type = GameMaster.World.Config.GetCollectionSlotType(Item.EquippedOn == GearItem.EquipedPlace.Collection1 ? CollectionsType.Collection1 : CollectionsType.Collection2, Item.CollectionSlot);

            bool shortNames = ShortStatNames();
            // The arrays map Health, Attack, Defence and Magic to rows 0 to 3. They must have
            // equal length, and every index is checked against the list sizes by ListHasElement.
            SetStat(new[]
            {
                GearItem.StatType.Health,
                GearItem.StatType.Attack,
                GearItem.StatType.Defence,
                GearItem.StatType.Magic
            }, new[]
            {
                0,
                1,
                2,
                3
            }, type, shortNames, inCollection);

            // The hint names the view that a tap will switch to.
            if(_changeStatsViewLabel != null)
                _changeStatsViewLabel.text = _showingBaseStats ? "<color=#FEF7E0>TAP TO SEE CURRENT STATS</color>" : "<color=#24F5FD>TAP TO SEE BASE STATS</color>";

            if(_arrows != null)
            {
                for(int i = 0; i < _arrows.Count; i++)
                    _arrows[i].gameObject.Deactivate();
            }

            if(_statIcon != null)
            {
                for(int i = 0; i < _statIcon.Count; i++)
                    _statIcon[i].color = _normalStatColor;
            }
        }

        /// <summary>
        /// Returns without changes if there are fewer name labels than stat types. A stat the item
        /// lacks hides its name and value; a stat it has shows its base or current value, coloured
        /// by the toggle.
        /// </summary>
        private void SetStat(GearItem.StatType[] statTypes, int[] orderIndexes, GearItem.StatType activeStat, bool shortName, bool inCollection)
        {
            if(Item == null)
                return;

            if(_statNames.Count < statTypes.Length)
                return;

            for(int i = 0, c = statTypes.Length; i < c; i++)
            {
                GearItem.StatType type = statTypes[i];
                int index = orderIndexes[i];
                bool isActive = type == activeStat;

                if(Item.HasStat(type))
                {
                    if(ListHasElement(index, _statValues))
                    {
                        _statValues[index].SetText(_showingBaseStats ? StringFormatter.StatNumber(GMath.Round(Item.GetBaseStat(type)), false) : StringFormatter.StatNumber(GMath.Round(Item.GetStat(type, false)), false), false);
                        _statValues[index].TextComponent.color = _showingBaseStats ? _baseStatColor : _activeStatColor;
                        _statValues[index].gameObject.Activate();
                    }

                    if(ListHasElement(index, _statNames))
                    {
                        _statNames[index].text = shortName ? Lexicon.GetStatAbbreviation(type).ToUpper() : Lexicon.GetStatShortcut(type).ToUpper();
                        // Names are dimmed only for a non-slot stat of a collection item; all
                        // others use the active colour.
                        _statNames[index].color = isActive == false && inCollection ? _normalStatColor : _activeStatColor;
                        _statNames[index].gameObject.Activate();
                    }
                }
                else
                {
                    if(ListHasElement(index, _statNames))
                        _statNames[index].gameObject.Deactivate();

                    if(ListHasElement(index, _statValues))
                        _statValues[index].gameObject.Deactivate();
                }
            }
        }

        /// <summary>
        /// Setups the stats when item is in a collection.
        /// </summary>
        private void SetupCollectionCutStats()
        {
            if(Item == null)
                return;

            GearItem.StatType type = GameMaster.World.Config.GetCollectionSlotType(Item.EquippedOn == GearItem.EquipedPlace.Collection1 ? CollectionsType.Collection1 : CollectionsType.Collection2, Item.CollectionSlot);
            SetColCutStat(new[]
            {
                GearItem.StatType.Health,
                GearItem.StatType.Attack,
                GearItem.StatType.Defence,
                GearItem.StatType.Magic
            }, new[]
            {
                0,
                1,
                2,
                3
            }, type);
        }

        /// <summary>
        /// Setups the stats when item is in a collection.
        /// </summary>
        private void SetupCollectionStats()
        {
            if(Item == null)
                return;

            GearItem.StatType type = GameMaster.World.Config.GetCollectionSlotType(Item.EquippedOn == GearItem.EquipedPlace.Collection1 ? CollectionsType.Collection1 : CollectionsType.Collection2, Item.CollectionSlot);
            SetColStat(new[]
            {
                GearItem.StatType.Health,
                GearItem.StatType.Attack,
                GearItem.StatType.Defence,
                GearItem.StatType.Magic
            }, new[]
            {
                0,
                1,
                2,
                3
            }, type);
        }

        /// <summary>
        /// Shows current stats for a collection item at level 1 or below: the stat matching the
        /// collection slot type is bright and the others are dimmed. Arrows are hidden and icons
        /// are reset for every row.
        /// </summary>
        private void SetColStat(GearItem.StatType[] statTypes, int[] orderIndexes, GearItem.StatType activeStat)
        {
            if(Item == null)
                return;

            bool shortName = ShortStatNames();

            if(_statNames.Count < statTypes.Length)
                return;

            for(int i = 0, c = statTypes.Length; i < c; i++)
            {
                GearItem.StatType type = statTypes[i];
                int index = orderIndexes[i];
                bool isActive = activeStat == type;
                bool has = Item.HasStat(type);

                if(has)
                {
                    string stat = StringFormatter.StatNumber(GMath.Round(Item.GetStat(type, false)), false);
                    if(ListHasElement(index, _statValues))
                    {
                        _statValues[index].SetText(stat, false);
                        TextMeshProUGUI textComponent = _statValues[index].TextComponent;
                        Color color = isActive ? _activeStatColor : _normalStatColor;
                        _statValues[index].TextComponent.color = color;
                        textComponent.color = color;
                    }

                    if(ListHasElement(index, _statNames))
                    {
                        _statNames[index].text = shortName ? Lexicon.GetStatAbbreviation(type).ToUpper() : Lexicon.GetStatShortcut(type).ToUpper();
                        _statNames[index].color = isActive ? _activeStatColor : _normalStatColor;
                    }
                }

                if(ListHasElement(index, _statNames))
                    _statNames[index].gameObject.ChangeActive(has);

                if(ListHasElement(index, _statValues))
                    _statValues[index].gameObject.ChangeActive(has);

                if(ListHasElement(index, _arrows))
                    _arrows[index].gameObject.Deactivate();

                if(ListHasElement(index, _statIcon))
                    _statIcon[index].color = _normalStatColor;
            }
        }

        /// <summary>
        /// Works like SetColStat but reads GetStat with true and paints the slot's stat pink and
        /// the others red; an arrow is shown for each stat the item has.
        /// </summary>
        private void SetColCutStat(GearItem.StatType[] statTypes, int[] orderIndexes, GearItem.StatType activeStat)
        {
            if(Item == null)
                return;

            if(_statNames.Count < statTypes.Length)
                return;

            for(int i = 0, c = statTypes.Length; i < c; i++)
            {
                GearItem.StatType type = statTypes[i];
                int index = orderIndexes[i];
                bool isActive = activeStat == type;
                bool has = Item.HasStat(type);
                bool shortName = ShortStatNames();

                if(has)
                {
                    string stat = StringFormatter.StatNumber(GMath.Round(Item.GetStat(type, true)), false);

                    if(ListHasElement(index, _statValues))
                    {
                        _statValues[index].SetText(stat, false);
                        _statValues[index].TextComponent.color = isActive ? _pinkStatColor : _redStatColor;
                    }

                    if(ListHasElement(index, _arrows))
                        _arrows[index].color = isActive ? _pinkStatColor : _redStatColor;

                    if(ListHasElement(index, _statNames))
                    {
                        _statNames[index].text = shortName ? Lexicon.GetStatAbbreviation(type).ToUpper() : Lexicon.GetStatShortcut(type).ToUpper();
                        _statNames[index].color = isActive ? _pinkStatColor : _redStatColor;
                    }

                    if(ListHasElement(index, _statIcon))
                        _statIcon[index].color = isActive ? _pinkStatColor : _redStatColor;
                }

                if(ListHasElement(index, _statNames))
                    _statNames[index].gameObject.ChangeActive(has);

                if(ListHasElement(index, _statValues))
                    _statValues[index].gameObject.ChangeActive(has);

                if(ListHasElement(index, _arrows))
                    _arrows[index].gameObject.ChangeActive(has);
            }
        }

        /// <summary>
        /// Flips between base and current stats and redraws them. In the base view the icon's boost
        /// animation stops; returning to the current view restores the level display and restarts
        /// the animation.
        /// </summary>
        public void ChangeStatsView()
        {
            _showingBaseStats = !_showingBaseStats;

            SetupStats();

            if(_icon != null)
            {
                if(_showingBaseStats)
                    _icon.DisableBoostAnimation();
                else
                {
                    _icon.SetLevel();
                    _icon.ResetBoostAnimation();
                }
            }
        }

        /// <summary>
        /// Returns false when the index is past the end or the entry is null; the list itself must
        /// not be null.
        /// </summary>
        private bool ListHasElement<T>(int id, List<T> list)
        {
            return id < list.Count && list[id] != null;
        }

        /// <summary>
        /// Passed through the popup's Show parameter; SetupAll reads Item, UpdatePosition,
        /// YPosition and ShowAmount.
        /// </summary>
        public class Parameters
        {
            public GearItem Item;
            public bool ShowCloseIcon;
            public bool UpdatePosition;
            public bool ShowLevelRibbon;
            public bool ShowAmount;
            public float YPosition;
        }

        [HideInInspector]
        public bool CheckHideOnUpdate = true;

        #region item stats state

        /// <summary>
        /// True while base stats are shown; SetupAll resets it and ChangeStatsView flips it.
        /// </summary>
        private bool _showingBaseStats;

        #endregion

        private QLItemIcon _icon;
        private QLItemIcon _setIcon;
        private bool _updatePosition;
        private float _yPosition;
        /// <summary>
        /// The item being displayed; for a part this is the combined item, not the part itself.
        /// </summary>
        protected GearItem Item;
        protected bool _isPart;
        private bool _showAmount;
        private bool _isOpeningEffectsPopup;
    }
}

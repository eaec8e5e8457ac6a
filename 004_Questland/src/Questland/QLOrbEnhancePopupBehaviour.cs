/*
 * A popup that lets the player feed gear items into one orb to raise its enhance level. Show takes
 * a Setup, looks up the orb by id, reverses the candidate list and counts the rare and uncommon
 * materials in it. It then fills a looping grid with the candidates and refreshes the level
 * labels, the stat labels and the progress bars. Selection is kept twice: _selectedItems holds
 * item IDs, and _indexes holds a selected flag for each grid slot. _icons holds the icon bound to
 * each slot, and changes to the selection re-run SetupBottomButton and SetupUpgradeContent.
 * Enhancing removes the consumed entries from the shown list, calls glyph.Enhance, and rebuilds
 * the view in the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLOrbEnhancePopupBehaviour : GenericPopupBehaviour
    {
        //PopUp Setup
        private Setup _setup;

        [SerializeField] 
        TextMeshProUGUI _labelPopupTitle;
        [SerializeField] 
        private ScrollRect _scrollView;
        [SerializeField] 
        private QLLoopGrid _grid;
        [SerializeField] 
        private QLButtonLoader _confirmButton;

        //Stats label
        [SerializeField] 
        private TextMeshProUGUI _currentLevel;
        [SerializeField] 
        private TextMeshProUGUI _currentStats;

        // name with color stack
        [SerializeField] 
        private TextMeshProUGUI _name;
        [SerializeField] 
        private UUITextMeshProColorPalette _nameColorPalette;

        [SerializeField] 
        private TextMeshProUGUI _afterEhanceLevel;
        [SerializeField] 
        private TextMeshProUGUI _statsAfterEnhance;

        [SerializeField] 
        private TextMeshProUGUI _orbEnhancePercent;
        [SerializeField] 
        private TextMeshProUGUI _noItemsLabel;
        [SerializeField] 
        private GameObject _levelArrows;

        [SerializeField]
        private Transform _iconParent;

        [SerializeField] 
        private QLProgressBar _currentProgress;
        [SerializeField] 
        private QLProgressBar _estimatedProgress;

        [SerializeField] 
        private SwitchBehaviour _uncommonSelection;
        [SerializeField] 
        private SwitchBehaviour _rareSelection;
        
        
        /// <summary>
        /// Large icon of the orb itself. It is created once under _iconParent by CreateIcon and
        /// reused after that.
        /// </summary>
        private QLItemIcon _itemIcon;
        /// <summary>
        /// Maps a grid slot index to the icon bound to it. SetInventoryItems sets each entry to
        /// null until the grid binds that slot through SetItem, which is why RefreshSelection skips
        /// null entries.
        /// </summary>
        private Dictionary<int, QLItemIcon> _icons = new Dictionary<int, QLItemIcon>();
        /// <summary>
        /// IDs of the chosen materials. An ID can appear more than once, because SelectManyItems
        /// adds one copy for each matching grid entry it marks.
        /// </summary>
        private List<Int64> _selectedItems;
        
        /// <summary>
        /// Filled by ClassifyEnhanceMaterials: the number of rare material entries, and the first
        /// such entry, which is used as the representative item.
        /// </summary>
        private int _rareEhanceMaterialCount = 0;
        private GearItem _rareEhanceMaterialItem;
        
        private int _uncommonEnhanceMaterialCount = 0;
        private GearItem _uncommonEnhanceMaterialItem;
        /// <summary>
        /// {0} is the orb name and {1} its enhance level. For a name "Orb" at level 3 this gives
        /// "Orb&lt;color=#FFFFFFFF&gt; +3", so the name takes the palette color and the suffix is
        /// white.
        /// </summary>
        private const string NAME_ENHANCE_FORMAT = "{0}<color=#FFFFFFFF> +{1}";
        /// <summary>
        /// Selected flag for each grid slot, keyed in the same order as GlyphsToShow.
        /// SetInventoryItems rebuilds it on each grid refresh.
        /// </summary>
        private Dictionary<int, bool> _indexes = new Dictionary<int, bool>();
        private Int64 _glyphId;
        private GearItem _orbItem;

        /// <summary>
        /// Kept so that each UpdateProgressBar call can remove an animation that is still running
        /// before it starts new ones.
        /// </summary>
        private TweenBase _currentProgressTween;
        private TweenBase _estimatedProgressTween;


        public override TweenBase Show(object parameter)
        {
            // A missing or wrong parameter is logged, but the popup still animates in without
            // setting any content.
            if (parameter == null)
            {
                Log.Message(MessageType.Error, "This popup have to be initialized by rune viewer popup setup.");
                return ShowAnimation();
            }

            var setup = parameter as Setup;
            if (setup == null)
            {
                Log.Message(MessageType.Error, "wrong config for orb enhance");
                return ShowAnimation();
            }

            _setup = setup;

            _glyphId = _setup.MainGlyph;
            _orbItem = GameMaster.World.Items.GetItem(_glyphId);
            // Must exist before SetInventoryItems, which calls Contains on it.
            _selectedItems = new List<Int64>();

            //reverse order
            _setup.GlyphsToShow.Reverse();

            // Reverse works in place, so the caller's list is reordered. The material scan and the
            // grid both see the reversed order.
            ClassifyEnhanceMaterials();
            SetInventoryItems();
            SetupBottomButton();
            SetupUpgradeContent();
            SetIcon();
            SetAdditionalWidgets();
            // SetupUpgradeContent at the line above also calls UpdateProgressBar, so the bar
            // refresh runs twice while showing.
            UpdateProgressBar();
            return ShowAnimation();
        }

        protected override void Awake ()
        {
            ListenToEvents (GameEventType.LocalizationChanged);

            // The grid calls CreateItem to make a slot and SetItem to bind a GearItem to that
            // slot. Both delegates are set before base.Awake runs.
            _grid.OnGridItemCreateDelegate = CreateItem;
            _grid.OnUpdateGridItemDelegate = SetItem;

            base.Awake ();
        }

        protected override void UpdateLocalization ()
        {
            _labelPopupTitle.text = Lexicon.GetByTextTag("B_ENHANCE");
            _confirmButton.UpdateContent(Lexicon.GetByTextTag("B_ENHANCE"));
            _noItemsLabel.text = Lexicon.GetByTextTag("I_ORB_ENHANCE_NO_ITEMS_TO_SHOW");
            
        }

        public virtual void Close ()
        {
            PopupManager.Instance.HidePopup (PopupType);
        }

        private void SetIcon()
        {
            SetItemIcon(_orbItem);
        }
        /// <summary>
        /// Refreshes the bar, the next-level labels and the current-level labels from the current
        /// selection. Selection changes and the enhance callback call it.
        /// </summary>
        private void SetupUpgradeContent()
        {
            UpdateProgressBar();
            SetupNextLevel();
            SetupCurrentLevel();
        }

        private void SetAdditionalWidgets()
        {
            if (_setup.GlyphsToShow == null)
                return;
            // Shows the empty-list message when there are no candidates. A null list leaves the
            // label as it was.
            _noItemsLabel.gameObject.SetActive(_setup.GlyphsToShow.Count <= 0);
        }


        private void SetupCurrentLevel()
        {
            // Cleared first, so a missing orb leaves the labels blank instead of stale. This
            // method reads the cached _orbItem, while SetupNextLevel looks the orb up again by
            // _glyphId.
            _currentLevel.text = string.Empty;
            _currentStats.text = string.Empty;
            if (_orbItem is null)
            {
                Log.Message(MessageType.Error, "orb is null, id : ", _glyphId);
                return;
            }

            _nameColorPalette.ColorIndex = GearItem.GetQualityColorIndex(_orbItem.Quality);
            _nameColorPalette.updateColor();

            _name.text = string.Format(NAME_ENHANCE_FORMAT, _orbItem.Name, _orbItem.EnhanceLevel);
            _currentLevel.text =  Lexicon.GetByTextTag("T_CURRENT_STAGE") + " " + _orbItem.EnhanceLevel;
            
            // The current stat is the orb's own value, prefixed with its text icon and followed by
            // the short stat name.
            _currentStats.text =  _orbItem.GetTextIcon() + " " +  StringFormatter.StatNumber (_orbItem.GetOrbStat(), false) + " " +  Lexicon.GetStatShortcut (_orbItem.GetOrbType());
        }

        private void SetupNextLevel()
        {
            _afterEhanceLevel.text = string.Empty;
            _statsAfterEnhance.text = string.Empty;
            var item = GameMaster.World.Items.GetItem(_glyphId);
            if (item is null)
            {
                Log.Message(MessageType.Error, "orb is null, id : ", _glyphId);
                return;
            }

            // Level 10 is treated as the cap here, as it is in SetupBottomButton and
            // UpdateProgressBar. At the cap the arrows are hidden and the next-level labels stay
            // empty.
            if (item.EnhanceLevel == 10)
            {
                _afterEhanceLevel.text = string.Empty;
                _statsAfterEnhance.text = string.Empty;
                _levelArrows.SetActive(false);
                return;
            }

            // The level reachable with the current selection, taken from the orb and the selected
            // IDs resolved to hero gear items.
            var levelTo = Equations.GetNextPossibleEnhanceLevel(item, GetSelectedItems());

            _levelArrows.SetActive(true);

            _afterEhanceLevel.text = Lexicon.GetByTextTag("T_NEXT_STAGE") + " " + levelTo;
            // The preview stat is computed locally by GetStatValue at the predicted level.
            _statsAfterEnhance.text = item.GetTextIcon() + " " + StringFormatter.StatNumber(GetStatValue(item, levelTo), false) + " " +
                                     Lexicon.GetStatShortcut(item.GetOrbType());
        }

        private void SetItemIcon(GearItem orb)
        {
            // A null orb leaves the big icon as it was.
            if (orb == null)
            {
                return;
            }

            CreateIcon();

            var iconConfig = new QLItemIcon.Config()
            {
                Item = orb,
                IconSize = 160,
                IconType = IconType.Icon,
                ColliderEnabled = false,
                ShowLevel = true,
                ShowEnhance = true
            };

            _itemIcon.Set(iconConfig);
        }

        private void CreateIcon()
        {
            if (_itemIcon != null)
            {
                return;
            }

            var newIcon = ResourceLoader.CreateIcon(_iconParent.transform);
            _itemIcon = newIcon.GetComponent<QLItemIcon>();
        }


        /// <summary>
        /// Grid slot factory. Each slot is a fresh icon created under this popup's transform with
        /// its background frame turned on.
        /// </summary>
        private MonoBehaviour CreateItem()
        {
            var icon = ResourceLoader.CreateIcon(transform);
            icon.SetBackgroundFrame(true);
            return icon;
        }

        private void SetItem(object itemObject, MonoBehaviour slot, int index)
        {
            var item = itemObject as GearItem;
            var itemIcon = slot as QLItemIcon;

            // Bindings of the wrong slot or data type are ignored without a log.
            if (itemIcon == null)
            {
                return;
            }

            if (item == null)
            {
                return;
            }

            var iconConfig = new QLItemIcon.Config()
            {
                Item = item,
                IconSize = 108,
                Alpha = 1f,
                ForceAmount = -1,
                IconType = IconType.Icon,
                OnItemSelected = (long itemID) =>
                {
                    // A manual click toggles only this slot, and both bulk-select switches are
                    // turned off because the selection no longer matches a bulk pick.
                    SelectSingleItem(itemIcon, index);
                    _rareSelection.Value = _uncommonSelection.Value = false;
                },
                ShowEnhance = true,
                ElementsToRemove = QLItemIcon.RemovableElement.Frame
            };

            itemIcon.Set(iconConfig);
            // The indexer needs the key to exist. SetInventoryItems adds a key for every index
            // before any binding happens.
            itemIcon.IsSelected = _indexes[index];

            // Remembers the icon so that RefreshSelection can update its highlight later.
            _icons[index] = itemIcon;
        }

        /// <summary>
        /// Rebuilds the grid from GlyphsToShow and resets the slot maps. A slot is flagged when its
        /// item ID is anywhere in _selectedItems, so with three entries of ID 7 and one selected
        /// copy, all three slots are flagged.
        /// </summary>
        protected virtual void SetInventoryItems()
        {
            List<GearItem> orbsToShow = _setup.GlyphsToShow;

            _grid.RemoveAllGridItems();
            _icons.Clear();
            _indexes.Clear();

            for (var i = 0; i < orbsToShow.Count; i++)
            {
                _grid.AddGridItem(orbsToShow[i]);
                _icons[i] = null;
                _indexes[i] = _selectedItems.Contains(orbsToShow[i].ID);
            }

            _grid.Reposition(false);
            // Unity's normalized position 1 is the top, so every rebuild scrolls back to the
            // start.
            _scrollView.verticalNormalizedPosition = 1f;
        }
        
        

        /// <summary>
        /// Marks the first amount entries whose ID matches itemID. Only _selectedItems is cleared
        /// here, not _indexes, so callers run ClearSelectedSlots first. Example: entries [A,B,B,B],
        /// itemID B and amount 2 flag indices 1 and 2 and give [B,B]. An amount of 0 selects
        /// nothing.
        /// </summary>
        protected virtual void SelectManyItems(Int64 itemID, int amount)
        {
            _selectedItems.Clear();

            List<GearItem> orbsToShow = _setup.GlyphsToShow;


            for (var i = 0; i < orbsToShow.Count; i++)
            {
                if (_selectedItems.Count >= amount)
                {
                    break;
                }

                if (orbsToShow[i].ID != itemID)
                {
                    continue;
                }

                _selectedItems.Add(itemID);
                _indexes[i] = true;
            }

            SetupBottomButton();
            SetupUpgradeContent();
            // The flags are pushed to the icons already bound, because no grid rebuild happens
            // here.
            RefreshSelection();
        }

        protected virtual void SelectSingleItem(QLItemIcon icon, int index)
        {
            // Deselects only when the slot flag and the icon agree. Otherwise it selects. Remove
            // drops only the first occurrence of the ID.
            if (_indexes[index] && icon.IsSelected)
            {
                icon.IsSelected = false;
                _indexes[index] = false;
                _selectedItems.Remove(icon.Item.ID);
            }
            else
            {
                icon.IsSelected = true;
                _indexes[index] = true;
                _selectedItems.Add(icon.Item.ID);
            }

            SetupBottomButton();
            SetupUpgradeContent();
        }

        /// <summary>
        /// Copies the slot flags onto the bound icons. It relies on _icons having a key for every
        /// index, which SetInventoryItems guarantees.
        /// </summary>
        private void RefreshSelection()
        {
            List<GearItem> orbsToShow = _setup.GlyphsToShow;
            for (var i = 0; i < orbsToShow.Count; i++)
            {
                if (_icons[i] == null)
                {
                    continue;
                }

                _icons[i].IsSelected = _indexes[i];
            }
        }

        /// <summary>
        /// For each distinct selected ID that the hero still owns, removes as many entries with
        /// that ID as were selected, starting from the end of GlyphsToShow. Example: selected [B,B]
        /// and list [A,B,B,B] remove indices 3 and 2, leaving [A,B]. IDs not found in hero gear
        /// keep their entries.
        /// </summary>
        private void RemoveOldItems()
        {
            var grouppedList = _selectedItems.GroupBy(i => i);
            foreach (var group in grouppedList)
            {
                var item = GameMaster.Hero.Gear.GetItem(group.Key);
                if(item == null)
                {
                    continue;

                }

                var count = 0;
                var countRequested = group.Count();

                for (var j = _setup.GlyphsToShow.Count - 1; j >= 0; j--)
                {
                    if (count == countRequested)
                    {
                        break;
                    }

                    if (_setup.GlyphsToShow[j].ID == group.Key)
                    {
                        _setup.GlyphsToShow.RemoveAt(j);
                        count++;
                    }
                }
            }
        }


        /// <summary>
        /// Resets and recounts the material entries by quality, keeping the first entry of each
        /// quality as the representative. Example: [rare X, uncommon Y, rare X] gives rare count 2
        /// with item X, and uncommon count 1 with item Y. Materials of other qualities are not
        /// counted.
        /// </summary>
        private void ClassifyEnhanceMaterials()
        {
            _rareEhanceMaterialCount = 0;
            _uncommonEnhanceMaterialCount = 0;

            _rareEhanceMaterialItem = null;
            _uncommonEnhanceMaterialItem = null;

            for (var i = 0; i < _setup.GlyphsToShow.Count; i++)
            {
                var item = _setup.GlyphsToShow[i];
                
                if(!item.IsOrbEnhanceMatarial())
                {
                    continue;
                }

                if (item.Quality == GearItem.ItemQuality.Rare)
                {
                    if (_rareEhanceMaterialItem == null)
                    {
                        _rareEhanceMaterialItem = item;
                    }

                    _rareEhanceMaterialCount++;
                }

                if (item.Quality == GearItem.ItemQuality.Uncommon)
                {
                    if (_uncommonEnhanceMaterialItem == null)
                    {
                        _uncommonEnhanceMaterialItem = item;
                    }

                    _uncommonEnhanceMaterialCount++;
                }
            }
        }

        /// <summary>
        /// Starts from an empty selection, turns the uncommon switch off and toggles the rare
        /// switch. If the switch ends up off or no rare material exists, only the labels and button
        /// refresh. Otherwise Equations gives how many rare entries are needed to reach the next
        /// level, limited by the available count, and that many are selected.
        /// </summary>
        public void SelectRareEnhanceMaterials()
        {
            ClearSelectedSlots();

            _uncommonSelection.Value = false;
            _rareSelection.Value = !_rareSelection.Value;

            if (_rareEhanceMaterialItem == null || !_rareSelection.Value)
            {
                SetupBottomButton();
                SetupUpgradeContent();
                return;
            }

            var reqItemCount = Equations.GetEnhanceMaterialAmountRequiredToNextLevel(_orbItem, _rareEhanceMaterialItem, _rareEhanceMaterialCount);

            SelectManyItems(_rareEhanceMaterialItem.ID, reqItemCount);
        }

        /// <summary>
        /// Mirrors SelectRareEnhanceMaterials for uncommon materials, with the roles of the two
        /// switches swapped.
        /// </summary>
        public void SelectUncommonEnhanceMaterials()
        {
            ClearSelectedSlots();

            _rareSelection.Value = false;
            _uncommonSelection.Value = !_uncommonSelection.Value;

            if (_uncommonEnhanceMaterialItem == null || !_uncommonSelection.Value)
            {
                SetupBottomButton();
                SetupUpgradeContent();
                return;
            }

            var reqItemCount = Equations.GetEnhanceMaterialAmountRequiredToNextLevel(_orbItem, _uncommonEnhanceMaterialItem, _uncommonEnhanceMaterialCount);

            SelectManyItems(_uncommonEnhanceMaterialItem.ID, reqItemCount);
        }

        /// <summary>
        /// Empties the selection and rebuilds the grid, which resets every slot flag to false and
        /// scrolls back to the top.
        /// </summary>
        private void ClearSelectedSlots()
        {
            _selectedItems.Clear();
            SetInventoryItems();
            RefreshSelection();
        }


        public void OnClickUpgradeButton()
        {
            // Disabled first to block repeated clicks. Each exit path calls SetupBottomButton to
            // restore the state that fits the current selection, and on success the enhance
            // callback does this.
            _confirmButton.IsEnabled = false;

            if (_selectedItems.Count <= 0)
            {
                GameMaster.Alerts.AddAlert(Lexicon.Get(LexiconTags.I_GLYPHVIEWER_UPGRADE_TITLE),
                    Lexicon.Get(LexiconTags.I_GLYPHVIEWER_UPGRADE_CONTENT),
                    Lexicon.Get(LexiconTags.B_OK),
                    null, null);
                SetupBottomButton();
                return;
            }

            var glyph = GameMaster.World.Items.GetItem(_glyphId);
        
            if (glyph == null)
            {
                Log.Message(MessageType.Error, "Couldn't retrieve glyph from all items in world by id : " + _glyphId);
                SetupBottomButton();
                return;
            }

            // The maximum level here is the length of the configured points list for the orb's
            // quality, not the literal 10 used elsewhere.
            if (glyph.EnhanceLevel >= GameMaster.World.Config.GetGlyphPointsToNextLevel(glyph.Quality).Count)
            {
                SetupBottomButton();
                return;
            }

            // The consumed entries leave the shown list before Enhance. The callback then rebuilds
            // the grid from the shortened list.
            RemoveOldItems();
            Audio.PlaySound("orb_enhance_click_enhance");
            glyph.Enhance(_selectedItems, () =>
            {
                _selectedItems.Clear();
                _rareSelection.Value = _uncommonSelection.Value = false;
                // Reclassifies after the list has shrunk, so the bulk-select counts match what
                // remains. The inventory-changed event is raised on the next frame.
                ClassifyEnhanceMaterials();
                SetupBottomButton();
                SetupUpgradeContent();
                SetInventoryItems();
                SetupUpgradeContent();
                SetIcon();
                GameMaster.Events.RiseNextFrame(GameEventType.HeroInventoryChanged);
                SetAdditionalWidgets();
            });
        }

        private void SetupBottomButton()
        {
            var item = GameMaster.World.Items.GetItem(_glyphId);
        
            // Enabled only when the orb resolves, is below level 10 and has at least one material
            // selected.
            _confirmButton.IsEnabled = item != null && item.EnhanceLevel < 10 && _selectedItems.Count > 0;
        }
        
        /// <summary>
        /// Base stat plus one increment per level above 1, then raised by GlyphEnhancePerLevel
        /// percent for each enhance level. Example: base 100, increment 10 and level 3 give 120. At
        /// 5 per level and enhance level 4 that is 20%, so 120 + 24 = 144.
        /// </summary>
        private int GetStatValue(GearItem glyph, int enhanceLevel)
        {
            var glyphEnhancePerLevel = GameMaster.World.Config.GlyphEnhancePerLevel;
            int stat = glyph.StatBaseValue + glyph.StatIncrement * Mathf.Max(0, glyph.Level - 1);

            var statValue = glyphEnhancePerLevel * enhanceLevel;

            stat += GMath.Round((float) stat * (float) statValue / 100.0f);
            return stat;
        }
        
        private void UpdateProgressBar()
        {
            if (_orbItem == null)
            {
                _currentProgress.Value = 0f;
                _estimatedProgress.Value = 0f;
                return;
            }

            if (_orbItem.EnhanceLevel >= 10)
            {
                _currentProgress.Value = 1f;
                _estimatedProgress.Value = 0f;
                // At the level cap the bar is full, the estimate is cleared and the percentage is
                // fixed at 100%.
                _orbEnhancePercent.text = "100%";
                return;
            }

            int total = 0;
            int current = 0;

            // percentInBar is the progress toward the next level as a fraction, and it goes above
            // 1 when the selection carries past that level. Example: 1.4 fills the current bar,
            // gives 0.4 as the estimated fraction, and shows "140%".
            var percentInBar = Equations.GetEnhanceProgress(_orbItem, GetSelectedItems(), ref current, ref total);
            var currentProgress = Mathf.Clamp(percentInBar, 0f, 1f);
            var estimatedProgress = percentInBar % 1f;

       
            // The flag switches to a localized text that shows current and total points along with
            // the floored percentage.
            if(GameMaster.Flags.OrbEnhanceValue)
            {
                _orbEnhancePercent.text = Lexicon.GetByTextTag("T_ORB_ENHANCE_VALUE", current, total, Mathf.Floor(percentInBar * 100f));
            }
            else
            {
                _orbEnhancePercent.text = Mathf.Floor(percentInBar * 100f) + "%";
            }

        

            // Running tweens are removed before new ones are built, so rapid selection changes do
            // not fight over the same bar.
            if (_currentProgressTween != null)
            {
                TweensManager.RemoveAnimation(_currentProgressTween);
                _currentProgressTween = null;
            }

            if (_estimatedProgressTween != null)
            {
                TweensManager.RemoveAnimation(_estimatedProgressTween);
                _estimatedProgressTween = null;
            }
        
            // The overflow bar animates only when the selection passes the next level. Otherwise
            // it snaps to 0.
            if (percentInBar > 1)
            {
                //estimate current progress bar;
                _estimatedProgressTween = new TweenProgressBar(_estimatedProgress, _estimatedProgress.Value, estimatedProgress)
                {
                    Time = 0.35f,
                    Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 1f)
                };
            }
            else
            {
                _estimatedProgress.Value = 0f;
            }
        

            // When the current bar is already full and stays full, its tween is skipped and the
            // overflow animation starts at once.
            if (_currentProgress.Value >= 1f && currentProgress >= 1f)
            {
                if (_estimatedProgressTween != null)
                {
                    _estimatedProgressTween.Play();
                }

                return;
            }

            // The current bar animates first, and its OnFinish starts the overflow tween, so the
            // two bars fill in sequence.
            _currentProgressTween = new TweenProgressBar(_currentProgress, _currentProgress.Value, currentProgress)
            {
                Time = 0.35f,
                Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 1f),
                OnFinish = () =>
                {
                    if (_estimatedProgressTween != null)
                    {
                        _estimatedProgressTween.Play();
                    }
                }
            };

            _currentProgressTween.Play();
        
        }

        /// <summary>
        /// Resolves the selected IDs through hero gear, one lookup for each occurrence. IDs that no
        /// longer resolve are logged and skipped, and a null or empty selection returns an empty
        /// list.
        /// </summary>
        private List<GearItem> GetSelectedItems()
        {
            var result = new List<GearItem>();
            
            if (_selectedItems == null || _selectedItems.Count <= 0)
            {
                return result;
            }

            for (int i = 0, count = _selectedItems.Count; i < count; i++)
            {
                var item = GameMaster.Hero.Gear.GetItem(_selectedItems[i]);
                if (item == null)
                {
                    Log.Message(MessageType.Warning, "selected orb is null id: ", _selectedItems[i]);
                    continue;
                }
                result.Add(item);
            }

            return result;
        }
        
        
        /// <summary>
        /// Input to Show. MainGlyph is the id of the orb being enhanced, and GlyphsToShow is the
        /// candidate list, which this popup reverses and shrinks in place.
        /// </summary>
        public class Setup
        {
            public bool OneSlotOnly = false;
            public bool ChangeGlyphOption = false;
            public Int64 MainGlyph;
            public GearItem.EquipSlot Slot;
            public GlyphChosen GlyphChosenDelegate;
            public List<GearItem> GlyphsToShow;
        }
    }
}

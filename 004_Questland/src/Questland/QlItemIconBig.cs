/*
 * Large item tile that shows a quality-based frame, background and level frame, a preview icon,
 * boost visuals, quality stars, a part marker, the level and an optional battle-event multiplier.
 * SetItem stores the item and options, derives a quality index, then runs each Setup step; each
 * step hides or clears its element for a null item. SetDepth stacks the child canvases above the
 * boost manager's sorting orders and remembers the depth for later boost setups. OnTap picks a
 * popup by item kind when enabled, and Reset clears the item and hides the frames.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QlItemIconBig : MonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private List<Sprite> _backgrounds;
        [SerializeField] private Image _frame;
        [SerializeField] private List<Sprite> _frames;
        [SerializeField] private Image _levelFrame;
        [SerializeField] private List<Sprite> _levelFrames;
        [SerializeField] private RectTransform _itemIconParent;
        [SerializeField] private QLBoostManager _boostManager;
        [SerializeField] private QLItemQualityStarsBehaviour _stars;
        [SerializeField] private TextMeshProUGUI _levelLabel;
        [SerializeField] private Canvas _itemIconCanvas;
        [SerializeField] private Canvas _itemLevelFrameCanvas;
        [SerializeField] private Canvas _itemQualityStarsCanvas;
        [SerializeField] private Canvas _partIconCanvas;
        [SerializeField] private Canvas _multiplierCanvas;
        [Header("Multiplier")]
        [SerializeField] private SwitchBehaviour _isMultiplierActive;
        [SerializeField] private TextMeshProUGUI _multiplierText;

        private QLItemIcon _itemIcon;
        private GearItem _item;
        /// <summary>
        /// Set to -1 when there is no item. It picks the frame, level-frame and background sprites
        /// from three lists that share this index order.
        /// </summary>
        private int _qualityIndex;
        private int _biggestSortingOrder;
        /// <summary>
        /// Depth from the last SetDepth call, reused by SetupBoost. It stays 0 until SetDepth is
        /// called.
        /// </summary>
        private int _lastDepth;
        private bool _openItemPopup;
        private Color? _iconColor;
        private bool _showMultipliers;

        public void SetItem(GearItem item, bool openItemPopup = false, Color? overrideIconColor = null, bool showMultiplier = false)
        {
            _item = item;
            _qualityIndex = _item != null ? _item.GetQualityColorIndex() : -1;
            _openItemPopup = openItemPopup;
            _iconColor = overrideIconColor;
            _showMultipliers = showMultiplier;

            SetupFrames();
            SetupBoost();
            SetupPreview();
            SetupItemLevel();
            SetupQualityStars();
            SetupPart();
            SetupMultiplier();
        }

        private void SetupPart()
        {
            if (_partIconCanvas != null)
            {
                _partIconCanvas.gameObject.SetActive(_item != null && _item.IsPart);
            }
        }

        private void SetupQualityStars()
        {
            if (_stars == null || transform == null || transform.Destroyed())
            {
                return;
            }

            if (_item == null)
            {
                _stars.SetQuality(GearItem.ItemQuality.Unknown, QLGrid.ChildAlign.Left);
                return;
            }

            _stars.SetQuality(_item.Quality, QLGrid.ChildAlign.Left);
        }

        private void SetupItemLevel()
        {
            SetupLevelColorForStatCut(false);
        }
        
        /// <summary>
        /// Parts and empty tiles show no level. Otherwise the level is shown, wrapped in a
        /// TextMeshPro color tag when stats are cut, and the level frame appears only for a level
        /// above zero.
        /// </summary>
        public void SetupLevelColorForStatCut(bool areStatsCut)
        {
            if (_item == null || _item.IsPart)
            {
                _levelLabel.text = string.Empty;
                _itemLevelFrameCanvas.gameObject.ChangeActive(false);

                return;
            }

            _levelLabel.text = areStatsCut ? string.Format("<#E94D2DFF>{0}</color>", _item.Level) : _item.Level.ToString();
            _itemLevelFrameCanvas.gameObject.SetActive(_item.Level > 0);
        }

        private void SetupPreview()
        {
            if (_item == null)
            {
                _itemIconParent.gameObject.Deactivate();
                return;
            }

            _itemIconParent.gameObject.Activate();
            // The icon is created on first use and reused on later SetItem calls.
            QLItemIcon icon = GetIcon();
            QLItemIcon.Config config = new QLItemIcon.Config
            {
                Item = _item,
                IconType = IconType.Preview,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                                   QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Amount |
                                   QLItemIcon.RemovableElement.Frame |
                                   QLItemIcon.RemovableElement.Level,
                ShowBoost = false,
                IconSize = (int) _itemIconParent.sizeDelta.y,
                OverrideIconColor = _iconColor
            };

            icon.Set(config);
        }

        private void SetupBoost()
        {
            if (_item == null)
            {
                _boostManager.Setup(GearItem.ItemQuality.Unknown, 0, 0);
                return;
            }

            // Passes the depth from the last SetDepth call, so the boost visuals keep the tile's
            // sorting after an item change.
            _boostManager.Setup(_item.Quality, _item.BoostLevel, _lastDepth);
        }

        private void SetupFrames()
        {
            if (transform == null || transform.Destroyed() || gameObject == null)
            {
                return;
            }

            // Frames show only when the index is valid for all three lists. For example, index 4
            // with five frames but four backgrounds hides all three.
            bool areFramesActive = _qualityIndex >= 0 && _qualityIndex < _frames.Count && _qualityIndex < _levelFrames.Count && _qualityIndex < _backgrounds.Count;
            _frame.gameObject.ChangeActive(areFramesActive);
            _levelFrame.gameObject.ChangeActive(areFramesActive);
            _background.gameObject.ChangeActive(areFramesActive);

            if (!areFramesActive)
            {
                return;
            }

            _frame.sprite = _frames[_qualityIndex];
            _levelFrame.sprite = _levelFrames[_qualityIndex];
            _background.sprite = _backgrounds[_qualityIndex];
        }

        private void SetupMultiplier()
        {
            // The badge appears only when the caller asked for multipliers and the item has an
            // active event multiplier. A multiplier of 2 reads "x2".
            if (!_showMultipliers || _item == null || !_item.HeveEventBattleMultiplierActive)
            {
                _isMultiplierActive.SetValue(false, false);
                return;
            }
            
            _isMultiplierActive.SetValue(true, false);
            _multiplierText.text = string.Format("x{0}", _item.GetBattleEventMultiplier());
        }

        /// <summary>
        /// Layers the canvases above the boost manager's highest order: part marker +2, icon +3,
        /// multiplier +4, level frame +5, stars +6. If the boost manager returns 10, the stars sit
        /// at 16 and 16 is returned, so callers can stack further elements above it.
        /// </summary>
        public int SetDepth(int depth)
        {
            _biggestSortingOrder = _boostManager.SetDepth(depth);
            _itemIconCanvas.overrideSorting = true;
            _itemLevelFrameCanvas.overrideSorting = true;
            _itemQualityStarsCanvas.overrideSorting = true;
            _multiplierCanvas.overrideSorting = true;
            
            if (_partIconCanvas != null)
            {
                _partIconCanvas.sortingOrder = _biggestSortingOrder + 2;
            }

            _itemIconCanvas.sortingOrder = _biggestSortingOrder + 3;
            _multiplierCanvas.sortingOrder = _biggestSortingOrder + 4;
            _itemLevelFrameCanvas.sortingOrder = _biggestSortingOrder + 5;
            _itemQualityStarsCanvas.sortingOrder = _biggestSortingOrder + 6;
            _lastDepth = depth;
            return _biggestSortingOrder + 6;
        }

        /// <summary>
        /// Returns the boost manager's highest order, not the top order that SetDepth returns.
        /// </summary>
        public int GetDepth()
        {
            return _biggestSortingOrder;
        }

        private QLItemIcon GetIcon()
        {
            return _itemIcon ?? (_itemIcon = ResourceLoader.CreateIcon(_itemIconParent));
        }

        public void OnTap()
        {
            if (!_openItemPopup || _item == null)
            {
                return;
            }

            // Kinds are tested in order: giftbox, usable item, orb, then item details. An item
            // matching an earlier test never reaches a later one.
            if (_item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = _item
                });
                return;
            }

            if (_item.IsUsable())
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = _item
                });
                return;
            }

            if (_item.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup
                {
                    Glyph = _item,
                    ShowButtons = false
                });
                return;
            }

            // A part opens the details of the item its shards combine into, with the part passed
            // alongside. The part's origin is written onto the combined item's data first.
            GearItem item = _item.IsPart ? _item.ShardCombineItem : _item;

            if (_item.IsPart)
            {
                item.Data.Origin = _item.Origin;
            }

            PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
            {
                Item = item,
                ItemPart = _item.IsPart ? _item : null,
                ShowButtons = false
            });
        }

        public void Reset()
        {
            // Unity's overloaded null check makes a destroyed component return early instead of
            // touching its images.
            if (this == null || this.Destroyed())
            {
                return;
            }

            // Only the item, the icon and the frames are reset. The level label, stars, boost and
            // multiplier keep their last state until the next SetItem.
            _item = null;
            if (_itemIcon != null)
            {
                _itemIcon.Reset();
            }
            _frame.gameObject.Deactivate();
            _levelFrame.gameObject.Deactivate();
            _background.gameObject.Deactivate();
            _qualityIndex = -1;
        }
    }
}

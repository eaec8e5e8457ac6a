/*
 * Shows one gear item in a preview slot and opens its details on request. Setup stores the item,
 * then fills the quality text and color, the uppercase name and an icon. Each step first resets to
 * a blank state, so a null item leaves the slot empty. The icon is created once under its parent
 * and reused on later Setup calls. The info button opens the orb popup for orbs. Any other item
 * opens the comparison popup, which shows the combined item when the stored one is a part.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGearPreviewSlot : ExtendedMonoBehaviour
    {
        private GearItem           _itemToShow;
        private QLItemIcon         _spawnedIcon;
        [SerializeField] private QLButtonLoader         _buttonInfo;
        [SerializeField] private RectTransform          _itemIconParent;
        [SerializeField] private TextMeshProUGUI        _quality;
        [SerializeField] private TextMeshProUGUI        _name;
        [SerializeField] private UUITextMeshProColorPalette  _qualityColor;

        public void Setup(GearItem item)
        {
            _itemToShow = item;
            SetupQuality(item);
            SetupName(item);
            SetupIcon(item);
        }

        private void SetupIcon(GearItem item)
        {
            // A null item hides the icon parent rather than clearing the icon, so the icon keeps
            // its old content while hidden.
            if (item == null)
            {
                _itemIconParent.gameObject.SetActive(false);
                return;
            }
            _itemIconParent.gameObject.SetActive(true);
            QLItemIcon.Config config = new QLItemIcon.Config
                                       {
                                           Item = item,
                                           ElementsToRemove = QLItemIcon.RemovableElement.Level,
                                           IconSize = 80
                                       };
            
            QLItemIcon itemIcon = GetIconBehaviour();
            itemIcon.Set(config);
        }

        private void SetupName(GearItem item)
        {
            _name.text = string.Empty;
            if (item == null) return;
            _name.text = item.Name.ToUpper();
        }

        private void SetupQuality(GearItem item)
        {
            // Text, color index 0 and the button label are reset before the null check, so an
            // empty slot never keeps the previous item's quality.
            _quality.text = string.Empty;
            _qualityColor.ColorIndex = 0;
            _qualityColor.updateColor();
            _buttonInfo.UpdateContent(Lexicon.Get(LexiconTags.B_INFO));
            if (item == null) return;
            _quality.text = Lexicon.GetItemQuality(item.Quality).ToUpper();
            _qualityColor.ColorIndex = item.GetQualityColorIndex();
            _qualityColor.updateColor();
        }

        private QLItemIcon GetIconBehaviour()
        {
            // The spawned icon is cached. If CreateIcon returns null the cache stays null, and the
            // next call tries to create it again.
            if (_spawnedIcon != null)
            {
                return _spawnedIcon;
            }

            _spawnedIcon = ResourceLoader.CreateIcon(_itemIconParent);

            if (_spawnedIcon == null)
            {
                Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
                return null;
            }

            return _spawnedIcon;
        }

        public void OnClickInfoButton()
        {
            // There is nothing to show before Setup or after Setup(null).
            if (_itemToShow == null) return;
            if (_itemToShow.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup()
                {
                    Glyph = _itemToShow,
                    ShowButtons = false
                });
                return;
            }
            // A part is shown as the item it combines into. The part's Origin is written onto that
            // item's Data, and the part itself is passed as ItemPart.
            GearItem itemtoShow = _itemToShow.IsPart ? _itemToShow.ShardCombineItem: _itemToShow;
            if (_itemToShow.IsPart)
            {
                itemtoShow.Data.Origin = _itemToShow.Origin;
            }
            PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
            {
                Item = itemtoShow,
                ItemPart = _itemToShow.IsPart ? _itemToShow : null,
                ShowButtons = false,
            });
        }
    }
}

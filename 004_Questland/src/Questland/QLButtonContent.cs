/*
 * Builds a button's label according to the content type chosen beforehand with SetupContentType,
 * combining a title, icon strings and prices in fixed space-separated formats. Most types compare
 * new input with the cached title, price and icon, and return early when nothing changed. The
 * template type also sets a secondary price text and an item icon that is created once and reused.
 * SetupElements sizes the layout elements and shows or hides the secondary text and the icon for
 * each type.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLButtonContent : MonoBehaviour {
        private QLButtonContentType _type;
        private QLTextIconType _iconType;

        private string _title;
        private int    _currentPrice;

        private uint     _templateID;
        private QLItemIcon _itemIcon;
        private int        _templateSize;

        /// <summary>
        /// Format strings share their argument order; ICON_TEXT_FORMAT swaps the placeholders so
        /// the icon comes before the title with the same arguments.
        /// </summary>
        private const string STANDARD_CONTENT_FORMAT             = "{0}";
        private const string TEXT_ICON_PRICE_FORMAT              = "{0} {1} {2}";
        private const string TEXT_ICON_PRICE_ICON_PRICE_FORMAT   = "{0} {1} {2} {3} {4}";
        private const string TEXT_ICON_FORMAT                    = "{0} {1}";
        private const string ICON_TEXT_FORMAT                    = "{1} {0}";

        [SerializeField] private TextMeshProUGUI _buttonText;
        [SerializeField] private LayoutElement   _primaryTextLayoutElement;

        [SerializeField] private LayoutElement   _iconParent;
        [SerializeField] private TextMeshProUGUI _secondaryText;
        [SerializeField] private LayoutElement   _secondaryTextLayoutElement;

        [SerializeField] private CanvasGroup _canvasGroup;

        public void SetupContentType(QLButtonContentType type) {
            _type = type;
        }

        /// <summary>
        /// Changes smaller than 0.001 are ignored, which avoids reassigning the canvas alpha on
        /// every repeated call.
        /// </summary>
        public void SetAlpha(float alpha) {
            if (GMath.AlmostEquals(alpha, _canvasGroup.alpha, 0.001f)) {
                return;
            }
            _canvasGroup.alpha = alpha;
        }

        public void SetData(string title = null, int? price = null, QLTextIconType iconType = QLTextIconType.Unknown, int? price2 = null, QLTextIconType icon2 = QLTextIconType.Unknown, uint templateID = 0, int templateSize = 0) {
            // The type must be set before this call; a type with no case here leaves the label
            // unchanged.
            switch (_type) {
                case QLButtonContentType.Normal: {
                    // A null or unchanged title leaves the label alone.
                    if (title == null || title.Equals(_title)) {
                        return;
                    }

                    SetupElements(10, false, 0, false);
                    _title = title;

                    _buttonText.text = string.Format(STANDARD_CONTENT_FORMAT, title);
                    break;
                }
                case QLButtonContentType.TitleIconPrice: {
                    // The && binds tighter than ||, so a null title always returns, and otherwise
                    // all of title, price and icon must match for the call to be skipped.
                    if (title == null || title.Equals(_title) && _currentPrice.Equals(price) && iconType.Equals(_iconType)) {
                        return;
                    }

                    SetupElements(10, false, 0, false);
                    _title        = title;
                    // A missing price becomes 0, and a price of 0 or less shows the title alone.
                    _currentPrice = price ?? 0;
                    _iconType     = iconType;

                    if (_currentPrice <= 0) {
                        _buttonText.text = string.Format(STANDARD_CONTENT_FORMAT, title);
                        return;
                    }

                    _buttonText.text = string.Format(TEXT_ICON_PRICE_FORMAT, title, iconType == QLTextIconType.Unknown ? string.Empty : QLTextIconGetter.GetIconString(iconType), !price.HasValue ? string.Empty : StringFormatter.BigNumberSymbolicated(price.Value));
                    break;
                }
                case QLButtonContentType.TextIcon:
                case QLButtonContentType.IconText: {
                    if (title == null || title.Equals(_title) && iconType.Equals(_iconType)) {
                        return;
                    }

                    SetupElements(10, false, 0, false);
                    _title    = title;
                    _iconType = iconType;

                    _buttonText.text = string.Format(_type == QLButtonContentType.TextIcon ? TEXT_ICON_FORMAT : ICON_TEXT_FORMAT, title, iconType == QLTextIconType.Unknown ? string.Empty : QLTextIconGetter.GetIconString(iconType));
                    break;
                }
                case QLButtonContentType.Icon: {
                    // Skips an Unknown icon and an icon equal to the cached one.
                    if (iconType == QLTextIconType.Unknown || _iconType.Equals(iconType)) {
                        return;
                    }

                    SetupElements(10, false, 0, false);
                    _iconType        = iconType;
                    _buttonText.text = string.Format(STANDARD_CONTENT_FORMAT, QLTextIconGetter.GetIconString(iconType));
                    break;
                }
                case QLButtonContentType.TitleIconPriceIconPrice: {
                    // All five inputs are required; no change check is made here, so valid input
                    // always rewrites the label.
                    if (title == null || iconType == QLTextIconType.Unknown || icon2 == QLTextIconType.Unknown || !price2.HasValue || !price.HasValue) {
                        GLog.Warning("Wrong content type or provided not correct data");
                        return;
                    }

                    SetupElements(10, false, 0, false);
                    _title        = title;
                    _currentPrice = price.Value;
                    _iconType     = iconType;

                    _buttonText.text = string.Format(TEXT_ICON_PRICE_ICON_PRICE_FORMAT, _title, QLTextIconGetter.GetIconString(iconType), price, QLTextIconGetter.GetIconString(icon2), price2);
                    break;
                }
                case QLButtonContentType.TitleTemplateIconPrice: {
                    if (title == null || !price.HasValue) {
                        return;
                    }

                    // Size and ID are replaced only by positive values, so later calls can update
                    // the title and price while keeping the icon from an earlier call.
                    if (templateSize > 0) {
                        _templateSize = templateSize;
                    }

                    if (templateID > 0) {
                        _templateID = templateID;
                    }

                    _title = title;
                    // An ID of 0 keeps the template ID set by the guarded assignment above.
                    _templateID = templateID > 0 ? templateID : _templateID;
                    _currentPrice    = price.Value;
                    _buttonText.text = _title;
                    
                    // The icon area is exactly the template size wide, and SetItemIcon reads that
                    // width back as the icon size.
                    _iconParent.minWidth = _templateSize;
                    _iconParent.preferredWidth = _templateSize;
                    SetItemIcon(_templateID);

                    _secondaryText.text = StringFormatter.BigNumberSymbolicated(_currentPrice);
                    // Widths scale with character counts; the title "Buy" gets a preferred width
                    // of 300.
                    SetupElements(title.Length, true, _secondaryText.text.Length, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Each layout element's preferred width is 100 per character, so the fixed value 10 used
        /// by the simple types gives 1000.
        /// </summary>
        private void SetupElements(int primaryTextSize, bool secondaryTextEnabled, int secondaryTextSize, bool templateIconEnabled) {
            _primaryTextLayoutElement.preferredWidth = primaryTextSize * 100;

            _secondaryText.gameObject.ChangeActive(secondaryTextEnabled);
            _secondaryTextLayoutElement.preferredWidth = secondaryTextSize * 100;
            
            _iconParent.gameObject.ChangeActive(templateIconEnabled);
        }

        /// <summary>
        /// An ID of 0 hides any existing icon instead of destroying it. The icon is created only
        /// the first time it is needed and is then updated in place.
        /// </summary>
        public void SetItemIcon(uint itemTemplateID) {
            if (itemTemplateID <= 0) {
                if (_itemIcon != null) {
                    _itemIcon.gameObject.Deactivate();
                }
                return;
            }

            if (_itemIcon == null) {
                _itemIcon = ResourceLoader.CreateIcon(_iconParent.transform);
            }

            var item = GearItem.CreateItem(itemTemplateID);
            // The icon size comes from the parent's minWidth, so it follows the template size set
            // by the caller.
            _itemIcon.Set(new QLItemIcon.Config {
                Item              = item,
                ColliderEnabled = false,
                HoldActionEnabled = false,
                IconSize          = (int) _iconParent.minWidth,
                ElementsToRemove = (QLItemIcon.RemovableElement)(-1)
            });
            _itemIcon.gameObject.Activate();
        }

        public void SetTextBasedOnColor(Color fontColor, Material material) {
            _buttonText.fontMaterial = material;
            _buttonText.color = fontColor;
        }

        /// <summary>
        /// Returns the last title stored by SetData, or null if none was set; QLButton compares it
        /// with the claim text.
        /// </summary>
        public string GetTitle() {
            return _title;
        }
    }
}

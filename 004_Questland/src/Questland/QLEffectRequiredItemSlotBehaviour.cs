/*
 * Fills one row that shows a combined effect: its name, its value with a coloured stat shortcut,
 * an icon matching its stat type, and an icon for the first item it requires. Clicking that icon
 * opens the item's popup. When the effect is not active, the row can show an inactive marker and
 * fade the icon.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLEffectRequiredItemSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private bool _useTransparency = false;
        [SerializeField]
        private TextMeshProUGUI _name = null;
        [SerializeField]
        private TextMeshProUGUI _effect = null;
        [SerializeField]
        private RectTransform _iconParent = null;
        [SerializeField]
        private GameObject _inactive = null;

        [SerializeField]
        private Color _secondColor = default;

        [SerializeField]
        private Image _attackIcon = null;
        [SerializeField]
        private Image _magicIcon = null;
        [SerializeField]
        private Image _healthIcon = null;
        [SerializeField]
        private Image _defenceIcon = null;

        private QLItemIcon _icon;

        public void SetEffect(CombinedEffect effect, GearItem.EquipSlot slot)
        {
            // A null effect clears the texts and hides the item icon. The stat icons and inactive
            // marker keep their previous state.
            if (effect == null)
            {
                _name.text = string.Empty;
                _effect.text = string.Empty;
                _iconParent.gameObject.SetActive(false);
                return;
            }

            _name.text = string.IsNullOrEmpty(effect.Name) ? string.Empty : effect.Name.ToUpper();
            _effect.text = StringFormatter.CombinedEffectStat(effect.Type, effect.Value) + " " + GetEffectName(effect.Type);
            SetEffectTypeIcon(effect.Type);

            var requiredItems = effect.RequiredItems;
            // When no items are required, the method returns before the icon, transparency and
            // inactive marker are updated, so they keep what an earlier call set.
            if (requiredItems == null || requiredItems.Count == 0)
            {
                return;
            }

            _iconParent.gameObject.SetActive(true);
            // The item icon is created once under _iconParent and reused on later calls.
            if (_icon == null)
            {
                _icon = ResourceLoader.CreateIcon(_iconParent);
            }

            _icon.Set(new QLItemIcon.Config()
            {
                Item = requiredItems[0],
                IconSize = (int)_iconParent.rect.width,
                ShowLevel = false,
                OnItemSelected = (id) =>
                {
                    // The click can arrive after this row is destroyed, so the callback checks
                    // that first.
                    if (this == null || this.Destroyed())
                    {
                        return;
                    }

                    if (requiredItems[0] == null)
                    {
                        return;
                    }

                    requiredItems[0].ShowPopup();
                }
            });

            if (_useTransparency)
            {
                // An inactive effect is shown at half opacity.
                _iconParent.SetAlphaRecursive(effect.IsActive ? 1 : 0.5f);
            }

            _inactive.SetActive(!effect.IsActive);
        }

        private void SetEffectTypeIcon(GearItem.StatType type)
        {
            // Only the icon for the effect's type stays visible; a type outside these four hides
            // all of them.
            _attackIcon.SetAlpha(type == GearItem.StatType.Attack ? 1 : 0);
            _magicIcon.SetAlpha(type == GearItem.StatType.Magic ? 1 : 0);
            _healthIcon.SetAlpha(type == GearItem.StatType.Health ? 1 : 0);
            _defenceIcon.SetAlpha(type == GearItem.StatType.Defence ? 1 : 0);
        }

        private string GetEffectName(GearItem.StatType type)
        {
            // Builds a TextMeshPro colour tag from _secondColor. For example, r = 1, g = 0.5, b =
            // 0 gives 255, 127, 0, which becomes "<#FF7F00>". The whole result is then
            // upper-cased, shortcut text included.
            return string.Format(" <#{0:X2}{1:X2}{2:X2}>{3}</color>", (int)(_secondColor.r * 255), (int)(_secondColor.g * 255), (int)(_secondColor.b * 255), Lexicon.GetStatShortcut(type)).ToUpper();
        }
    }
}

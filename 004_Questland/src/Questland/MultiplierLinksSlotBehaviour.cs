/*
 * Shows one bonus link row: the bonus value and type text and up to four item slot views, each
 * marking the equip slot it needs. Initliaze must run before Setup or SetSlotsActive, because both
 * index _itemsSlots. Setup writes the text and the required slot icons. SetSlotsActive then lights
 * each slot and switches the bonus text to active colours only when every slot is met.
 * SetSeparatorActive only recolours the separator under the row.
 */
using System.Linq;
using DataEntity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class MultiplierLinksSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private MultiplierItemSlotBehaviour _itemSlotTemplate;
        [SerializeField] private GameObject[] _itemSlotsSlots; // list of all possible slots transform

        [SerializeField] private TextMeshProUGUI _bonusValueText;
        [SerializeField] private TextMeshProUGUI _bonusTypeText;
        [SerializeField] private GameObject _bonusTextSeparator; //Dash between values and type

        [SerializeField] private Color _valueInactiveColor;
        [SerializeField] private Color _valueActiveColor;
        [SerializeField] private Color _typeInactiveColor;
        [SerializeField] private Color _typeActiveColor;

        [SerializeField] private Image _separatorImage;
        [SerializeField] private Color _separatorInactiveColor;
        [SerializeField] private Color _separatorActiveColor;

        /// <summary>
        /// Always holds four entries after Initliaze: the template and three clones.
        /// </summary>
        private MultiplierItemSlotBehaviour[] _itemsSlots;
        private EventBonusType _bonusType;

        public bool IsActive { get; private set; }

        public void Initliaze()
        {
            // Clones are moved to the local positions of _itemSlotsSlots[1] to [3], so that array
            // needs at least four entries.
            _itemsSlots = new MultiplierItemSlotBehaviour[4];
            _itemsSlots[0] = _itemSlotTemplate;
            for (int i = 1; i < 4; i++)
            {
                var go = Instantiate(_itemSlotTemplate.gameObject, _itemSlotTemplate.transform.parent, false);
                var itemSlot = go.GetComponent<MultiplierItemSlotBehaviour>();
                _itemsSlots[i] = itemSlot;
                itemSlot.transform.localPosition = _itemSlotsSlots[i].transform.localPosition;
            }
        }

        public void Setup(BattleEventBonusSlot bonuses)
        {
            _bonusValueText.text = bonuses.GetBonusValueString();
            _bonusTypeText.text = QLTextIconGetter.GetEventBonusIconString(bonuses.BonusType, Color.white) + " " + Lexicon.GetEventBonus(bonuses.BonusType);
            _bonusType = bonuses.BonusType;
            // Positions beyond the bonus's slot count are hidden. For example, a count of 2 hides
            // indices 2 and 3.
            for (int i = bonuses.GetSlotsCount(); i < _itemsSlots.Length; i++)
            {
                _itemsSlots[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _itemsSlots.Length; i++)
            {
                var itemSlot = _itemsSlots[i];
                var equipSlot = bonuses.GetEquiptSlotForSlot(i);
                // A Glyphs need shows the orb frame with no equip icon, because Unknown hides all
                // icons and skips the tint.
                if (equipSlot == GearItem.EquipSlot.Glyphs)
                {
                    itemSlot.SetEquipSlotIcon(GearItem.EquipSlot.Unknown);
                    itemSlot.SetIsOrb(true);
                }
                else
                {
                    itemSlot.SetEquipSlotIcon(equipSlot);
                }
            }
        }

        private void SetBonusActive(bool isActive)
        {
            _bonusValueText.color = isActive ? _valueActiveColor : _valueInactiveColor;
            var color = isActive ? _typeActiveColor : _typeInactiveColor;
            _bonusTypeText.color = color;
            // The type text is rebuilt because the icon string takes the colour itself, and
            // setting the text colour alone would not recolour the icon.
            _bonusTypeText.text = QLTextIconGetter.GetEventBonusIconString(_bonusType, color) + " " + Lexicon.GetEventBonus(_bonusType);
            _bonusTextSeparator.SetActive(isActive);
            IsActive = isActive;
        }

        public void SetSlotsActive(bool[] active)
        {
            // active must not be longer than four, the size of _itemsSlots.
            for (int i = 0; i < active.Length; i++)
            {
                _itemsSlots[i].SetAcive(active[i]);
            }
            
            // All returns true on an empty array, so a bonus with no required slots counts as
            // active.
            SetBonusActive(active.All(x => x));
        }
        
        public void SetSeparatorActive(bool isActive)
        {
            _separatorImage.color = isActive ? _separatorActiveColor : _separatorInactiveColor;
        }
    }
}

/*
 * Fills the header of the screen where gear is chosen for a collection slot. It shows the
 * currently equipped item with a stat frame, localized labels, the predicted stat gain and the
 * slot upgrade percentage, and icons for the slot's stat type. SetupTopBar is the only public
 * entry and runs three steps: set the equipped item, fill the texts, swap the stat icons. The
 * equipped item's icon and its stat frame are created lazily and reused on later calls.
 */
using Tornelia.Stone;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
    public class QLCollectionChooseGearTopBar : MonoBehaviour
    {
        [SerializeField] private Transform _iconParent;
        [SerializeField] private TextMeshProUGUI _equippedGearText;
        [SerializeField] private TextMeshProUGUI _bonusText;
        [SerializeField] private TMPLayoutWidthFitter _statisticName;
        [SerializeField] private TextMeshProUGUI _slotPropertiesText;
        [SerializeField] private TextMeshProUGUI _addedStatisticText;
        [SerializeField] private TMPLayoutWidthFitter _addedStatisticValue;
        [SerializeField] private TextMeshProUGUI _slotUpgradeText;
        [SerializeField] private TMPLayoutWidthFitter _slotUpgradeValue;
        [SerializeField] private TextMeshProUGUI _gearsInCollectionText;
        [SerializeField] private TextMeshProUGUI _emptySlot;
        /// <summary>
        /// Every image here gets the same sprite, picked by stat type.
        /// </summary>
        [SerializeField] private Image[] _statImages;
        /// <summary>
        /// Indexed by stat type: 0 Magic, 1 Health, 2 Attack, 3 Defence; it needs at least four
        /// entries.
        /// </summary>
        [SerializeField] private Sprite[] _statIcons;
        
        /// <summary>
        /// Template passed to QLItemIcon.CreateStateFrame when the icon has no stat frame yet.
        /// </summary>
        [SerializeField] private GameObject _statsFrame;
        /// <summary>
        /// Created on first use and then reconfigured for each new equipped item.
        /// </summary>
        private QLItemIcon _icon;
        #region Callbacks

        /// <summary>
        /// A null item shows an empty bonus and a "+0" stat value, and the texts and icons still
        /// refresh.
        /// </summary>
        public void SetupTopBar(GearItem item, CollectionsType collectionsType, int slotNumber, GearItem.StatType statType)
        {
            SetEquippedItem(item, statType);
            FillTexts(item, collectionsType, slotNumber, statType);
            ChangeIcons(statType);
        }

        void ChangeIcons(GearItem.StatType statType)
        {
            Sprite sprite = GetStatSprite(statType);

            // A stat type outside the four mapped ones gives a null sprite, which clears every
            // stat image.
            for (int i = 0; i < _statImages.Length; i++)
            {
                _statImages[i].sprite = sprite;
            }
        }

        private Sprite GetStatSprite(GearItem.StatType statType)
        {
            switch (statType)
            {
                case GearItem.StatType.Magic:
                    return _statIcons[0];
                case GearItem.StatType.Health:
                    return _statIcons[1];
                case GearItem.StatType.Attack:
                    return _statIcons[2];
               
                case GearItem.StatType.Defence:
                    return _statIcons[3];
               
                default:
                    return null;

            }
        }
        
        void FillTexts(GearItem item, CollectionsType collectionsType, int slotNumber, GearItem.StatType statType)
        {
            _statisticName.SetText(Lexicon.GetStatShortcut(statType), false);

            _slotPropertiesText.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_SLOT_PROPERTIES");
            _addedStatisticText.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_ADDED_STAT");
  
            // The predicted gain comes from the item itself for this collection and slot; a null
            // item shows "+0".
            string statValue = string.Format("+{0}", item == null ? 0 : item.PredictCollectionStatValue(collectionsType, slotNumber, null));

            _addedStatisticValue.SetText(statValue, false);

            _slotUpgradeText.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_SLOT_UPGRADE");
            // The hero's upgrade for this slot is shown with a percent sign, so a value of 15
            // appears as "15%".
            string slotLevelValue = string.Format("{0}%", GameMaster.Hero.Stats.GetCollectionSlotUpgrade(collectionsType, slotNumber));

            _slotUpgradeValue.SetText(slotLevelValue, false);

            _equippedGearText.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_EQUIPPED_GEAR");

            _gearsInCollectionText.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_SHOW_GEARS_IN_COLL");

            _emptySlot.text = Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_EMPTY_SLOT");
        }

        void SetEquippedItem(GearItem item, GearItem.StatType statType)
        {
            bool isEmpty = (item == null);
            string bonusText = string.Empty;

            // With no item, the icon is left as it is and only the bonus text is cleared.
            if (!isEmpty)
            {
                CreateIcon(item, statType);
                bonusText = GetBounusText(item);
            }
            _bonusText.text = bonusText;
        }

        /// <summary>
        /// Create Icons For Equipped Gear
        /// </summary>
        void CreateIcon(GearItem item, GearItem.StatType statType)
        {
            if(_icon == null)
            {
                _icon = ResourceLoader.CreateIcon(_iconParent);
            }

            // Level and Frame are left out of the removed elements, so this icon keeps both.
            _icon.Set(new QLItemIcon.Config()
            {
                Item = item,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                                   QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Amount 
            });

            // The stat frame is refreshed on every call, because the item or stat type may have
            // changed even when the icon is reused.
            AddIconStatFrame(_icon, statType);
        }

        void AddIconStatFrame(QLItemIcon itemIcon, GearItem.StatType statType)
        {
            // The frame is created once per icon; the second check skips SetValues if creation
            // produced no frame.
            if(itemIcon.StatsFrame == null)
            {
                itemIcon.CreateStateFrame(_statsFrame);
            }
            if (itemIcon.StatsFrame != null)
            {
                GearItem item = itemIcon.Item;
                // Only the primary stat is highlighted; the second stat slot is passed as Unknown.
                itemIcon.StatsFrame.SetValues(item, statType, GearItem.StatType.Unknown,true);
            }
            
        }

        private string GetBounusText(GearItem item)
        {
            float bonusValue = item.GivenBounusesValue();
            // Bonus text appears only for a positive total, with the value rounded through
            // GMath.Round before formatting; zero or negative shows nothing.
            return bonusValue > 0f ? Lexicon.GetByTextTag("L_COLL_CHOOSE_ITEM_BONUSES", GMath.Round(bonusValue)) : string.Empty;

        }
        #endregion
    }
}

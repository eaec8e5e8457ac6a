/*
 * Fills the configured stat rows for one item in a comparison, with one row per stat origin. Each
 * row shows the stat value from that origin and its share of the item's total stat in percent. The
 * row is coloured against the same origin on the compared item. Setup stores the item, the
 * compared item and the stat, then refreshes every row.
 */
using System.Collections.Generic;
using System.Globalization;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLCompareItemStatSpecificationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The right slot puts the percentage first and the left slot puts it last, so both columns
        /// read outward: for example '(70%) 140' on the right and '140 (70%) ' on the left.
        /// </summary>
        private const string FORMAT_RIGHT_ITEM = "({0}%) {1}";
        private const string FORMAT_LEFT_ITEM = "{1} ({0}%) ";
        
        [SerializeField] private List<SingleStat> _statBars;
        [SerializeField] private bool _isRightSlot;

        [Header("Stat Colors")]
        [SerializeField] private Color _betterStatColor;
        [SerializeField] private Color _worseStatColor;
        [SerializeField] private Color _normalStatColor;
        
        [Header("Disable in upgrade origin")]
        [SerializeField] private bool _disableAddingBaseStatToUpgrade;
        
        private GearItem _compareItem;
        private GearItem _item;
        private GearItem.StatType _stat;
        
        public void Setup(GearItem item, GearItem compareItem, GearItem.StatType stat)
        {
            _item = item;
            _compareItem = compareItem;
            _stat = stat;

            for (int i = 0, c = _statBars.Count; i < c; i++)
            {
                SetupStat(_statBars[i]);
            }
        }

        private void SetupStat(SingleStat statBar)
        {
            TextMeshProUGUI valueText = statBar.StatValue;
            if (_item == null)
            {
                // Without an item, the row shows a zero value and zero percent in the normal
                // colour.
                valueText.text = string.Format(_isRightSlot ? FORMAT_RIGHT_ITEM : FORMAT_LEFT_ITEM, 0, 0);
                valueText.color = _normalStatColor;
                return;
            }

            StatOriginType origin = statBar.Origin;
            
            float lootBaseStat = _item.GetStat(_stat);
            int thisStatValue = (int)_item.GetStatByOrigin(origin, _stat);
            int compareStatValue = _compareItem != null ? (int)_compareItem.GetStatByOrigin(origin, _stat) : 0;

            // Upgrade rows include the base value unless this is disabled, so base 100 plus
            // upgrade 40 shows 140. The compared item's value is summed the same way.
            if (!_disableAddingBaseStatToUpgrade && origin == StatOriginType.Upgrade)
            {
                thisStatValue += (int)_item.GetStatByOrigin(StatOriginType.Base, _stat);
                compareStatValue += _compareItem != null ? (int)_compareItem.GetStatByOrigin(StatOriginType.Base, _stat) : 0;
            }
            
            // A zero value shows in the normal colour. Otherwise ties and higher values count as
            // better, so 140 against 140 gets the better colour.
            if (thisStatValue == 0)
            {
                valueText.color = _normalStatColor;
            }
            else
            {
                valueText.color = thisStatValue >= compareStatValue ? _betterStatColor : _worseStatColor;
            }
            
            // The percentage is the row value divided by the item's total stat, rounded to the
            // nearest whole number with halves going to even, so 140 of 200 gives 70. A near-zero
            // total leaves the percentage empty instead of dividing by zero.
            valueText.text = string.Format(_isRightSlot ? FORMAT_RIGHT_ITEM : FORMAT_LEFT_ITEM
                , lootBaseStat.AlmostEquals(0f, 0.0001f) ? string.Empty : System.Math.Round(thisStatValue / lootBaseStat * 100).ToString(CultureInfo.InvariantCulture)
                , StringFormatter.StatNumber(thisStatValue));
        }
        
        /// <summary>
        /// Inspector pairing of a stat origin with the text that shows it.
        /// </summary>
        [System.Serializable]
        private class SingleStat
        {
            public StatOriginType Origin;
            public TextMeshProUGUI StatValue;
        }
    }
}

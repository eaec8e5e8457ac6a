/*
 * Fills an item icon's stat overlay: a top-left stat icon, plus a bottom-right stat icon with its
 * value label. SetValues stores the item and then applies both stats. A stat type of Unknown hides
 * that part, and a missing serialized reference turns that part into a no-op. Sprites come from a
 * fixed four-entry lookup by stat type.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLItemIconStatsFrame : MonoBehaviour
    {
        [SerializeField] private GameObject _statisticIconBackground;
        [SerializeField] private Image _bottomRightStatImages;
        [SerializeField] private Image _topLeftStatImage;
        [SerializeField] private TMPContentWidthFitter _statisticLabel;
        [SerializeField] private Sprite[] _statIcons;

        /// <summary>
        /// Assigned in SetValues before SetBottomStatistic reads it, so the bottom stat has to be
        /// applied after this assignment.
        /// </summary>
        private GearItem _item;
        
        public void SetValues(GearItem item, GearItem.StatType bottomStatType, GearItem.StatType topStatType = GearItem.StatType.Unknown, bool isCalculatingForCollection = false)
        {
            _item = item;
            SetTopStatistic(topStatType);
            SetBottomStatistic(bottomStatType, isCalculatingForCollection);
        }

        private void SetTopStatistic(GearItem.StatType statType)
        {
            if (!_statisticIconBackground || !_topLeftStatImage)
            {
                return;
            }

            bool statTypeIsAvailable = (statType != GearItem.StatType.Unknown);
            // Toggling only when the state differs avoids redundant activation calls.
            if (_statisticIconBackground.gameObject.activeSelf != statTypeIsAvailable)
            {
                _statisticIconBackground.gameObject.ChangeActive(statTypeIsAvailable);
            }
            if (statTypeIsAvailable)
            {
                _topLeftStatImage.sprite = GetStatSprite(statType);
            }
        }
        
        private void SetBottomStatistic(GearItem.StatType statType, bool isCalculatingForCollection = false)
        {
            if (!_statisticLabel || !_bottomRightStatImages)
            {
                return;
            }

            bool statTypeIsAvailable = (statType != GearItem.StatType.Unknown);
            if (_statisticLabel.gameObject.activeSelf != statTypeIsAvailable)
            {
                _statisticLabel.gameObject.ChangeActive(statTypeIsAvailable);
            }
            if (statTypeIsAvailable)
            {
                float statAmount = _item.GetStat(statType, isCalculatingForCollection:isCalculatingForCollection);
                float eventMultiplier = _item.GetBattleEventMultiplier();
                // A multiplier of zero or less counts as no event, and the raw stat is shown. For
                // example, stat 105 with multiplier 1.5 gives Mathf.Round(157.5) = 158.
                if (eventMultiplier > 0f)
                    statAmount = Mathf.Round(statAmount * eventMultiplier);
                _statisticLabel.SetText(statAmount.ToString(), false);
                _statisticLabel.gameObject.Activate();
                _bottomRightStatImages.sprite = GetStatSprite(statType);
            }
        }

        private Sprite GetStatSprite(GearItem.StatType statType)
        {
            // Entries 0 to 3 of _statIcons map to Magic, Health, Attack and Defence, so the
            // serialized array needs at least four entries in that order. Any other type yields a
            // null sprite.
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
    }
}

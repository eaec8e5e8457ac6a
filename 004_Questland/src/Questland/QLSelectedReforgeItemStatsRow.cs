/*
 * Fills one base-stat row with the stat name and its rounded base value without reforge, plus an
 * optional bonus marker. For an item equipped on the hero, the label uses the inactive color and
 * the marker shows whether the combined effects include that stat, colored by whether any of them
 * is active. For other items, the whole row is colored active only when the stat matches the
 * item's collection stat.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLSelectedReforgeItemStatsRow : MonoBehaviour {

        [SerializeField]
        private TextMeshProUGUI _statsRow = default;
        [SerializeField]
        private Image _bonusMarker = default;
        [SerializeField]
        private Color _activeBonusColor = default;
        [SerializeField]
        private Color _inactiveBonusColor = default;

        public void ClearRow() {
            DeactivateMarker();
            _statsRow.text = string.Empty;
            // The color goes back to active, so a cleared row starts from the same color as a
            // freshly filled one.
            _statsRow.color = _activeBonusColor;
        }

        public void SetupStatRow(GearItem item, List<CombinedEffect> effects, GearItem.StatType statType) {
            DeactivateMarker();
            if(_statsRow == null) {
                return;
            }
            if(item.EquippedOn == GearItem.EquipedPlace.Hero) {
                _statsRow.text = QLTextIconGetter.GetStatStringByName(statType, _inactiveBonusColor) + " " + StringFormatter.StatNumber(GMath.Round(item.GetBaseStatWithoutReforge(statType)), false);
                _statsRow.color = _activeBonusColor;
                if(effects != null) {
                    // Example: two Attack effects, the first inactive and the second active, give
                    // a marker in the active color, and the loop stops there. Only inactive Attack
                    // effects give the inactive color. With none, the marker stays hidden.
                    bool activeBonusFound = false;
                    bool activeBonusFromCollection = false;
                    for(int i = 0, cnt = effects.Count; i < cnt; i++) {
                        CombinedEffect effect = effects[i];
                        if(effect.Type != statType) {
                            continue;
                        }
                        activeBonusFound = true;
                        if(effect.IsActive) {
                            activeBonusFromCollection = true;
                            break;
                        }
                    }
                    if(activeBonusFound) {
                        ActivateMarker(activeBonusFromCollection);
                    }
                }
            } else {
                Color color = item.GetCollectionStatType() == statType ? _activeBonusColor : _inactiveBonusColor;
                _statsRow.text = QLTextIconGetter.GetStatStringByName(statType, color) + " " + StringFormatter.StatNumber(GMath.Round(item.GetBaseStatWithoutReforge(statType)), false);
                _statsRow.color = color;
            }
        }

        private void DeactivateMarker() {
            if(_bonusMarker == null) {
                return;
            }
            _bonusMarker.gameObject.Deactivate();
        }

        private void ActivateMarker(bool isActive) {
            if(_bonusMarker == null) {
                return;
            }
            _bonusMarker.gameObject.Activate();
            _bonusMarker.color = isActive ? _activeBonusColor : _inactiveBonusColor;
        }
    }
}

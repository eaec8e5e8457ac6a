/*
 * One marker on the talent loot tier track, filled from a threshold. With detailed info on, it
 * toggles the met and not-met visuals and shows the promoted and normal draw ranges. It then shows
 * the required purchase count and the marker. A null threshold or a required count of 0 leaves the
 * amount empty and hides the marker.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class TalentLootChanceSlot : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _promoCount;
        [SerializeField] private TextMeshProUGUI _normalCount;
        [SerializeField] private GameObject[] _notMet;
        [SerializeField] private GameObject[] _met;
        [SerializeField] private bool _showDetailedInfo;
        [SerializeField] private TextMeshProUGUI _amount;
        [SerializeField] private GameObject _marker;

        public void Setup(TalentsLootData.Threshold threshold, bool isMet)
        {
            if (_showDetailedInfo)
            {
                for (var i = 0; i < _notMet.Length; i++)
                {
                    _notMet[i].ChangeActive(!isMet);
                }
                for (var i = 0; i < _met.Length; i++)
                {
                    _met[i].ChangeActive(isMet);
                }

                // In detailed mode a null threshold shows both ranges as x0 and returns before the
                // amount and marker are touched.
                if (threshold == null)
                {
                    SetRange(_promoCount, 0, 0);
                    SetRange(_normalCount, 0, 0);
                    return;
                }

                SetRange(_promoCount, threshold.MinPropDrawCount, threshold.MaxPropDrawCount);
                SetRange(_normalCount, threshold.MinNormalDrawCount, threshold.MaxNormalDrawCount);
            }

            _amount.text = threshold == null || threshold.RequiredBuyCount == 0 ? string.Empty : threshold.RequiredBuyCount.ToString();
            _marker.ChangeActive(threshold != null && threshold.RequiredBuyCount > 0);
        }

        private void SetRange(TextMeshProUGUI label, int min, int max)
        {
            if (label == null)
            {
                return;
            }

            // Equal bounds collapse to one number, so 2 and 2 give x2, while 1 and 3 give x1-3. A
            // null label is skipped.
            if (min == max)
            {
                label.text = string.Format("x{0}", min);
            }
            else
            {
                label.text = string.Format("x{0}-{1}", min, max);
            }
        }
    }
}

/*
 * Draws the talent loot tier track. A progress bar shows purchases made so far against the last
 * threshold's required count, and one slot per threshold sits along the track at its share of that
 * count. UpdateData also writes the promoted or non-promoted summary label from the current tier's
 * draw range and the overall draw range. Slots are created from a template once and reused across
 * calls, with extra ones hidden. The current threshold is stored so IsPriceChanged can tell when
 * the purchase count reaches it.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class TalentLootChances : MonoBehaviour
    {
        [SerializeField] private TalentLootChanceSlot _slotTemplate;
        [SerializeField] private RectTransform _slotsParent;
        [SerializeField] private QLProgressBar _progress;
        [SerializeField] private TextMeshProUGUI _currentBuyCount;
        [SerializeField] private TextMeshProUGUI _promotedLabel;
        [SerializeField] private TextMeshProUGUI _noPromotedLabel;
        [SerializeField] private string _promotedTextTag;
        [SerializeField] private string _noPromotedTextTag;
        [SerializeField] private QLPriceChangedWidget _priceChangedWidget;

        private readonly List<TalentLootChanceSlot> _slots = new List<TalentLootChanceSlot>();
        /// <summary>
        /// Set by UpdateData and read by IsPriceChanged, so IsPriceChanged needs a successful
        /// UpdateData first.
        /// </summary>
        private TalentsLootData.Threshold _currentThreshold;

        public void UpdateData(TalentsLootData data)
        {
            if (data == null)
            {
                return;
            }

            var lastThreshold = data.GetLastThreshold();
            if (lastThreshold == null)
            {
                GLog.Warning("last talents loot threshold is null");
                return;
            }

            var currentThreshold = data.GetCurrentThreshold();
            if (currentThreshold == null)
            {
                GLog.Warning("current talents loot threshold is null");
                return;
            }

            this._currentThreshold = currentThreshold;

            // A promo template id of 0 means there is no promoted talent.
            var hasPromotedTalent = data.PromoTemplateId != 0;
            if (_promotedLabel != null)
            {
                _promotedLabel.gameObject.ChangeActive(hasPromotedTalent);
            }
            if (_noPromotedLabel != null)
            {
                _noPromotedLabel.gameObject.ChangeActive(!hasPromotedTalent);
            }

            if (hasPromotedTalent)
            {
                if (_promotedLabel != null)
                {
                    // The first range sums normal and promoted draws per bound, so normal 2-3 plus
                    // promoted 1-1 gives 3 to 4. The second range is the overall draw range.
                    _promotedLabel.text = Lexicon.GetByTextTag(_promotedTextTag,
                        StringFormatter.GetFormattedRange(currentThreshold.MinNormalDrawCount + currentThreshold.MinPropDrawCount,
                      currentThreshold.MaxNormalDrawCount + currentThreshold.MaxPropDrawCount),
                      StringFormatter.GetFormattedRange(data.DrawsMin, data.DrawsMax),
                      1);
                }
            }
            else if (_noPromotedLabel != null)
            {
                _noPromotedLabel.text = Lexicon.GetByTextTag(_noPromotedTextTag,
                     StringFormatter.GetFormattedRange(currentThreshold.MinNormalDrawCount + currentThreshold.MinPropDrawCount,
                     currentThreshold.MaxNormalDrawCount + currentThreshold.MaxPropDrawCount),
                     StringFormatter.GetFormattedRange(data.DrawsMin, data.DrawsMax));
            }

            var talentsLootCount = GameMaster.World.EventNew.Progress.Data.TalentsLootCount;

            if (_currentBuyCount != null)
            {
                _currentBuyCount.text = talentsLootCount.ToString();
            }

            // Fraction of the way to the last tier, e.g. 15 bought of 60 required gives 0.25.
            _progress.Value = (float)talentsLootCount / lastThreshold.RequiredBuyCount;

            var slotsParentSize = _slotsParent.rect.width;

            // Loops over the larger of the threshold count and the existing slot count. Slots left
            // from an earlier call are deactivated whenever GetThreshold returns null for their
            // index.
            var maxIndex = Mathf.Max(data.GetThresholdsCount(), _slots.Count);
            for (int i = 0; i < maxIndex; i++)
            {
                TalentLootChanceSlot slot = null;

                if (_slots.Count > i)
                {
                    slot = _slots[i];
                }
                else
                {
                    slot = Instantiate(_slotTemplate, _slotsParent, false);
                    _slots.Add(slot);
                }

                var threshold = data.GetThreshold(i);
                if (threshold == null)
                {
                    slot.gameObject.Deactivate();
                    continue;
                }
                // A slot is marked met only when it matches the current threshold by Number.
                slot.Setup(threshold, threshold.Number == currentThreshold.Number);

                var rect = slot.GetComponent<RectTransform>();

                // The horizontal offset is proportional to the slot's required buy count, e.g. 30
                // of 60 on a 400-wide parent gives 200.
                var position = (float)threshold.RequiredBuyCount / lastThreshold.RequiredBuyCount;
                rect.anchoredPosition = new Vector2(slotsParentSize * position, 0f);

                slot.gameObject.Activate();
            }
        }

        public bool IsPriceChanged()
        {
            var talentsLootCount = GameMaster.World.EventNew.Progress.Data.TalentsLootCount;
            // A count of 30 with a current requirement of 30 gives true. Counts of 29 or 31 give
            // false, and a requirement of 0 never gives true.
            if (talentsLootCount == _currentThreshold.RequiredBuyCount && _currentThreshold.RequiredBuyCount > 0)
            {
                return true;
            }
            return false;
        }

        public void ShowPriceChanged()
        {
            _priceChangedWidget.Show(true);
        }

        public void OnClickTiers()
        {
            PopupManager.Instance.ShowPopup(PopupType.TalentsLootTiers);
        }
    }
}

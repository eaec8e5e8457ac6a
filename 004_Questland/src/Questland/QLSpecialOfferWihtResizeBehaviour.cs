using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLSpecialOfferWihtResizeBehaviour : QLSpecialOfferBehaviour
    {
        [Header("Resize Settings")]
        [SerializeField] private RectTransform _slotRect;
        [SerializeField] private RectTransform _rewardsRect;
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private int _baseWidth;
        [SerializeField] private int _baseHeight;
        
        public override void Set(PremiumStoreProduct product, Action onOfferEnd)
        {
            base.Set(product, onOfferEnd);

            // Markiraj layout za rebuild kako bi se rewardsRect ažurirao
            LayoutRebuilder.MarkLayoutForRebuild(_content);

            // Čekaj da se rewardsRect ažurira (2 frame-a)
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, SetSlotSize, this));
        }

        private void SetSlotSize()
        {
            // Runs two frames later, so the slot may have been destroyed in between.
            if (this == null || this.Destroyed() || _slotRect == null) return;

            // izračunaj visinu rewardsRect (u unit-ima, skaliranu prema localScale)
            var rewardsSize = Vector2.Scale(_rewardsRect.sizeDelta, _rewardsRect.localScale);

            // dodaj baseHeight
            var targetHeight = rewardsSize.y + _baseHeight;

            // postavi visinu i širinu
            _slotRect.sizeDelta = new Vector2(_baseWidth, targetHeight);
            // Setting both the rect and the LayoutElement keeps a parent layout group from
            // overriding the new height.
            _layoutElement.preferredHeight = targetHeight;
        }
    }
}

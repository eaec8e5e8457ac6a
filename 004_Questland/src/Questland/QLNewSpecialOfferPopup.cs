/*
 * Special-offer popup that closes itself when a product purchase event arrives. It also shows or
 * hides an additional-rewards panel with a reversible alpha tween, deactivating the panel once the
 * tween has faded it to 0.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLNewSpecialOfferPopup : GenericPopupBehaviour
    {
        #region Private fields

        [SerializeField] private QLVisualTweenCanvasGroupAlpha _additionalRewardTweenAlpha;
        #endregion

        #region Methods

        protected override void CustomAwake()
        {
            // Subscribes before base.CustomAwake, so the popup receives purchase events for its
            // whole life.
            ListenToEvents(GameEventType.ProductPurchased);
            
            base.CustomAwake();
        }

        protected override void CustomOnEnable()
        {
            base.CustomOnEnable();
            
            // The callback is attached on enable and cleared on disable, so a disabled popup gets
            // no tween callbacks.
            _additionalRewardTweenAlpha.OnReverseAction = OnTweenAnimationFinished;
        }
        
        protected override void CustomOnDisable()
        {
            base.CustomOnDisable();

            _additionalRewardTweenAlpha.OnReverseAction = null;
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ProductPurchased:
                    // Closes on every ProductPurchased event; the product is not checked.
                    CloseSelf();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        public void ToggleAdditionalRewardsPopup()
        {
            _additionalRewardTweenAlpha.gameObject.Activate();
            _additionalRewardTweenAlpha.Play();
        }
        /// <summary>
        /// Receives the alpha the tween has just reached. Only a value of about 0 (faded out)
        /// deactivates the panel.
        /// </summary>
        private void OnTweenAnimationFinished(float value)
        {
            if (GMath.AlmostEquals(value, 0f))
            {
                _additionalRewardTweenAlpha.gameObject.Deactivate();
            }
        }
        #endregion
    }
}

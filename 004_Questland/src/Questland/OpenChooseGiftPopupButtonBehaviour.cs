/*
 * Drives the button that opens the gift-choosing popup: it keeps an availability switch and a
 * counter badge in step with the hero's inventory. The switch is refreshed on enable and on each
 * HeroInventoryChanged event. The badge is created once and then updates itself from the same
 * event. A click either shows an alert when no gift is available or opens the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Questland
{
    public class OpenChooseGiftPopupButtonBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private SwitchBehaviour _isAnyItemAvailable;
        [SerializeField] private RectTransform _badgeCounter;

        /// <summary>
        /// Makes sure the badge is created only on the first enable, even though OnEnable runs
        /// every time the button reappears.
        /// </summary>
        private bool _badgeCreated;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.HeroInventoryChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroInventoryChanged:
                    // Any inventory change can add or remove gifts, so the switch is re-read from
                    // the item store.
                    SetupSwitch();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }


        private void SetupSwitch()
        {
            _isAnyItemAvailable.Value = GameMaster.World.Items.IsAnyGiftAvailable;
        }

        protected override void OnEnable()
        {
            // Refreshing on enable covers inventory changes that happened while the button was
            // inactive.
            SetupSwitch();
            SetupBadge();
            base.OnEnable();
        }

        private void SetupBadge()
        {
            if (_badgeCreated)
            {
                return;
            }

            // The flag is set before creation, so a later enable never adds a second badge.
            _badgeCreated = true;

            QLBadge.CreateBadge(new QLBadge.Config()
            {
                Parent = _badgeCounter,
                Events = new HashSet<GameEventType>() {
                    GameEventType.HeroInventoryChanged
                },
                CounterDelegate = BadgeActions.AvailableGifts
            }
            );
        }

        public void OnClick()
        {
            // Availability is checked again at click time instead of relying on the switch state.
            if (!GameMaster.World.Items.IsAnyGiftAvailable)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_YOU_DONT_HAVE_ANY_GIFT_TO_SEND");

                return;
            }

            // The popup is opened without a Config, so ChooseGiftPopupBehaviour.Show sets the
            // recipient hero ID to 0.
            PopupManager.Instance.ShowPopup(PopupType.ChooseGiftPopup);
        }
    }
}

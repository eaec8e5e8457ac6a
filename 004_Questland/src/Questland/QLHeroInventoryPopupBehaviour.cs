/*
 * Shows the hero inventory as a popup driven by a Config passed to Show. If the config is missing,
 * or it has no items and no remove button, the popup hides itself visually, shows an alert, closes
 * and returns no tween. Otherwise it sets up the selection list, can close itself when an item is
 * picked, and shows the reset and info buttons according to the config flags. Hiding removes the
 * list's slots once the hide animation finishes, and hero inventory change events reload the list.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLHeroInventoryPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI _labelPopupTitle;
        [SerializeField]
        private GameObject _infoButton;
        [SerializeField]
        private GameObject _resetButton;
        [SerializeField]
        protected QLSelectionListBehaviour _selectionListBehaviour;
        [SerializeField]
        private QLButtonLoader _buttonLoader;
        
        protected Config _config;
        
        protected override void UpdateLocalization()
        {
            // Skips the update when either referenced UI element is missing.
            if (_buttonLoader == null || _labelPopupTitle == null)
                return;


            _labelPopupTitle.text = Lexicon.Get(LexiconTags.B_INVENTORY);
            _buttonLoader.UpdateContent(Lexicon.Get(LexiconTags.B_BARBER_SHOP_CONFIRM));
        }

        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;
            // Because && binds tighter than ||, the popup closes when the config is null, or when
            // it has no items and no remove button.
            if (_config == null || _config.ItemsToChoose.Count <= 0 && !_config.RemoveButton)
            {
                // Hidden and made non-interactive so nothing shows or reacts before the close
                // takes effect.
                MainCanvasGroup.alpha = 0f;
                MainCanvasGroup.interactable = false;
                AlertManager.Instance.ShowAlert(LexiconTags.T_HERO_INVENTORY_POPUP_ALERT_INFO);
                CloseSelf();
                return null;
            }

            SetupList();
            if (_config.CloseOnSelected)
            {
                // Hooks into the config's selection action so that picking any item hides the
                // popup.
                _config.OnItemSelectedAction += OnItemSelected;
            }

            _resetButton.SetActive(_config.RemoveButton);
            _infoButton.SetActive(_config.GearSwap);
            return ShowAnimation();
        }

        public override TweenBase Hide()
        {
            // Only a config with items gets a hide animation and slot removal; any other case
            // returns null without touching the slots.
            if (_config != null && _config.ItemsToChoose.Count > 0)
            {
                var tween = HideAnimation();
                // Slots are removed at once when there is no tween, otherwise when the tween
                // finishes, so they stay visible while the popup animates out.
                if (tween == null)
                    _selectionListBehaviour.RemoveSlots();
                else
                    tween.OnFinish = _selectionListBehaviour.RemoveSlots;
                
                return tween;
            }

            return null;
        }
        
        protected override void Awake()
        {
            // Registers for inventory changes before the base Awake runs.
            ListenToEvents(GameEventType.HeroInventoryChanged);
            base.Awake();
        }

        public virtual void Close()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent.Type == GameEventType.HeroInventoryChanged)
            {
                _selectionListBehaviour.ReloadItems(false);
            }
            base.OnGameEvent(gameEvent);
        }

        protected virtual void SetupList() => _selectionListBehaviour.SetupList(_config);

        private void OnItemSelected(long id) => Close();

        /// <summary>
        /// Adds the popup's three flags to the base list config: close on selection, show the info
        /// button (GearSwap) and show the reset button.
        /// </summary>
        public class Config : QLSelectionListBehaviour.Config
        {
            public bool CloseOnSelected;
            public bool GearSwap;
            public bool RemoveButton;
        }
    }
}

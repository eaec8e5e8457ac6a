/*
 * Sizes and layers the minimized chat shown on battle event screens. Game events are handled only
 * when the chat rect is assigned. Localization changes refresh text, chat message updates run
 * Setup again, and popup or screen changes redo layout and visibility. Layout shows or hides the
 * object according to _showChat, picks a chat height from the current popup, and puts the chat
 * canvas at that popup's depth.
 */
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Questland {
    public class QLBattleEventChatSetupBehaviour : QLChatMinimizedBehaviour {
        [SerializeField] private bool _showChat;
        [SerializeField] private Canvas _chatCanvas;
        [SerializeField, CanBeNull] private RectTransform _battleEventChatRectTransform;
        [SerializeField, CanBeNull] private RectTransform _chatMask;
        /// <summary>
        /// offsetMax moves the rect's top-right corner relative to its anchors, so a more negative
        /// y lowers the top edge and makes the chat shorter.
        /// </summary>
        [SerializeField] private readonly Vector2 _smallerChatOffsetMax = new Vector2(-0.05f, -330f);
        [SerializeField] private readonly Vector2 _biggerChatOffsetMax = new Vector2(0f, -287.5f);
        [SerializeField] private readonly Vector2 _guildBossChatOffsetMax = new Vector2(0f, -445f);
        [SerializeField] private readonly Vector2 _chatContentMaskOffsetMax = new Vector2(0f, 16f);
        [SerializeField] private readonly Vector2 _chatContentMaskOriginMax = new Vector2(0f, 0f);

        protected override void OnGameEvent(GameEvent gameEvent) {
            if (_battleEventChatRectTransform != null) {
                switch (gameEvent.Type) {
                    case GameEventType.LocalizationChanged:
                        UpdateLocalization();
                        break;
                    case GameEventType.PopupOpened:
                    case GameEventType.PopupClosed:
                    case GameEventType.ScreenChanged:
                        SetupChatWindow();
                        CheckVisibility();
                        break;
                    case GameEventType.ChatMessagesUpdated:
                        Setup(false);
                        break;
                }
            }
        }

        private void SetupChatWindow() {
            gameObject.ChangeActive(_showChat);

            if (!_showChat) return;

            var currentPopup = PopupManager.Instance.GetCurrentPopup();
            // With no popup open, neither the size nor the canvas order changes.
            if (currentPopup == null) return;

            // An event boss popup gets the -287.5 top offset, or -445 with a raised mask when it
            // allows downsizing. Any other popup gets -330.
            if (currentPopup.GetComponent<QLEventBossPopup>() != null) {
                bool guildBossChatResult = currentPopup.GetComponent<QLEventBossPopup>().CanBattleEventChatBeDownsized();
                if (guildBossChatResult) {
                    SetupGuildBossPopupChatSize();
                }
                else {
                    SetupBossPopupChatSize();
                }
            }
            else {
                SetupBossesListChatSize();
            }
            
            SetupChatCanvas();
        }

        /// <summary>
        /// The mask offset is left as an earlier layout set it.
        /// </summary>
        private void SetupBossPopupChatSize() {
            _battleEventChatRectTransform.offsetMax = _biggerChatOffsetMax;
        }

        private void SetupBossesListChatSize() {
            _battleEventChatRectTransform.offsetMax = _smallerChatOffsetMax;
            _chatMask.offsetMax = _chatContentMaskOriginMax;
        }

        private void SetupGuildBossPopupChatSize() {
            _battleEventChatRectTransform.offsetMax = _guildBossChatOffsetMax;
            _chatMask.offsetMax = _chatContentMaskOffsetMax;
        }

        private void SetupChatCanvas() {
            // Matching the current popup depth keeps the chat drawn at that popup's level as
            // popups open and close.
            _chatCanvas.sortingOrder = PopupManager.Instance.CurrentPopupDepth();
        }
    }
}

/*
 * Shows one mail message in a popup. Show first clears the cached id and message, then stores the
 * id passed as its parameter. Setup resolves the message through the Message property, fills the
 * details slot, and sizes the panel and scroll area from the slot's content height, all before the
 * base popup is shown. The header text is rewritten whenever a localization change event arrives.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLMailPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private QLMailDetailsBehaviour _mailSlot;
        [SerializeField] private TextMeshProUGUI _header;
        [SerializeField] private RectTransform _messagePanel;
        [SerializeField] private RectTransform _scrollContent;
        [SerializeField] private ScrollRectEx _scrollView;

        private uint _messageId;
        private MailMessage _message;
        
        /// <summary>
        /// Looks the message up lazily and caches it until Reset clears the cache. A null result is
        /// not cached, so every access retries the mailbox lookup.
        /// </summary>
        private MailMessage Message
        {
            get
            {
                if (_message == null)
                    _message = GameMaster.World.MailBox.GetMessage(_messageId);
                return _message;
            }
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            
            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _header.text = Lexicon.Get(LexiconTags.T_MESSAGE);
            
            base.UpdateLocalization();
        }

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            Reset();
            
            // The parameter must be a boxed uint; any other boxed type throws InvalidCastException
            // when unboxed.
            _messageId = (uint) parameter;
            Setup();
            
            return base.Show(parameter);
        }

        private void Setup()
        {
            if (Message == null)
            {
                Log.Message(MessageType.Error, "Given message is null, id : " + _messageId);
                return;
            }

            _mailSlot.Setup(Message);
            SetupScroll();
        }

        /// <summary>
        /// Content heights from 300 to 610 grow the panel one-for-one from 640: a height of 450
        /// gives 450 - 300 + 640 = 790. Scrolling is turned on only at 610 and above, where the
        /// panel stays at 950.
        /// </summary>
        private void SetupScroll()
        {
            float height = _mailSlot.GetContentHeight();
            if (height >= 610f)
            {
                _messagePanel.SetUIHeight(950f);
                _scrollView.vertical = true;
            }
            else if (height <= 300f)
            {
                _messagePanel.SetUIHeight(640f);
                _scrollView.vertical = false;
            }
            else if (height < 610f && height > 300f)
            {
                _messagePanel.SetUIHeight((height - 300f) + 640f);
                _scrollView.vertical = false;
            }
            
            _scrollContent.SetUIHeight(height);
            // Moves the content back to the top so a new message does not open at the old scroll
            // offset.
            _scrollContent.anchoredPosition = Vector2.zero;
        }

        private void Reset()
        {
            _messageId = 0;
            _message = null;
        }
    }
}

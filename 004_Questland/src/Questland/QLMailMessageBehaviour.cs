/*
 * Base view for one mail message, used for list rows and extended by the popup detail view. Setup
 * stores the MailMessage and calls the virtual hooks in a fixed order. SetupThreeDots and
 * SetupSender read the button visibility chosen earlier by SetupButtons, so the order matters. The
 * view also handles opening the popup, claiming and clearing. Each of these first changes local
 * mailbox state, then sends a network request without waiting for it, and claiming and clearing
 * then raise NewMail, which makes the mailbox panel rebuild. _message is shared state: Reset,
 * OnDisable, clearing, and deleting after a claim set it to null, and every hook treats null as
 * "show nothing".
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLMailMessageBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI _headerLabel;

        [SerializeField]
        protected TextMeshProUGUI _senderLabel;

        [SerializeField]
        protected TextMeshProUGUI _dateLabel;

        [SerializeField]
        protected QLButtonLoader _claimButton;

        [SerializeField]
        protected QLButtonLoader _deleteButton;
        
        [SerializeField]
        protected GameObject _rightDots;

        [SerializeField]
        protected GameObject _leftDots;

        [SerializeField]
        private GameObject _newBadge;
        
        [SerializeField]
        private TextMeshProUGUI _labelNew;

        protected bool _isOpeningPopup;
        protected bool _bigSlot;
        protected MailMessage _message;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }
        
        protected override void UpdateLocalization()
        {
            if (_deleteButton != null)
            {
                _deleteButton.UpdateContent(Lexicon.Get(LexiconTags.B_CLEAR).ToUpper());
            }

            if (_claimButton != null)
            {
                _claimButton.UpdateContent(Lexicon.Get(LexiconTags.B_CLAIM).ToUpper());
            }

            if (_labelNew != null)
            {
                _labelNew.text = Lexicon.Get(LexiconTags.I_NEW);
            }
            base.UpdateLocalization();
        }
        
        public void Setup(MailMessage message)
        {
            _message = message;
            if (_message == null)
            {
                // A null message is logged but setup still runs, and each hook blanks its own
                // widgets in that case.
                Log.Message(MessageType.Error, "message is null");
            }

            SetupIcons();
            SetupReceiveDate();
            SetupButtons();
            SetupMessageHeader();
            SetupThreeDots();
            AdditionalSetup();
            SetupSender();
            SetupNewBadge();
        }
        
        public virtual void Reset()
        {
            _message = null;
            _isOpeningPopup = false;
        }

        protected virtual void AdditionalSetup()
        {
            
        }
        
        protected virtual void SetupSender()
        {
            if (_message == null ||  string.IsNullOrEmpty(_message.Sender))
            {
                _senderLabel.text = string.Empty;
                return;
            }
            _senderLabel.text = _message.Sender.ToUpper();

            // The sender label is moved left, to x -160, when either button is visible so they do
            // not overlap, and sits at -20 otherwise. An empty sender returns before this and
            // keeps its last position.
            var buttonActive = _claimButton.gameObject.activeSelf || _deleteButton.gameObject.activeSelf;
            _senderLabel.rectTransform.anchoredPosition = new Vector2(buttonActive ? -160 : -20, _senderLabel.rectTransform.anchoredPosition.y);
        }

        protected virtual void SetupMessageHeader()
        {
            if (_headerLabel == null)
            {
                return;
            }
            _headerLabel.text = _message != null && _message.Title != null ? _message.Title : string.Empty;
        }

        protected virtual void SetupReceiveDate()
        {
            _dateLabel.text = string.Empty;
            if (_message == null)
            {
                return;
            }
            // The sent date is converted to UTC before subtracting the UTC Unix epoch, so the
            // seconds value does not depend on the device's time zone.
            _dateLabel.text = StringFormatter.TimeTillNow((_message.SentDate.ToUniversalTime() - System.DateTime.UnixEpoch).TotalSeconds).ToUpper();
        }

        protected virtual void SetupIcons()
        {
            
        }

        protected virtual void SetupButtons()
        {
            _deleteButton.gameObject.SetActive(false);
            _claimButton.gameObject.SetActive(false);
            if (_message == null)
            {
                return;
            }

            _deleteButton.IsEnabled = true;
            _claimButton.IsEnabled = true;

            // Delete appears only for a read message whose reward is taken or that has none. An
            // unread message without a reward therefore shows neither button.
            _deleteButton.gameObject.SetActive(_message.Read && (_message.AttachmentTaken || !_message.HasReward()));
            _claimButton.gameObject.SetActive(!_message.AttachmentTaken && _message.HasReward());
        }

        protected virtual void SetupThreeDots()
        {
            // The right dots appear only when both buttons are hidden, and the left dots in every
            // other case, so exactly one set of dots is visible.
            _rightDots.gameObject.SetActive(!_deleteButton.gameObject.activeSelf && !_claimButton.gameObject.activeSelf);
            _leftDots.gameObject.SetActive(!_rightDots.gameObject.activeSelf);
        }

        public void ShowMailPopup()
        {
            if (_message == null)
            {
                return;
            }
            // The flag stays set until the popup's callback runs, and while it is set
            // OnClickClearButton does nothing.
            _isOpeningPopup = true;

            if (!_message.Read)
            {
                // The read state is changed locally before the request is sent, and the unread
                // count is recalculated, so the UI updates without waiting for the server.
                _message.Data.Read = true;
                GameMaster.Network.SendRequest(new MessagesMarkReadRequest(_message.ID), null, false, true);
                GameMaster.World.MailBox.CalculateUnreadMessages();
            }

            // Setup runs again so the "new" badge and the delete button reflect the message having
            // just been read.
            Setup(_message);
            
            PopupManager.Instance.ShowPopup(PopupType.MailMessage, _message.ID, () =>
            {
                // The callback may run after this object is destroyed, so it checks for that
                // first.
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _isOpeningPopup = false;
            });
        }

        public virtual void OnClickClaimButton()
        {
            if (_message == null)
            {
                return;
            }
            
            // The reward is fetched before AttachmentTaken is set to true.
            var messageReward = _message.CurrentReward();
            // The button is disabled right away, which blocks a second click before it is hidden
            // below.
            _claimButton.IsEnabled = false;

            _message.Data.AttachmentTaken = true;
            _message.Data.Read = true;
            GameMaster.World.MailBox.CalculateUnreadMessages();
            SetupNewBadge();
            if (messageReward != null)
            {
                messageReward.Claim();
                // A big slot does not show the reward popup itself; the reward is only claimed.
                if (!_bigSlot)
                {
                    messageReward.Show();
                }
            }
            
            GameMaster.Network.SendRequest(new MessagesCollectRequest(_message.ID), null, false, true);
            _claimButton.gameObject.SetActive(false);
            if (_deleteButton != null)
            {
                _deleteButton.gameObject.SetActive(true);
            }
            
            if (_message.IsDeletingAfterClaim)
            {
                GameMaster.World.MailBox.RemoveObject(_message);
                PopupManager.Instance.HidePopup(PopupType.MailMessage);
                // After this, _message is null, so callers that check _message see that the
                // message is gone.
                _message = null;
            }
            // NewMail makes the mailbox panel rebuild its rows from the updated mailbox.
            GameMaster.Events.Rise(GameEventType.NewMail);
        }

        public virtual void OnClickClearButton()
        {
            // Clearing is ignored while the popup for this message is opening.
            if (_isOpeningPopup || _message == null)
            {
                return;
            }

            _deleteButton.IsEnabled = false;
            GameMaster.Network.SendRequest(new MessagesDeleteRequest(_message.ID), null, false, true);
            GameMaster.World.MailBox.RemoveObject(_message);
            _message = null;
            
            GameMaster.Events.Rise(GameEventType.NewMail);
        }

        private void SetupNewBadge()
        {
            if (_newBadge != null)
            {
                if (_message != null)
                {
                    _newBadge.gameObject.SetActive(!_message.Read);
                }
                else
                {
                    _newBadge.gameObject.SetActive(false);
                }
            }
        }
        
        protected override void OnDisable()
        {
            // The message is dropped only while the component is still enabled and GameMaster
            // exists.
            if (enabled && GameMaster.IsInstanceCreated())
            {
                _message = null;
            }

            base.OnDisable();
        }
    }
}

/*
 * Shows one mail message in the mail popup: sender, full text, an absolute send time, reward slots
 * laid out in a grid, and either a claim or a close button. It plugs into the base class's Setup
 * sequence by overriding its hooks, and leaves the icon and three-dots hooks empty.
 * AdditionalSetup runs three steps in order: it writes the text, rebuilds the reward slots, and
 * then positions the grid. The last step measures the label and reads the grid's row count, so it
 * must come after the other two. The resulting height is stored for callers through
 * GetContentHeight.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLMailDetailsBehaviour : QLMailMessageBehaviour
    {
        [SerializeField]
        private QLGrid _gridForSmallSlots;
        [SerializeField]
        private Transform _rewardPrefab;
        [SerializeField]
        private TextMeshProUGUI _messageLabel;
        [SerializeField]
        private QLButtonLoader _closeButton;
        
        private RectTransform _gridRectTransform;
        private float _contentHeight;
        private readonly List<QLRewardPopupSlot> _spawnedSlots = new List<QLRewardPopupSlot>();
        
        protected override void SetupIcons()
        {
          
        }

        protected override void SetupThreeDots()
        {
            
        }
        
        protected override void UpdateLocalization()
        {
            // The close button is only on this view, so it is localized here before the base class
            // handles the shared claim, clear and "new" labels.
            _closeButton.UpdateContent(Lexicon.Get(LexiconTags.B_CLOSE).ToUpper());
            base.UpdateLocalization();
        }

        protected override void SetupSender()
        {
            // Unlike the base version, the sender is shown as stored, not upper-cased, and the
            // label is not moved.
            _senderLabel.text = string.Empty;
            if (_message == null)
            {
                return;
            }
            _senderLabel.text = _message.Sender;
        }

        private void SetupMessageText()
        {
            _messageLabel.text = string.Empty;
            if (_message == null)
            {
                return;
            }

            _messageLabel.text = _message.Content;
        }

        protected override void AdditionalSetup()
        {
            SetupMessageText();
            SetupRewardSlots();
            SetupGridHeight();
        }

        protected override void SetupButtons()
        {
            // The base version is not called, so the delete button is left as it is. This view
            // switches between only claim and close.
            _claimButton.gameObject.SetActive(false);
            _closeButton.gameObject.SetActive(true);
            if (_message == null)
            {
                return;
            }
            
            _claimButton.IsEnabled = true;
            _closeButton.IsEnabled = true;
            
            // Claim is shown only for a reward that has not yet been taken. Close takes its place
            // in every other case, so exactly one of the two is visible.
            _claimButton.gameObject.SetActive(_message.HasReward() && !_message.AttachmentTaken);
            _closeButton.gameObject.SetActive(!_claimButton.gameObject.activeSelf);
        }

        protected override void SetupReceiveDate()
        {
            _dateLabel.text = string.Empty;
            if (_message == null)
            {
                return;
            }
            
            // The time is shown as an absolute hour:minute day.month.year string, whereas list
            // rows show a relative time.
            _dateLabel.text = _message.SentDate.ToString("HH:mm dd.MM.yyyy");
        }

        private void SetupRewardSlots()
        {
            // Old slots are destroyed before each rebuild, so calling Setup again does not stack
            // duplicate rewards in the grid.
            DestroySpawnedSlots();

            if (_message == null || !_message.HasReward())
            {
                return;
            }
            
            // Gear items come first, then one gems slot, then one gold slot. For example, two gear
            // items, 50 gems and 0 gold give three slots.
            var activeSlots = 0;
            foreach (var gearItem in _message.MessageAttachment.GearItems)
            {
                var slot = GetSlot(activeSlots++);
                slot.Setup(gearItem);
            }
            
            var premiumGems = _message.MessageAttachment.Premium;
            if (premiumGems > 0)
            {
                var slot = GetSlot(activeSlots++);
                slot.Setup(GearItem.CreateGemsItem(premiumGems));
            }
            
            var gold = _message.MessageAttachment.Gold;
            if (gold > 0)
            {
                var slot = GetSlot(activeSlots);
                slot.Setup(GearItem.CreateGoldItem(gold));
            }
            
            //update grid after addding items. Grid doesn't update itself.
            _gridForSmallSlots.Reposition();
        }

        public float GetContentHeight()
        {
            return _contentHeight;
        }

        private void SetupGridHeight()
        {
            if (_gridRectTransform == null)
            {
                _gridRectTransform = _gridForSmallSlots.gameObject.GetComponent<RectTransform>();
            }

            // The mesh is rebuilt right away so that bounds reflect the text just set in
            // SetupMessageText and not the previous message's text.
            _messageLabel.ForceMeshUpdate();
            var labelHeight = string.IsNullOrEmpty(_messageLabel.text) ? 0 : _messageLabel.bounds.size.y;
            _messageLabel.rectTransform.SetUIHeight(labelHeight);

            var position = _gridRectTransform.anchoredPosition;
            // The grid is placed below the label. With label y = -100, label height 200 and 2
            // rows, y = -100 - 200 - 150 - 20 = -470.
            position.y = _messageLabel.rectTransform.anchoredPosition.y - labelHeight - _gridForSmallSlots.GetRows() * 75f - 20f;
            _gridRectTransform.anchoredPosition = position;

            // With the same numbers, the height is 100 + 200 + 2 × 150 + 20 = 620. The row term
            // here is twice the one used for the grid position.
            _contentHeight = -_messageLabel.rectTransform.anchoredPosition.y + labelHeight + _gridForSmallSlots.GetRows() * 150f + 20f;
        }
        
        private QLRewardPopupSlot GetSlot(int i)
        {
            // A new instance is made on every call; the index argument is not used in the body.
            var slot = Instantiate(_rewardPrefab);
            _gridForSmallSlots.AddChild(slot);
            
            // The layer is copied and the transform reset so the slot renders with this popup and
            // is placed by the grid, not by the prefab's own transform.
            ResourceLoader.SetLayer(slot, gameObject.layer);
            slot.transform.localScale = Vector3.one;
            slot.transform.localPosition = Vector3.zero;
            slot.transform.localEulerAngles = Vector3.zero;

            var view = slot.GetComponent<QLRewardPopupSlot>();
            if (view == null)
            {
                // If the prefab lacks a QLRewardPopupSlot, the instance is destroyed and null is
                // returned to the caller, which calls Setup on the result directly.
                Destroy(slot);
                Log.Message(MessageType.Error, "Spawned slot doesnt have correct script");
                return null;
            }

            _spawnedSlots.Add(view);

            return view;
        }
        
        private void DestroySpawnedSlots()
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not yet
            // been visited.
            for (int i = _spawnedSlots.Count - 1; i >= 0; i--)
            {
                var header = _spawnedSlots[i];
                _spawnedSlots.RemoveAt(i);
                Destroy(header.gameObject);
            }
            
            // The grid's own child list is cleared as well, so the following Reposition only sees
            // the new slots.
            _gridForSmallSlots.RemoveAllChilds();
        }

        public void OnClickCloseButton()
        {
            PopupManager.Instance.HidePopup(PopupType.MailMessage);
        }

        public override void OnClickClaimButton()
        {
            if (_message == null)
            {
                return;
            }
            
            // The base method sets _message to null when the message is deleted after claiming, so
            // the check below then skips the refresh.
            base.OnClickClaimButton();
            if (_message != null && !_message.IsDeletingAfterClaim)
            {
                // Running Setup again redraws the buttons and reward slots from the now-taken
                // attachment.
                Setup(_message);
            }
            _closeButton.gameObject.SetActive(true);
        }
    }
}

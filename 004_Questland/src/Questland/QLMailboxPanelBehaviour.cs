/*
 * Mailbox panel that lists all mail messages. On enable it asks the server for messages. When the
 * response arrives it fades out the loading indicator and builds rows from the local mailbox. It
 * also rebuilds the list on every NewMail event, which message rows raise after a claim or a
 * clear. Rows are pooled in _spawnedMessageHeaders by index: ResetSpawnedSlots resets and hides
 * them all, and GetSlot brings them back or creates new ones. A _fakeAlpha overlay covers the list
 * and fades out after each rebuild. Claim-all and clear-all change the local mailbox first,
 * rebuild, and then send the request without waiting for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;

namespace Questland
{
    public class QLMailboxPanelBehaviour : GenericPanel
    {
        [SerializeField]
        private TextMeshProUGUI _mailboxIsEmpty;
        [SerializeField]
        private TextMeshProUGUI _headerLabel;
        [SerializeField]
        private TextMeshProUGUI _deleteWarning;
        [SerializeField]
        private RectTransform _parentForSlots;
        [SerializeField]
        private Transform _prefabToSpawn;
        [SerializeField]
        private CanvasGroup _loadingObject;
        [SerializeField]
        private CanvasGroup _fakeAlpha;
        [SerializeField]
        private QLButtonLoader _clearAllButton;
        [SerializeField]
        private QLButtonLoader _claimAllButton;
        [SerializeField]
        private RectTransform _deleteWarningRect;

        /// <summary>
        /// The flag is static, so it is shared by every instance of the panel. A second panel
        /// enabled during a load sends no request of its own.
        /// </summary>
        private static bool isLoading = false;

        private readonly List<QLMailMessageBehaviour> _spawnedMessageHeaders = new List<QLMailMessageBehaviour>();

        private List<MailMessage> _messages = new List<MailMessage>();
        private TweenBase _currentFaderAnimation;

        protected override void OnEnable()
        {
            LoadMessages();
            base.OnEnable();
        }
        
        protected override void Awake()
        {
            ListenToEvents(GameEventType.NewMail, GameEventType.LocalizationChanged);

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent.Type == GameEventType.NewMail)
            {
                Setup();
            }
            base.OnGameEvent(gameEvent);
        }

        protected override void UpdateLocalization()
        {
            _claimAllButton.UpdateContent(Lexicon.GetByTextTag("B_CLAIM_ALL"));
            _clearAllButton.UpdateContent(Lexicon.GetByTextTag("B_CLEAR_ALL"));
            _mailboxIsEmpty.text = Lexicon.GetByTextTag("I_MAILBOX_EMPTY");
            _headerLabel.text = Lexicon.GetByTextTag("T_MAILBOX");
            _deleteWarning.text = Lexicon.GetByTextTag("I_MAILBOX_DELETE_WARNING");
        }

        private void LoadMessages()
        {
            if (isLoading == true)
            {
                return;
            }

            // Set before sending, so enabling the panel again while a request is pending does
            // nothing.
            isLoading = true;

            _loadingObject.gameObject.SetActive(true);
            // The overlay starts fully opaque so the old or empty list is hidden until
            // FadeMessages runs.
            _fakeAlpha.alpha = 1;
            _fakeAlpha.gameObject.SetActive(true);
            GameMaster.Network.SendRequest(new MessagesGetRequest(), r =>
            {
                // The flag is cleared before the destroyed check, so a panel destroyed mid-request
                // does not block later loads.
                isLoading = false;

                if (this == null || this.Destroyed())
                {
                    return;
                }

                if (_loadingObject != null)
                {
                    // The loading indicator fades from 1 to 0 over half a second. It is then
                    // hidden and its alpha set back to 1 for the next load.
                    new TweenCanvasGroupAlpha(_loadingObject, 1, 0)
                    {
                        Time = 0.5f, OnFinish = () =>
                        {
                            if (_loadingObject == null || _loadingObject.Destroyed())
                            {
                                return;
                            }

                            _loadingObject.gameObject.SetActive(false);
                            _loadingObject.alpha = 1;
                        }
                    }.Play();
                }

                if (gameObject == null || transform == null)
                {
                    return ;
                }
                
                Setup();
            }, false, true);
        }
        
        private void Setup()
        {
            // All pooled rows are reset and hidden first. The ones still needed are shown again in
            // SetupMessages.
            ResetSpawnedSlots();

            _messages = GameMaster.World.MailBox.GetAllMessages();

            // An empty mailbox still runs the fade, so the overlay does not stay covering the
            // "mailbox is empty" label. The deleted-unread alert is not checked on this path.
            if (_messages == null || _messages.Count <= 0)
            {
                _mailboxIsEmpty.gameObject.SetActive(true);
                FadeMessages();
                return;
            }
            
            _mailboxIsEmpty.gameObject.SetActive(false);
            SortMessages();
            SetupMessages();
            SetOldLabelUIWidth();
            
            // The alert runs on every rebuild with messages, but the stored counter is used up on
            // the first read, so it appears only once per count.
            var deletedUnread = Di.Resolve<MailDeletedUnread>();
            deletedUnread.TryShowDeletedMessagesAlert();
        }

        private void SetOldLabelUIWidth()
        {
            if (_deleteWarningRect != null)
            {
                // The mesh is rebuilt first so the warning's bounds match its current localized
                // text before the rect is sized to that width.
                _deleteWarning.ForceMeshUpdate();
                var width = _deleteWarning.bounds.size.x;
                _deleteWarningRect.SetUIWidth(width);
            }
        }

        private void SetupMessages()
        {
            if (_messages == null || _messages.Count <= 0)
            {
                return;
            }

            // Row i gets message i, so row order follows the sorted list.
            for (int i = 0, count = _messages.Count; i < count; i++)
            {
                var message = _messages[i];
                var messageBehaviour = GetSlot(i);
                messageBehaviour.Setup(message);
            }
            
            FadeMessages();
        }
        
        private void SortMessages()
        {
            _messages.Sort((x, y) =>
            {
                // Newer messages come first. Messages with equal timestamps are ordered by
                // descending ID, so IDs 5 and 9 give 9 and then 5.
                if (y.Data.DateTimestamp != x.Data.DateTimestamp)
                {
                    return DateTime.Compare(y.SentDate, x.SentDate); 
                }
                
                return y.ID.CompareTo(x.ID);
            });   
        }

        private QLMailMessageBehaviour GetSlot(int i)
        {
            // A pooled row is reused and renamed for its new index. A missing or destroyed entry
            // falls through and is replaced below.
            if (i < _spawnedMessageHeaders.Count && _spawnedMessageHeaders[i] != null)
            {
                _spawnedMessageHeaders[i].gameObject.name = StringFormatter.AddLeadingZeros(i, 4) + ".slot";
                _spawnedMessageHeaders[i].gameObject.SetActive(true);

                return _spawnedMessageHeaders[i];
            }

            // The row is created inside the slot container, keeping the prefab's local layout
            // values.
            var spawned = Instantiate(_prefabToSpawn, _parentForSlots, false);
            if (spawned == null)
            {
                Log.Message(MessageType.Error, "Spawned slot is null");
                return null;
            }

            spawned.name = StringFormatter.AddLeadingZeros(i, 4) + ".slot";
            
            var view = spawned.GetComponent<QLMailMessageBehaviour>();
            if (view == null)
            {
                Log.Message(MessageType.Error, "spawned slot doesn't have MailMessageBehaviour.");
                return null;
            }

            // A destroyed entry is replaced at its index. Otherwise the list grows by one, which
            // keeps the list index equal to the row index.
            if (i < _spawnedMessageHeaders.Count)
            {
                _spawnedMessageHeaders[i] = view;
            }
            else
            {
                _spawnedMessageHeaders.Add(view);
            }
            view.gameObject.SetActive(true);
            
            return view;
        }
        
        private void FadeMessages()
        {
            // Any fade still running is removed first, so two tweens never drive the overlay at
            // the same time.
            if (_currentFaderAnimation != null)
            {
                TweensManager.RemoveAnimation(_currentFaderAnimation);
                _currentFaderAnimation = null;
            }

            // The fade starts from the overlay's current alpha, so a rebuild in the middle of a
            // fade continues smoothly instead of jumping back to opaque.
            _currentFaderAnimation = new TweenCanvasGroupAlpha(_fakeAlpha, _fakeAlpha.alpha, 0) { Time = 0.5f, OnFinish = () =>
            {
                if (this == null || this.Destroyed() || _fakeAlpha == null || _fakeAlpha.Destroyed())
                {
                    return;
                }

                _fakeAlpha.gameObject.SetActive(false);
                _fakeAlpha.alpha = 1;
            } };
            _currentFaderAnimation.Play();
        }
        
        private void ResetSpawnedSlots()
        {
            for (int i = 0, count = _spawnedMessageHeaders.Count; i < count; i++)
            {
                var header = _spawnedMessageHeaders[i];
                if (header == null)
                {
                    continue;
                }
                // Reset clears the row's message and opening flag before it is hidden, so a hidden
                // row never acts on an old message.
                header.Reset();
                header.gameObject.SetActive(false);
            }
        }

        public void OnClickClaimAllButton()
        {
            // Nothing happens when there is nothing to claim, so no request is sent.
            if (GameMaster.World.MailBox.IsAnyMailToClaim() == false)
            {
                return;
            }

            // The local state changes before the request is sent, so the list redraws at once. The
            // server reply is ignored because the callback is null.
            GameMaster.World.MailBox.ClaimAll();
            Setup();
            GameMaster.Network.SendRequest(new MessagesCollectAllRequest(), null, false, true);
        }
        
        public virtual void OnClickClearAllButton()
        {
            // Nothing happens when no message can be deleted, which avoids an empty delete-all
            // request.
            if (GameMaster.World.MailBox.IsAnyMessageAbleToDelete() == false)
            {
                return;
            }

            GameMaster.World.MailBox.DeleteAll();
            Setup();
            GameMaster.Network.SendRequest(new MessagesDeleteAllRequest(), null, false, true);
        }
    }
}

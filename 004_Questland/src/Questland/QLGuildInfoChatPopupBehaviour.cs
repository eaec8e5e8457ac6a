using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
    /// <summary>
    /// Guild info popup: announcement chat with unread delimiter and pull-to-load, plus an optional
    /// board tab that owners and officers may edit.
    /// </summary>
    class QLGuildInfoChatPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private TMP_InputField _messageInput;
        [SerializeField] private TextMeshProUGUI _messageCounter;
        [SerializeField] private Transform _chatParent;
        [SerializeField] private GenericChatSlotBehaviour _messageTemplate;
        [SerializeField] private GameObject _newMessageDelimiterTemplate;
        [SerializeField] private QLPullScrollBehaviour _scrollPull;
        [SerializeField] private GameObject _noMessages;
        [SerializeField] private ChatSettings _settings;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private GameObject[] _canSendMessages;
        [SerializeField] private GameObject[] _noMessagesAllowed;
        [SerializeField] private TMPInputFieldHelper _inputHelper;

        [Header("Tabs")]
        [SerializeField] private SwitchBehaviour _topBehaviourSwitch;
        [SerializeField] private GameObject _goChat;
        [SerializeField] private GameObject _goBoard;

        [Header("Tabs menu")]
        [SerializeField] private Color _colorTabInactive;
        [SerializeField] private Color _colorTabActive;
        [SerializeField] private Button _btnChat;
        [SerializeField] private Button _btnBoard;
        [SerializeField] private Image _imgChatHighlight;
        [SerializeField] private Image _imgBoardHighlight;
        [SerializeField] private TextMeshProUGUI _txtChatLabel;
        [SerializeField] private TextMeshProUGUI _txtBoardLabel;

        [Header("Board Layout")]
        [SerializeField] private ContentSizeFitter _boardContentSizeFitter;
        [SerializeField] private VerticalLayoutGroup _boardVerticalLayoutGroup;

        [Header("Board")]
        [SerializeField] private TMP_InputField _txtBoardInput;
        [SerializeField] private TextMeshProUGUI _txtBoardContent;
        [SerializeField] private TextMeshProUGUI _txtBoardLengthCounter;
        [SerializeField] private QLButtonLoader _btnBoardEdit;
        [SerializeField] private TMPInputFieldHelper _boardInputHelper;

        private Chat _chat;
        private readonly Dictionary<int, GenericChatSlotBehaviour> _slots = new Dictionary<int, GenericChatSlotBehaviour>();
        private GameObject _newMessageDelimiterInstance;
        private double _latestTimestamp;
        private int _newDelimilterMessageID = 0;
        private string _boardContent;
        private IMyHeroInfo _myHeroInfo;
        private int _boardContentMaxLength;

        public override Rect BackButtonRect()
        {
            // Negative offsets position the back button relative to the popup's edges.
            return new Rect(-40, -3, -40, -40);
        }

        protected override void Awake()
        {
            Di.TryResolve(ref _myHeroInfo);
            Di.TryResolve(ref _chat);

            ListenToEvents(GameEventType.ChatMessagesUpdated);
            base.Awake();

            _messageInput.characterLimit = GameMaster.Flags.ChatMaxInput;
            // Each edit is passed back through Chat.CheckMessage, so the field only ever holds
            // text CheckMessage accepted.
            _messageInput.onValueChanged.AddListener(message => _messageInput.text = Chat.CheckMessage(message, _settings));
            _messageInput.onValueChanged.AddListener(value => _messageCounter.text = $"{_messageInput.characterLimit - value.Length}/{_messageInput.characterLimit}");
            _messageInput.onValidateInput = (string text, int index, char addedChar) => Chat.ValidateMessageInput(text, index, addedChar, _settings);
            _messageCounter.text = $"{GameMaster.Flags.ChatMaxInput}/{GameMaster.Flags.ChatMaxInput}";

            _scrollPull.Setup(PullChat);
            QLChatPopupBehaviour.ShowMessagesInfo(_scrollPull.gameObject, _noMessages, 0);

            SetupChatInput();

            _inputHelper.SendMessageEvent += InputHelperOnSendMessageEvent;

            if(GameMaster.Flags.GuildBoard && _boardInputHelper != null)
            {
                _boardInputHelper.SendMessageEvent += InputHelperOnSendBoardMessageEvent;

                _boardContent = GameplaySettings.GuildBoard.Get(); 
            }
        }

        /// <summary>
        /// Picks the limit of the highest tier whose level the guild has reached; tiers must be in
        /// ascending level order, since the loop stops at the first one above the guild's level.
        /// Falls back to 2000.
        /// </summary>
        private int GetGuildBoardMaxContent()
        {
            int defaultValue = 2000;
            Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
            if( guild == null )
                return defaultValue;
            List<Guilds.GuildBoardLimit> guildBoardLimits = Di.Resolve<Guilds>().GetBoardLimits();
            if(guildBoardLimits == null)
                return defaultValue;

            for ( int i = 0; i < guildBoardLimits.Count; i++)
            {
                // With tiers at levels 1 and 5 and a level-3 guild, the level-1 limit is used.
                if(guild.Level < guildBoardLimits[i].Level)
                    break;
                defaultValue = guildBoardLimits[i].Limit;
            }
            return defaultValue;
        }

        private void InputHelperOnSendMessageEvent(object sender, EventArgs eventArgs)
        {
            TMPInputFieldHelper helper = (TMPInputFieldHelper)sender;
            SendAnnouncement(helper.Text, helper);
        }
        private void InputHelperOnSendBoardMessageEvent(object sender, EventArgs eventArgs)
        {
            // The server request is sent only when the local setting accepted the new text.
            if(GameplaySettings.GuildBoard.Set( _txtBoardInput.text))
            {
                _txtBoardLengthCounter.enabled = false;
                // Sends the preview label's text, which OnBoardInputChanged keeps equal to the
                // input.
                GameMaster.Network.SendRequest(new GuildEditBoardRequest(_txtBoardContent.text), (request) => 
                {
                    AlertManager.Instance.ShowAlert("I_GUILD_RULES_SAVED");
                }, false, true);
            }
        }

        protected override void OnDisable()
        {
            QLChatPopupBehaviour.ClearNewDelimiter(ref _newMessageDelimiterInstance);

            _newDelimilterMessageID = 0;

            // Unsubscribing here pairs with the subscription in Awake; re-enabling the popup does
            // not subscribe again.
            _inputHelper.SendMessageEvent -= InputHelperOnSendMessageEvent;
            if(GameMaster.Flags.GuildBoard)
            {
                if(_boardInputHelper != null)
                    _boardInputHelper.SendMessageEvent -= InputHelperOnSendBoardMessageEvent;
            }

            base.OnDisable();
        }

        private void SetupChatInput()
        {
            bool canMyHeroSendMessages = Chat.CanMyHeroSendGuildInfoMessages();

            for (int i = 0; i < _canSendMessages.Length; i++)
            {
                _canSendMessages[i].ChangeActive(canMyHeroSendMessages);
            }

            for (int i = 0; i < _noMessagesAllowed.Length; i++)
            {
                _noMessagesAllowed[i].ChangeActive(!canMyHeroSendMessages);
            }
        }
        private void SetupRules()
        {
            if(!GameMaster.Flags.GuildBoard)
                return;

            if(_txtBoardContent == null)
                return;

            _boardContentMaxLength = GetGuildBoardMaxContent();

            _txtBoardInput.characterLimit = _boardContentMaxLength;

            _txtBoardInput.text = _boardContent;
            _txtBoardContent.text = _boardContent;

            // Forces a text rebuild so the delayed layout pass below sees the new board size.
            _txtBoardContent.Rebuild(CanvasUpdate.Prelayout);

            HeroInfo myInfo = _myHeroInfo.Me();

            if( myInfo == null )
            {
                _btnBoardEdit.gameObject.Deactivate();
                return;
            }

            // The layout group is recalculated a frame later, after the size fitter and text have
            // updated.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                _boardVerticalLayoutGroup.CalculateLayoutInputVertical();
                _boardVerticalLayoutGroup.SetLayoutVertical();
            }, null));

            _btnBoardEdit.gameObject.ChangeActive(myInfo.GuildRank == GuildRankType.Owner || myInfo.GuildRank == GuildRankType.Officer);
        }

        private bool PullChat()
        {
            // When there are already downloaded messages to reveal, they are shown and no network
            // request is made.
            if (QLChatPopupBehaviour.GetDownloadedMessages(gameObject, _scrollRect, _chat, "guild_info", () => SetupAll(false), 0))
            {
                return false;
            }

            return _chat.GetOlderGuildInfoMessages((success, error, newMessagesCount) =>
                                                      {
                                                          // The callback may arrive after the popup is
                                                          // destroyed; Unity's overloaded null check catches
                                                          // that.
                                                          if (this == null || this.Destroyed()) return;

                                                          _scrollPull.UpdateFinished(newMessagesCount > 0);

                                                          if (!success)
                                                          {
                                                              AlertManager.Instance.ShowUntranslatedAlert(error);
                                                          }
                                                      });
        }

        public override TweenBase Show(object parameter)
        {
            QLChatPopupBehaviour.ClearMaxMessages();

            // Cached messages are shown immediately; the lazy load then refreshes them.
            if (_chat.GetMessagesCount("guild_info", 0) > 0)
            {
                SetupAll(startup: true);
            }

            _chat.LazyLoad(GameMaster.Hero.Stats.GuildID, "guild_info", 0.ToString(), true, (success, error, newMessagesCount) =>
                                                                                                {
                                                                                                    if (this == null || this.Destroyed()) return;

                                                                                                    SetupAll(startup: true);
                                                                                                });
            if(_topBehaviourSwitch != null)
                _topBehaviourSwitch.SetValue(GameMaster.Flags.GuildBoard, false);

            if(GameMaster.Flags.GuildBoard)
            {
                SetupRules();
                ChangeTab(_btnChat);
            }
            else if (_goChat != null)
            {
                _goChat.ChangeActive(true);
                _goBoard.ChangeActive(false);
            }

            return base.Show(parameter);
        }

        private void SetupAll(bool startup)
        {
            if (this == null || this.Destroyed()) return;

            SetupChatInput();

            SetupChat(QLChatPopupBehaviour.GetCurrentMaxMessages("guild_info"), startup);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ChatMessagesUpdated:
                    SetupAll(startup: false);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        public void SendAnnouncement(string text, TMPInputFieldHelper input)
        {
            _chat.SendMessage("guild_info", GameMaster.Hero.Stats.GuildID, text, (success, error) =>
                                                                                             {
                                                                                                 if (success)
                                                                                                 {
                                                                                                     input.SetText(string.Empty);
                                                                                                 }
                                                                                                 else
                                                                                                 {
                                                                                                     AlertManager.Instance.ShowUntranslatedAlert(error);
                                                                                                 }
                                                                                             },
                                                                                             _settings);
        }

        private void SetupChat(int max, bool startup)
        {
            QLChatPopupBehaviour.ClearNewDelimiter(ref _newMessageDelimiterInstance);
            double myLastSeenTimestamp = _chat.ChatLastSeen("guild_info");
            int myHeroId = (int)GameMaster.Hero.ID;

            List<ChatMessage> messages = _chat.GetMessages("guild_info", true, max);

            if (messages.Count == 0)
            {
                _newDelimilterMessageID = 0;
            }
            QLChatPopupBehaviour.ShowMessagesInfo(_scrollPull.gameObject, _noMessages, messages.Count);

            // Starts with all known slots; slots still in the set after the loop have no message
            // and are hidden.
            HashSet<int> activeSlots = new HashSet<int>(_slots.Keys);
            for (var i = 0; i < messages.Count; i++)
            {
                ChatMessage message = messages[i];
                if (message == null) continue;

                // Keeps the lowest ID among messages from others newer than the last-seen time, so
                // the "new" delimiter sits above the oldest unread message.
                if (_newDelimilterMessageID == 0 || _newDelimilterMessageID > message.ID)
                {
                    if (message.TimestampNumber > myLastSeenTimestamp && message.SenderID != myHeroId)
                    {
                        _newDelimilterMessageID = message.ID;
                    }
                }

                _latestTimestamp = Math.Max(_latestTimestamp, message.TimestampNumber);
                GenericChatSlotBehaviour chatSlot = QLChatPopupBehaviour.GetSlot<GenericChatSlotBehaviour>(message.ID, _slots, _messageTemplate, _chatParent);
                if (chatSlot != null)
                {
                    activeSlots.Remove(message.ID);
                    chatSlot.Setup(message, startup);
                    chatSlot.gameObject.Activate();
                }
            }

            foreach (int activationRequest in activeSlots)
            {
                GenericChatSlotBehaviour chatSlot;
                if (_slots.TryGetValue(activationRequest, out chatSlot) && chatSlot != null)
                {
                    chatSlot.gameObject.Deactivate();
                }
            }

            QLChatPopupBehaviour.AddNewDelimiter(ref _newMessageDelimiterInstance, _newDelimilterMessageID, _slots, _newMessageDelimiterTemplate, _chatParent);

            if (messages.Count > 0)
            {
                // Marks everything shown as read, using the newest timestamp, only after the
                // delimiter has been placed from the old value.
                _chat.SaveLastChatSeen("guild_info", messages.Max(x => x.TimestampNumber));
                GameMaster.Events.Rise(GameEventType.ChatMessagesRead);
            }
        }

        private void ChangeTab(Button tab)
        {
            if(!GameMaster.Flags.GuildBoard)
                return;
            
            if(_imgChatHighlight == null)
                return;

            // The chat and board tabs are mutually exclusive: each highlight, label colour and
            // panel follows which button was passed.
            _imgChatHighlight.enabled = tab == _btnChat;
            _txtChatLabel.color = tab == _btnChat ? _colorTabActive : _colorTabInactive;
            _goChat.ChangeActive(tab == _btnChat);

             _imgBoardHighlight.enabled = tab == _btnBoard;
            _txtBoardLabel.color = tab == _btnBoard ? _colorTabActive : _colorTabInactive;
            _goBoard.ChangeActive(tab == _btnBoard);
        }
        public void OnChatTabClicked()
        {
            ChangeTab(_btnChat);
        }
        public void OnBoardTabClicked()
        {
            ChangeTab(_btnBoard);
        }
        public void OnEditRulesClicked()
        {
            if(!GameMaster.Flags.GuildBoard)
                return;
            
            _txtBoardInput.Select();
            _txtBoardLengthCounter.enabled = true;
        }
        public void OnBoardInputChanged(string content)
        {
            if(!GameMaster.Flags.GuildBoard)
                return;
            // Counter shows used/max characters, e.g. "120/2000".
            _txtBoardLengthCounter.text = _txtBoardInput.text.Length + "/" + _boardContentMaxLength;
            _txtBoardContent.text = _txtBoardInput.text;
        }
    }
}

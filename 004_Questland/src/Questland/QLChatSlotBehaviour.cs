/*
 * Renders one chat message into a slot: the sender's name with guild shortcut, the avatar, a
 * relative timestamp, a like counter and the message body. Setup stores the message and rebuilds
 * the text. Each item tag becomes a colored item name with a pooled icon, and @mentions are
 * colored. Likes are then refreshed. Icons are placed at the character where their tag was found,
 * once right away and again two frames later through a delayed job that OnDisable cancels. Update
 * refreshes the relative time about every five seconds, and LikeSelected redraws the counter both
 * before and after the like reply.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using PygmyMonkey.ColorPalette;
using TMPro;

namespace Questland
{
    public class QLChatSlotBehaviour : GenericChatSlotBehaviour
    {
        [SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField] private Color _likeColorNoLikes = Color.white;
        [SerializeField] private Color _likeColorLikedByOthers = Color.white;
        [SerializeField] private Color _likeColorGolden = Color.white;
        [SerializeField] private Color _likeColorByMe = Color.white;
        [SerializeField] private TextMeshProUGUI _heroName;
        [SerializeField] private TextMeshProUGUI _time;
        [SerializeField] private TextMeshProUGUI _likes;
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private GameObject _likesObject;
        [SerializeField] private QLChatItemIcon _iconParentTemplate;
        [SerializeField] private ChatSettings _settings;
        [SerializeField] private Image _likeImage;
        [SerializeField] private Image _likeImageByMe;

        protected IChatMessage ChatMessage;
        /// <summary>
        /// Pool of item icons, each mapped to the character index it is anchored to; -1 marks an
        /// icon that is free and hidden.
        /// </summary>
        private readonly Dictionary<QLChatItemIcon, int> _icons = new Dictionary<QLChatItemIcon, int>();

        /// <summary>
        /// Matches item tags such as &lt;i#123&gt; or &lt;i#123:5&gt;; group 2 holds the item id
        /// and group 4 the optional enhancement.
        /// </summary>
        private static readonly Regex _itemRegex = new Regex(@"(<i#(\d+)(:(\d+))?>)");
        private static readonly Regex _nameRegex = new Regex(@"\B@(?<name>\S+)");
        private const string ITEM_COLOR_PALETE = "Item_Quality#2";
        private const int TIME_UPDATE_DELAY = 5;
        private DateTime _messageTime;
        private float _updateTimer;

        protected TextMeshProUGUI Message { get { return _message; } }

        protected override void OnDisable()
        {
            // Cancels the pending two-frame UpdateIcons job so it does not run on a disabled slot.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            base.OnDisable();
        }

        public override void Setup(IChatMessage message, bool startup)
        {
            base.Setup(message, startup);

            ChatMessage = message;

            // A null message yields sender 0, and isMine also checks for null, so an empty slot is
            // never treated as the local hero's.
            int chatMessageSenderId = message == null ? 0 : message.SenderID;
            int myHeroId = (int) GameMaster.Hero.ID;
            bool isMine = message != null && myHeroId == chatMessageSenderId;
            
            SetupMessage(isMine);

            HeroAvatar heroAvatar = HeroAvatars.Get(chatMessageSenderId);

            if (_heroName != null)
            {
                string heroName = heroAvatar != null && heroAvatar.Name != null ? heroAvatar.Name : string.Empty;
                string guildShortcut = heroAvatar != null ? heroAvatar.GuildShortcut : string.Empty;
                _heroName.text = Guild.FormatNameWithShortcut(_heroName, heroName, guildShortcut, Guild.SHORTCUT_COLOR_LIGHT);
            }

            if (_avatarConfig != null)
            {
                // With no avatar found the id is 0 and the avatar is hidden.
                int heroAvatarId = heroAvatar != null ? heroAvatar.ID : 0;
                _avatarConfig.SetupAvatar(heroAvatarId);
                _avatarConfig.ChangeActive(heroAvatarId > 0);
            }

            if (_time != null)
            {
                if (message == null)
                {
                    _time.text = string.Empty;
                }
                else
                {
                    // If the timestamp does not parse, TryParse leaves 0 and that value is passed
                    // on to DateFromTimestamp.
                    double timestampNumber; double.TryParse(message.Timestamp, out timestampNumber);
                    _messageTime = Timer.DateFromTimestamp(timestampNumber);
                    _time.text = StringFormatter.TimeTillNow(_messageTime.toEpochTime());
                }
            }

            UpdateLikes();
        }

        private void UpdateLikes()
        {
            int likesCount = ChatMessage != null ? ChatMessage.LikesCount : 0;

            if (_likes != null)
            {
                // Counts at or above MaxLikes are capped with a plus sign; for example, with
                // MaxLikes 99 and 150 likes the label shows "99+".
                _likes.text = likesCount >= _settings.MaxLikes ? string.Format("{0}+", _settings.MaxLikes) : likesCount.ToString();
            }

            if (_likesObject != null)
            {
                _likesObject.ChangeActive(likesCount > 0);
            }

            bool likedByMe = ChatMessage != null && ChatMessage.LikedByMe;
            if (_likeImage != null)
            {
                if (likesCount == 0)
                {
                    _likeImage.color = _likeColorNoLikes;
                }
                else if (likesCount >= _settings.MaxLikes)
                {
                    _likeImage.color = _likeColorGolden;
                }
                else if (likedByMe)
                {
                    _likeImage.color = _likeColorByMe;
                }
                else
                {
                    _likeImage.color = _likeColorLikedByOthers;
                }
            }

            if (_likeImageByMe != null)
            {
                _likeImageByMe.gameObject.ChangeActive(likedByMe);
            }
        }

        private void SetupMessage(bool isMine)
        {
            // Keys are copied first because assigning _icons[icon] while enumerating the
            // dictionary would break the enumeration.
            List<QLChatItemIcon> icons = new List<QLChatItemIcon>(_icons.Keys);
            for (var i = 0; i < icons.Count; i++)
            {
                QLChatItemIcon icon = icons[i];
                icon.gameObject.Deactivate();
                _icons[icon] = -1;
            }

            // Icons are reset before this check, so stale icons are hidden even when there is no
            // text component.
            if (_message == null) return;

            string message = GetMessage();
            if (message == null)
            {
                _message.text = string.Empty;
                return;
            }

            // Item tags are replaced first, so mention coloring runs on the final text.
            message = ReplaceTags(message);
            message = FormatMessage(message, isMine);

            _message.text = message;

            // Runs now and again two frames later, when TextMeshPro has had a chance to rebuild
            // textInfo for the new text, so the icons land on the updated character positions.
            UpdateIcons();
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, UpdateIcons, this));
        }

        /// <summary>
        /// Overridable source of the raw text; returning null clears the message label.
        /// </summary>
        protected virtual string GetMessage()
        {
            return ChatMessage != null ? ChatMessage.Message : null;
        }

        /// <summary>
        /// Replaces only the first item tag and then recurses on the result. For example,
        /// "&lt;i#5&gt; and &lt;i#7:3&gt;" takes two replacing passes plus a final call that finds
        /// no match. Each icon is anchored at its tag's index in the string as it stands at that
        /// pass.
        /// </summary>
        private string ReplaceTags(string message)
        {
            Match itemMatch = _itemRegex.Match(message);
            if (!itemMatch.Success) return message;

            int matchIndex = itemMatch.Index;
            int itemID;
            if (itemMatch.Groups.Count > 2)
            {
                Int32.TryParse(itemMatch.Groups[2].Value, out itemID);
            }
            else
            {
                return message;
            }
            int itemEnhancment = 0;
            if (itemMatch.Groups.Count > 4)
            {
                Int32.TryParse(itemMatch.Groups[4].Value, out itemEnhancment);
            }

            QLChatItemIcon icon = GetIcon(matchIndex);
            if (icon != null)
            {
                // A missing or zero enhancement becomes 1.
                icon.SetupIcon(GearItem.CreateItem((uint) itemID, itemEnhancment > 0 ? itemEnhancment : 1));
                icon.gameObject.Activate();
            }
            
            var templateData = GameMaster.World.ItemTemplates.GetTemplateData((uint) itemID);
            // An unknown item id falls back to Unknown quality and an empty name.
            GearItem.ItemQuality quality = templateData != null ? templateData.Quality : GearItem.ItemQuality.Unknown;

            Color color = ColorPaletteData.Singleton.fromName(ITEM_COLOR_PALETE).colorInfoList[GearItem.GetColorIndexFromQuality(quality)].color;
            // The replacement is the icon's spacer string followed by the item name, wrapped in a
            // color tag taken from the quality palette.
            string format = string.Format("{0} <{1}>{2}</color>", icon != null ? icon.GetUnderIconString() : string.Empty, StringFormatter.GetColorHash(color), templateData != null ? templateData.Name : string.Empty);
            return ReplaceTags(_itemRegex.Replace(message, format, 1));
        }

        private string FormatMessage(string message, bool isMyMessage)
        {
            string myName = GameMaster.Hero.Stats.Name;
            // Mentions of the local hero's own name, compared case-insensitively, get one fixed
            // color; other mentions get a color that depends on whether the local hero sent the
            // message.
            message = _nameRegex.Replace(message, match =>
            {
                string nameInMessage = match.Groups["name"].Value;
                string color;
                if(nameInMessage.Equals(myName, StringComparison.OrdinalIgnoreCase))
                {
                    color = "#419801";
                }
                else
                {
                    color = isMyMessage ? "#20adda" : "#00769d";
                }
                // match.Value still includes the @, so the color tag covers the whole mention.
                return $"<color={color}>{match.Value}</color>";
            });
            return message;
        }

        /// <summary>
        /// Takes an inactive pooled icon (the last one found while enumerating) or creates a new
        /// one, then records its anchor index. ReplaceTags activates each icon it takes, so one
        /// message never reuses the same icon twice.
        /// </summary>
        private QLChatItemIcon GetIcon(int index)
        {
            QLChatItemIcon icon = null;
            foreach (KeyValuePair<QLChatItemIcon, int> reusingIcon in _icons)
            {
                if (reusingIcon.Key.gameObject.activeSelf) continue;

                icon = reusingIcon.Key;
            }

            if (icon == null)
            {
                // worldPositionStays is false, so the local position set later in UpdateIcons is
                // relative to this slot.
                icon = Instantiate(_iconParentTemplate, transform, false);
            }

            if (icon != null)
            {
                _icons[icon] = index;
            }

            return icon;
        }

        /// <summary>
        /// Redraws the likes right away and again in the callback, showing the error text first if
        /// the like failed.
        /// </summary>
        public void LikeSelected()
        {
            if (ChatMessage == null) return;

            ChatMessage.Like((success, error) =>
            {
                if (!success)
                {
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }
                UpdateLikes();
            });

            UpdateLikes();
        }

        /// <summary>
        /// Places each icon at the bottom-left corner of its anchor character; icons with index -1
        /// or past the rendered character count are hidden.
        /// </summary>
        private void UpdateIcons()
        {
            foreach (KeyValuePair<QLChatItemIcon, int> iconInfo in _icons)
            {
                QLChatItemIcon icon = iconInfo.Key;
                int index = iconInfo.Value;

                if (index < 0 || index >= Message.textInfo.characterCount)
                {
                    icon.gameObject.Deactivate();
                    continue;
                }

                TMP_CharacterInfo characterData = Message.textInfo.characterInfo[index];
                
                icon.transform.localPosition = characterData.bottomLeft;
                icon.gameObject.Activate();
            }
        }

        private void Update()
        {
            if (_time == null) return;

            _updateTimer += Time.deltaTime;
            // The timer builds up with frame time and triggers once it passes 5 seconds; it then
            // resets to 0 and any overshoot is dropped.
            if (_updateTimer <= TIME_UPDATE_DELAY) return;

            _updateTimer = 0;
            _time.text = StringFormatter.TimeTillNow(_messageTime.toEpochTime());
        }
    }
}

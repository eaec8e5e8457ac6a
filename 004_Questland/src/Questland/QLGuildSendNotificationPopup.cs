/*
 * Lets a guild member write a notification message and send it to the server. Awake takes the
 * length limit from the Guilds service, applies it to the input field, installs a filter that
 * drops characters the font has no glyph for, and draws the counter. The field starts with
 * localized default text, which is cleared on select and restored on deselect when empty. Sending
 * checks the length, the guild and edit rights, then blocks input until the request's callback
 * alerts, unblocks and closes.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGuildSendNotificationPopup : GenericPopupBehaviour
    {
        [SerializeField]
        private TMP_InputField _txtInput;

        [SerializeField]
        private TextMeshProUGUI _txtMessageLength;

        [SerializeField]
        private string _txtDefaultClientString;

        private TMP_Glyph _glyph;
        /// <summary>
        /// Fallback only; Awake overwrites it with the service's limit.
        /// </summary>
        private int _messageMaxLength = 100;


        protected override void Awake()
        {
            base.Awake();
            _messageMaxLength = Di.Resolve<Guilds>().NotificationLengthLimit;
            _txtInput.characterLimit = _messageMaxLength;
            _txtInput.onValidateInput = ValidateMessageInput;
            // Draws the counter once for the initial text.
            OnChangeInput();
        }

        public override TweenBase Show(object parameter)
        {
            // Every Show resets the field to the localized default text.
            _txtInput.text = Lexicon.GetByTextTag(_txtDefaultClientString);
            return base.Show(parameter);
        }

        public void OnClickSend()
        {
            if (_txtInput.text.Length < 1)
            {
                AlertManager.Instance.ShowAlert("L_GUILD_NOT_EMPTY");
                return;
            }
            // characterLimit already caps typing, so this is a second check against the same
            // limit.
            if (_txtInput.text.Length > _messageMaxLength)
            {
                AlertManager.Instance.ShowAlert("L_GUILD_NOT_OVER_LIMIT");
                return;
            }

            Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
            if (guild == null)
            {
                AlertManager.Instance.ShowAlert("T_GUILD_NOT_CANT_SEND");
                GLog.Warning("Notification can not be send when hero's guild is null");
                return;
            }

            string deniedReason;
            // Sending requires the same right as editing guild members.
            if (!guild.CanEditGuildMembers(out deniedReason))
            {
                AlertManager.Instance.ShowAlert("T_GUILD_NOT_CANT_SEND");
                GLog.Warning("User is not allowed to send guild notifications");
                return;
            }

            // Input stays blocked until the response callback runs, which then shows a
            // confirmation, unblocks and closes.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new GuildSendNotificationRequest(_txtInput.text), (GuildSendNotificationRequest request) =>
            {
                AlertManager.Instance.ShowAlert("L_GUILD_NOT_SEND");
                InputBlocker.EndBlocking(BlockGroup.Loading);
                CloseSelf();
            });
        }

        public void OnChangeInput()
        {
            // Renders as length over limit, for example "12/100".
            _txtMessageLength.text =  _txtInput.text.Length + "/" +  _messageMaxLength;
        }           
        public void OnSelectInput(string text)
        {
            if (_txtInput.text == Lexicon.GetByTextTag(_txtDefaultClientString))
            {
                _txtInput.text = string.Empty;
            }
        }

        public void OnDeselectInput(string text)
        {
            if (_txtInput.text == string.Empty)
            {
                _txtInput.text = Lexicon.GetByTextTag(_txtDefaultClientString);
            }
        }

        /// <summary>
        /// Returning '\0' tells the TextMeshPro input field to reject the character, so only
        /// characters with a glyph in the field's font asset get through.
        /// </summary>
        private char ValidateMessageInput(string text, int index, char addedChar)
        {
            TMP_FontUtilities.SearchForGlyph(_txtInput.fontAsset, addedChar, out _glyph);
            return _glyph == null ? '\0' : addedChar;
        }
    }
}

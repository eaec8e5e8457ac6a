/*
 * Builds one line of chat text by putting the sender's name, together with their guild shortcut,
 * and then the message into _messageFormat. The default "{0}: {1}" puts the name, a colon and then
 * the text. A missing message gives an empty string, and an unknown sender gives an empty name and
 * shortcut.
 */
using UnityEngine;

namespace Questland
{
	internal class QLChatMiniSlotBehaviour : QLChatSlotBehaviour
	{
		[SerializeField]
		private string _messageFormat = "{0}: {1}";

		protected override string GetMessage()
		{
			if (ChatMessage == null)
			{
				return string.Empty;
			}
			string message = (ChatMessage != null) ? ChatMessage.Message : string.Empty;
			HeroAvatar heroAvatar = HeroAvatars.Get((ChatMessage != null) ? ChatMessage.SenderID : 0);
			string name = (heroAvatar != null) ? heroAvatar.Name : string.Empty;
			string shortcut = (heroAvatar != null) ? heroAvatar.GuildShortcut : string.Empty;
			return string.Format(_messageFormat, Guild.FormatNameWithShortcut(null, name, shortcut, Guild.SHORTCUT_COLOR_LIGHT), message);
		}
	}
}

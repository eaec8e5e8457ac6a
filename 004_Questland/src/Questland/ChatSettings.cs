using System;

namespace Questland
{
	/// <summary>
	/// Per-screen chat rules set on the chat popups: the like count shown before "N+", how many
	/// line breaks a message may hold and which characters may not be typed.
	/// </summary>
	[Serializable]
	public class ChatSettings
	{
		public int MaxLikes = 99;

		public int MaxNewLines = 3;

		public string ForbiddenCharacters = "<>";
	}
}

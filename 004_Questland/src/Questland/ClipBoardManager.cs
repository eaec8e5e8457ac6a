namespace Questland
{
	/// <summary>
	/// The game's clipboard: copies text for the player (a chat message, the secret code). The
	/// device's clipboard is plugged in as Board; without one the text is kept for this run.
	/// </summary>
	public static class ClipBoardManager
	{
		private class RunClipBoard : IClipBoard
		{
			private string _text = string.Empty;

			public void ExportString(string s)
			{
				_text = s ?? string.Empty;
			}

			public string ImportString()
			{
				return _text;
			}
		}

		public static IClipBoard Board { get; set; } = new RunClipBoard();

		public static void ExportString(string s)
		{
			Board.ExportString(s);
		}

		public static string ImportString()
		{
			return Board.ImportString();
		}
	}
}

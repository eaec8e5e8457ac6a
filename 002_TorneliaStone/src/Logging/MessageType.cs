namespace Tornelia.Stone.Logging
{
	/// <summary>
	/// Kinds of log message, one bit each, so a mask selects which kinds reach the console sinks.
	/// Silent mode keeps Warning to Exception (60); verbose mode keeps all seven (127). The
	/// values are those of the game's own MessageType, so one converts to the other by value.
	/// </summary>
	public enum MessageType
	{
		Verbose = 1 << 0,
		Info = 1 << 1,
		Warning = 1 << 2,
		Error = 1 << 3,
		Assert = 1 << 4,
		Exception = 1 << 5,
		Command = 1 << 6,

		/// <summary>
		/// The game's name for Verbose.
		/// </summary>
		Debug = Verbose
	}
}

using StoneLog = Tornelia.Stone.Logging.Log;
using StoneMessageType = Tornelia.Stone.Logging.MessageType;

namespace Questland
{
	/// <summary>
	/// The game's log entry point. Each kind of <see cref="MessageType"/> takes the same bit as the
	/// framework's kind (Debug is the framework's Verbose), so a message goes through the framework log
	/// with its settings: the sinks, the verbose switch and the error logger that GameMaster gives it.
	/// </summary>
	public static class Log
	{
		public static void Message(MessageType type, params object[] arguments)
		{
			StoneLog.Message(ToStone(type), arguments);
		}

		public static void ServerResponse(string url, string message, long httpCode)
		{
			StoneLog.ServerResponse(url, message, httpCode);
		}

		public static void ServerRequest(string url, System.Collections.Generic.Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			StoneLog.ServerRequest(url, headers, data, logSendData);
		}

		public static StoneMessageType ToStone(MessageType type)
		{
			switch (type)
			{
				case MessageType.Debug:
					return StoneMessageType.Verbose;
				case MessageType.Info:
					return StoneMessageType.Info;
				case MessageType.Warning:
					return StoneMessageType.Warning;
				case MessageType.Error:
					return StoneMessageType.Error;
				case MessageType.Assert:
					return StoneMessageType.Assert;
				case MessageType.Exception:
					return StoneMessageType.Exception;
				case MessageType.Command:
					return StoneMessageType.Command;
				default:
					// A mix of kinds is logged as the most severe one it holds.
					if ((type & MessageType.Exception) != 0) return StoneMessageType.Exception;
					if ((type & MessageType.Assert) != 0) return StoneMessageType.Assert;
					if ((type & MessageType.Error) != 0) return StoneMessageType.Error;
					if ((type & MessageType.Warning) != 0) return StoneMessageType.Warning;
					return StoneMessageType.Info;
			}
		}
	}
}

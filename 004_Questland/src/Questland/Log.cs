<<<<<<< HEAD
using StoneLog = Tornelia.Stone.Logging.Log;
using StoneMessageType = Tornelia.Stone.Logging.MessageType;
=======
using System;
using System.Collections.Generic;
using DataEntity;
>>>>>>> game-framework

namespace Questland
{
	/// <summary>
<<<<<<< HEAD
	/// The game's log entry point. Each kind of <see cref="MessageType"/> takes the same bit as the
	/// framework's kind (Debug is the framework's Verbose), so a message goes through the framework log
	/// with its settings: the sinks, the verbose switch and the error logger that GameMaster gives it.
	/// </summary>
	public static class Log
	{
		public static void Message(MessageType type, params object[] arguments)
		{
			StoneLog.Message(ToStone(type), arguments);
=======
	/// The game's log: messages of the game's MessageType go to the framework's log (the kinds
	/// have the same values there), and the data tree's entity log and caught exceptions can be
	/// listened to here.
	/// </summary>
	public static class Log
	{
		public static event Action<Entity, EntityActionType, object> LogEntity
		{
			add { DataEntity.Log.LogEntity += value; }
			remove { DataEntity.Log.LogEntity -= value; }
		}

		public static event Action<Exception> LogException
		{
			add { DataEntity.Log.LogException += value; }
			remove { DataEntity.Log.LogException -= value; }
		}

		public static void Message(MessageType type, params object[] arguments)
		{
			Tornelia.Stone.Logging.Log.Message((Tornelia.Stone.Logging.MessageType)(int)type, arguments);
		}

		public static void Error(string title, params object[] description)
		{
			Tornelia.Stone.Logging.Log.Error(title, description);
>>>>>>> game-framework
		}

		public static void ServerResponse(string url, string message, long httpCode)
		{
<<<<<<< HEAD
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
=======
			Tornelia.Stone.Logging.Log.ServerResponse(url, message, httpCode);
		}

		public static void ServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			Tornelia.Stone.Logging.Log.ServerRequest(url, headers, data, logSendData);
>>>>>>> game-framework
		}
	}
}

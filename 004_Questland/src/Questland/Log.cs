using System;
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	/// <summary>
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
		}

		public static void ServerResponse(string url, string message, long httpCode)
		{
			Tornelia.Stone.Logging.Log.ServerResponse(url, message, httpCode);
		}

		public static void ServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			Tornelia.Stone.Logging.Log.ServerRequest(url, headers, data, logSendData);
		}
	}
}

/*
 * Gives the framework one static log. Every call is passed unchanged, with the same arguments, to
 * Log, so output, sinks and formatting are all decided there. Config derives from Log.Config
 * without adding anything, so a GLog.Config can be handed straight to Log.Initialize.
 */
using System.Collections.Generic;
using Tornelia.Stone.Logging;

namespace Tornelia.Stone
{
	/// <summary>
	/// The framework-wide log entry point; forwards to <see cref="Log"/>.
	/// </summary>
	public static class GLog
	{
		/// <summary>
		/// Same settings as <see cref="Log.Config"/>: sinks, the verbose switch and the response cut.
		/// </summary>
		public class Config : Log.Config
		{
		}

		public static void Initialize(Config config)
		{
			Log.Initialize(config);
		}

		/// <summary>
		/// An object[] passed to a params parameter is forwarded as that same array. Log therefore
		/// receives the caller's elements, not one array wrapped inside another.
		/// </summary>
		public static void Info(params object[] arguments)
		{
			Log.Info(arguments);
		}

		public static void Warning(string title, params object[] description)
		{
			Log.Warning(title, description);
		}

		public static void Error(string title, params object[] description)
		{
			Log.Error(title, description);
		}

		public static void Stat(string message, params object[] description)
		{
			Log.Stat(message, description);
		}

		public static void StatWithoutLogs(string message, params object[] description)
		{
			Log.StatWithoutLogs(message, description);
		}

		public static void Message(MessageType type, params object[] arguments)
		{
			Log.Message(type, arguments);
		}

		public static void ServerResponse(string url, string message, long httpCode)
		{
			Log.ServerResponse(url, message, httpCode);
		}

		public static void ServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			Log.ServerRequest(url, headers, data, logSendData);
		}
	}
}

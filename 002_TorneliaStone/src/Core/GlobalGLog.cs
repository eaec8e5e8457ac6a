/*
 * Puts a second GLog in the global namespace. Each of its methods calls the namespaced
 * Tornelia.Stone.GLog, which in turn calls Log, so both names write to the same log and share one
 * initialisation. Its Config derives from the namespaced Config, so an instance passes through
 * Initialize to Log.Initialize unchanged. Code inside the Tornelia.Stone namespaces that writes
 * plain GLog reaches the namespaced class first, because name lookup searches enclosing namespaces
 * before the global one.
 */
using System.Collections.Generic;
using Tornelia.Stone.Logging;

/// <summary>
/// The same log as <see cref="Tornelia.Stone.GLog"/>, in the global namespace: the game's files
/// call it without importing the framework (and some name it global::GLog).
/// </summary>
public static class GLog
{
	public class Config : Tornelia.Stone.GLog.Config
	{
	}

	public static void Initialize(Config config)
	{
		Tornelia.Stone.GLog.Initialize(config);
	}

	public static void Info(params object[] arguments)
	{
		Tornelia.Stone.GLog.Info(arguments);
	}

	public static void Warning(string title, params object[] description)
	{
		Tornelia.Stone.GLog.Warning(title, description);
	}

	public static void Error(string title, params object[] description)
	{
		Tornelia.Stone.GLog.Error(title, description);
	}

	public static void Stat(string message, params object[] description)
	{
		Tornelia.Stone.GLog.Stat(message, description);
	}

	public static void StatWithoutLogs(string message, params object[] description)
	{
		Tornelia.Stone.GLog.StatWithoutLogs(message, description);
	}

	public static void Message(MessageType type, params object[] arguments)
	{
		Tornelia.Stone.GLog.Message(type, arguments);
	}

	public static void ServerResponse(string url, string message, long httpCode)
	{
		Tornelia.Stone.GLog.ServerResponse(url, message, httpCode);
	}

	public static void ServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
	{
		Tornelia.Stone.GLog.ServerRequest(url, headers, data, logSendData);
	}
}

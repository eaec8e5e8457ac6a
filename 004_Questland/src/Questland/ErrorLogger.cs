using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Keeps the game's recent log lines and writes them to this session's log file, so a session that
	/// ends badly leaves its last lines behind: the next session reads them as PreviousSessionLog.
	/// Errors are also kept apart until cleared, and stats go to a stats file with the lines that led
	/// to them. Files live in the "logs" folder of the persistent data path; the log file is written
	/// from Update at most every few seconds, and only when something new was logged.
	/// </summary>
	public static class ErrorLogger
	{
		private const string LogsFolderName = "logs";
		private const string SessionLogPrefix = "session_";
		private const string SessionLogExtension = ".log";
		private const string StatsFileName = "stats.log";

		private const float FlushIntervalSec = 5f;

		/// <summary>
		/// How many of the latest lines are kept and written; the server may change it.
		/// </summary>
		public static int LogsCountToStoreLocaly = 200;

		/// <summary>
		/// The log lines of the session before this one; null when there was none, or once it has been
		/// reported.
		/// </summary>
		public static string PreviousSessionLog;

		private static readonly object Lock = new object();
		private static readonly LinkedList<string> Recent = new LinkedList<string>();
		private static readonly List<string> LoggedErrors = new List<string>();
		private static readonly string LogsFolder;
		private static readonly string SessionLogPath;
		private static bool _dirty;
		private static float _sinceFlush;

		static ErrorLogger()
		{
			LogsFolder = Path.Combine(Application.persistentDataPath, LogsFolderName);
			try
			{
				Directory.CreateDirectory(LogsFolder);
				var previous = SessionLogFiles().LastOrDefault();
				if (previous != null)
					PreviousSessionLog = File.ReadAllText(previous);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}

			SessionLogPath = Path.Combine(LogsFolder, SessionLogPrefix + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff") + SessionLogExtension);
		}

		/// <summary>
		/// Touching the class reads the previous session's log and names this session's file.
		/// </summary>
		public static void ForceStaticInitialization()
		{
		}

		/// <summary>
		/// The session log files, oldest first.
		/// </summary>
		public static IEnumerable<string> SessionLogFiles()
		{
			if (!Directory.Exists(LogsFolder))
				return Enumerable.Empty<string>();

			return Directory.GetFiles(LogsFolder, SessionLogPrefix + "*" + SessionLogExtension)
				.Where(f => f != SessionLogPath)
				.OrderBy(f => f, StringComparer.Ordinal);
		}

		/// <summary>
		/// Takes a line the engine or the log reports; errors, asserts and exceptions are kept with
		/// their stack trace and also among the logged errors.
		/// </summary>
		public static void HandleDebugLog(string message, string stackTrace, LogType type)
		{
			var isError = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
			var line = "[" + type + "] " + message;
			if (isError && !string.IsNullOrEmpty(stackTrace))
				line += "\n" + stackTrace;

			lock (Lock)
			{
				Add(line);
				if (isError)
					LoggedErrors.Add(line);
			}
		}

		/// <summary>
		/// A stat goes to the stats file, with the latest log lines before it when asked.
		/// </summary>
		public static void LogStat(string message, bool withPreviousLogs)
		{
			var entry = new StringBuilder();
			entry.Append('[').Append(DateTime.UtcNow.ToString("u")).Append("] STAT ").AppendLine(message);

			lock (Lock)
			{
				if (withPreviousLogs)
				{
					foreach (var line in Recent)
						entry.Append('\t').AppendLine(line);
				}

				Add("[Stat] " + message);
			}

			try
			{
				Directory.CreateDirectory(LogsFolder);
				File.AppendAllText(Path.Combine(LogsFolder, StatsFileName), entry.ToString());
			}
			catch (IOException e)
			{
				Debug.LogWarning("Can't write stat: " + e.Message);
			}
		}

		public static void ClearLoggedErrors()
		{
			lock (Lock)
				LoggedErrors.Clear();
		}

		/// <summary>
		/// Reports once whether the previous session ended with errors in its log.
		/// </summary>
		public static void CheckLastCrash()
		{
			var previous = PreviousSessionLog;
			if (string.IsNullOrEmpty(previous))
				return;

			if (previous.Contains("[" + LogType.Exception + "]") || previous.Contains("[" + LogType.Error + "]"))
				GLog.StatWithoutLogs("previous session ended with errors");
		}

		/// <summary>
		/// Writes the kept lines to this session's log file every few seconds when they changed.
		/// </summary>
		public static void Update(float deltaTime)
		{
			_sinceFlush += deltaTime;
			if (_sinceFlush < FlushIntervalSec)
				return;

			_sinceFlush = 0f;
			Flush();
		}

		private static void Flush()
		{
			string text;
			lock (Lock)
			{
				if (!_dirty)
					return;

				_dirty = false;
				text = string.Join("\n", Recent) + "\n";
			}

			try
			{
				Directory.CreateDirectory(LogsFolder);
				File.WriteAllText(SessionLogPath, text);
			}
			catch (IOException e)
			{
				Debug.LogWarning("Can't write the session log: " + e.Message);
			}
		}

		private static void Add(string line)
		{
			Recent.AddLast(line);
			while (Recent.Count > Math.Max(1, LogsCountToStoreLocaly))
				Recent.RemoveFirst();
			_dirty = true;
		}
	}
}

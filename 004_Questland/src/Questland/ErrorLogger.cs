using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Keeps the last log lines of the session (LogsCountToStoreLocaly of them, a count the server
	/// may change) and writes them to a file under the persistent data path every few seconds,
	/// so the next session can read how this one ended: CheckLastCrash sets RuntimeProfiler's
	/// crash flag and PreviousSessionLog when the stored log holds an exception.
	/// </summary>
	public static class ErrorLogger
	{
		private const string FILE_NAME = "last_session.log";
		private const double SAVE_INTERVAL_SEC = 5;

		public static int LogsCountToStoreLocaly = 100;

		/// <summary>The previous session's log when it ended with an exception, else null.</summary>
		public static string PreviousSessionLog;

		private static readonly object Lock = new object();
		private static readonly List<string> Lines = new List<string>();
		private static readonly List<string> LoggedErrors = new List<string>();
		private static string _storedLog;
		private static bool _dirty;
		private static double _sinceSave;

		static ErrorLogger()
		{
			try
			{
				var path = FilePath();
				_storedLog = File.Exists(path) ? File.ReadAllText(path) : null;
			}
			catch (IOException)
			{
				_storedLog = null;
			}
		}

		/// <summary>Runs the static constructor, which reads the previous session's log.</summary>
		public static void ForceStaticInitialization()
		{
		}

		public static void HandleDebugLog(string message, string stackTrace, LogType type)
		{
			var line = "[" + type + "] " + message + (string.IsNullOrEmpty(stackTrace) ? string.Empty : "\n" + stackTrace);
			lock (Lock)
			{
				Add(line);
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				{
					LoggedErrors.Add(line);
				}
			}
		}

		public static void LogStat(string message, bool withPreviousLogMessages)
		{
			lock (Lock)
			{
				Add("[Stat] " + message);
			}
		}

		/// <summary>The kept lines of this session, oldest first (what an ANR report saves).</summary>
		public static string GetLogs()
		{
			lock (Lock)
			{
				return string.Join("\n", Lines);
			}
		}

		public static int LoggedErrorsCount
		{
			get { lock (Lock) { return LoggedErrors.Count; } }
		}

		public static void ClearLoggedErrors()
		{
			lock (Lock)
			{
				LoggedErrors.Clear();
			}
		}

		/// <summary>Marks a crash of the previous session when its stored log ends with an exception.</summary>
		public static void CheckLastCrash()
		{
			var crashed = _storedLog != null && _storedLog.Contains("[" + LogType.Exception + "]");
			RuntimeProfiler.AppCrashedPreviousSession = crashed;
			PreviousSessionLog = crashed ? _storedLog : null;
		}

		/// <summary>Writes the kept lines to the log file every few seconds when new ones came.</summary>
		public static void Update(double deltaTime)
		{
			_sinceSave += deltaTime;
			if (_sinceSave < SAVE_INTERVAL_SEC)
			{
				return;
			}
			_sinceSave = 0;
			string text;
			lock (Lock)
			{
				if (!_dirty)
				{
					return;
				}
				_dirty = false;
				text = string.Join("\n", Lines);
			}
			try
			{
				File.WriteAllText(FilePath(), text);
			}
			catch (IOException e)
			{
				Debug.LogWarning("cannot store the session log: " + e.Message);
			}
		}

		private static void Add(string line)
		{
			Lines.Add(line);
			var max = Math.Max(1, LogsCountToStoreLocaly);
			if (Lines.Count > max)
			{
				Lines.RemoveRange(0, Lines.Count - max);
			}
			_dirty = true;
		}

		private static string FilePath()
		{
			return Path.Combine(Application.persistentDataPath, FILE_NAME);
		}
	}
}

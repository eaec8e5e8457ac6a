using System;
using System.IO;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Removes files the game no longer needs.
	/// </summary>
	public static class FileCleaner
	{
		private const string LogExtension = "*.log";
		private const string SessionLogName = "last_session.log";
		private static readonly TimeSpan LogMaxAge = TimeSpan.FromDays(7);

		/// <summary>
		/// Deletes log files of the persistent data folder older than a week; the session log the
		/// error logger keeps is never deleted.
		/// </summary>
		public static void RemoveOldLogFiles()
		{
			string[] files;
			try
			{
				files = Directory.GetFiles(Application.persistentDataPath, LogExtension);
			}
			catch (IOException)
			{
				return;
			}

			var oldest = DateTime.UtcNow - LogMaxAge;
			foreach (var file in files)
			{
				if (Path.GetFileName(file) == SessionLogName)
					continue;

				try
				{
					if (File.GetLastWriteTimeUtc(file) < oldest)
						File.Delete(file);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}

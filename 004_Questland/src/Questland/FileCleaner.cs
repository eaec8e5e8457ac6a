using System;
using System.IO;
using System.Linq;

namespace Questland
{
	/// <summary>
	/// Removes files the game no longer needs.
	/// </summary>
	public static class FileCleaner
	{
		/// <summary>
		/// Session logs kept besides the current one.
		/// </summary>
		public const int SessionLogsToKeep = 5;

		/// <summary>
		/// Deletes the oldest session logs, keeping the latest few and the current session's.
		/// </summary>
		public static void RemoveOldLogFiles()
		{
			var files = ErrorLogger.SessionLogFiles().ToList();
			for (int i = 0; i < files.Count - SessionLogsToKeep; i++)
			{
				try
				{
					File.Delete(files[i]);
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

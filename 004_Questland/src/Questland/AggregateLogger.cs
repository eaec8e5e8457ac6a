using System;
using System.Collections.Generic;
using System.Text;

namespace Questland
{
	/// <summary>
	/// Gathers the lines of one long task and logs them together, under the task's title, when it
	/// is disposed: as a warning when any line was one, otherwise as info.
	/// </summary>
	public class AggregateLogger : IDisposable
	{
		private readonly string _title;
		private readonly List<string> _lines = new List<string>();
		private bool _hasWarnings;
		private bool _disposed;

		public AggregateLogger(string title)
		{
			_title = title;
		}

		public void Info(string line)
		{
			_lines.Add(line);
		}

		public void Warning(string line)
		{
			_hasWarnings = true;
			_lines.Add("WARNING: " + line);
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;

			var text = new StringBuilder(_title);
			foreach (var line in _lines)
				text.Append('\n').Append(line);

			if (_hasWarnings)
				GLog.Warning(text.ToString());
			else
				GLog.Info(text.ToString());
		}
	}
}

/*
 * Buffers performance records from any thread and flushes them in batches to numbered JSON-lines
 * files through FileStorage. Log only appends under the _pending lock. ForceSave, called by the
 * writer thread, by callers or by Dispose, swaps the buffer out and writes a header line plus one
 * line per record. It then counts the file as saved, or puts the records back if the save failed.
 * _saveLock keeps two saves from running at once, so file indices are taken in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Tornelia.Stone.Resources;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// Collects records in memory and writes them, one JSON object per line after a header line
	/// describing the session and device, to a new file under the output path. A writer thread
	/// saves every <see cref="Config.SaveIntervalMs"/> when started; ForceSave saves at once.
	/// </summary>
	internal class PerfStatsLogger : ITraceLogger
	{
		public class Config
		{
			public string OutputPath;
			public FileStorage FileStorage;
			public PerfInfo PerfInfo;
			public bool StartThreadAutomatically;
			public int SaveIntervalMs = 5000;
		}

		private readonly Config _config;
		private readonly List<PerfRecord> _pending = new List<PerfRecord>();
		private readonly List<string> _saved = new List<string>();
		private readonly object _saveLock = new object();
		private volatile bool _running;
		private Thread _thread;
		private int _fileIndex;

		public PerfStatsLogger(Config config)
		{
			_config = config;
			// An empty output path falls back to "perf" and a missing storage to
			// FileStorage.Default. Both are written back into the config object the caller passed.
			if (string.IsNullOrEmpty(_config.OutputPath))
				_config.OutputPath = "perf";
			if (_config.FileStorage == null)
				_config.FileStorage = FileStorage.Default;
			if (config.StartThreadAutomatically)
				StartThread();
		}

		public void StartThread()
		{
			// Repeated calls start only one thread.
			if (_running)
				return;
			_running = true;
			_thread = new Thread(() =>
			{
				while (_running)
				{
					// Sleeps first, so the first save comes one interval after start. The second
					// _running check skips the save if Dispose ran during the sleep.
					Thread.Sleep(_config.SaveIntervalMs);
					if (_running)
						ForceSave();
				}
			}) { IsBackground = true, Name = "stone_perf_logger" };
			_thread.Start();
		}

		public void Log(PerfRecord record)
		{
			if (record == null)
				return;
			lock (_pending)
				_pending.Add(record);
		}

		public void ForceSave()
		{
			lock (_saveLock)
			{
				List<PerfRecord> records;
				lock (_pending)
				{
					// With nothing pending, no file is written and no index is used.
					if (_pending.Count == 0)
						return;
					records = new List<PerfRecord>(_pending);
					_pending.Clear();
				}

				var sb = new StringBuilder();
				sb.AppendLine(JsonConvert.SerializeObject(Header()));
				foreach (var record in records)
					sb.AppendLine(JsonConvert.SerializeObject(record, Formatting.None,
						new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

				var info = _config.PerfInfo;
				// Example: OutputPath "perf", SessionId 42 and index 3 give
				// "perf/stats_42_00003.jsonl". The index grows even when the save fails, so the
				// retry writes under a new name.
				var name = string.Format("{0}/stats_{1}_{2:D5}.jsonl", _config.OutputPath, info != null ? info.SessionId : 0, _fileIndex++);
				if (_config.FileStorage.SaveFile(name, sb.ToString(), null, false, false))
				{
					lock (_saved)
						_saved.Add(name);
				}
				else
				{
					// Kept for the next attempt rather than lost.
					lock (_pending)
						_pending.InsertRange(0, records);
				}
			}
		}

		private Dictionary<string, object> Header()
		{
			var info = _config.PerfInfo;
			if (info == null)
				return new Dictionary<string, object>();
			lock (info)
			{
				return new Dictionary<string, object>
				{
					{ "session", info.SessionId },
					{ "version", info.GameVersion },
					{ "region", info.GameRegion.ToString() },
					{ "device", info.DeviceName },
					{ "platform", info.Platform.ToString() },
					{ "os", info.OsLevel },
					{ "ram", info.RamMemory },
					{ "hero", info.HeroId },
					{ "country", info.CountryCode }
				};
			}
		}

		public IList<string> GetSavedFiles()
		{
			// Merges files found in the output folder with the names saved in this session,
			// dropping saved names whose files no longer exist. The zero-padded index makes the
			// ordinal sort list one session's files in save order.
			var onDisk = _config.FileStorage.GetFilesForDirectory(_config.OutputPath).Select(f => _config.OutputPath + "/" + f).ToList();
			lock (_saved)
			{
				_saved.RemoveAll(f => !_config.FileStorage.FileExistsRelativePath(f));
				foreach (var f in _saved)
					if (!onDisk.Contains(f))
						onDisk.Add(f);
			}
			onDisk.Sort(StringComparer.Ordinal);
			return onDisk;
		}

		public void Dispose()
		{
			// Stops the writer loop and flushes what is pending. The thread may still be sleeping
			// and ends after its current wait.
			_running = false;
			ForceSave();
		}
	}
}

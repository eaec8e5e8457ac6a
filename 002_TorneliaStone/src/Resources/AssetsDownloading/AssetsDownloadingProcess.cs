/*
 * Turns a list of asset entries into packs, downloads the packs in parallel through bulk
 * downloaders, and stores each entry as its pack arrives. The factory supplies the shared services
 * and the downloaded list CRC. Start queues every pack. Each download's completion enters
 * OnPackDone, which either requeues a failed pack or saves its entries and starts more. Queues and
 * counters are guarded by a lock on the process. Finish settles the outcome once, whether the run
 * ends by success, a failed save, exhausted retries or Abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Resources.AssetsDownloading.Internal;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	internal interface IAssetsDownloadingProcessFactory
	{
		AssetsDownloadingProcess Create(IList<AssetEntry> entries, AssetsDownloadingConfig config, PackDownloadingCallbacks callbacks);
	}

	internal class AssetsDownloadingProcessFactory : IAssetsDownloadingProcessFactory
	{
		private readonly IAssetsBulkDownloaderFactory _downloaders;
		private readonly AssetsSaver _saver;
		private readonly ISettingsProvider _settings;
		private readonly IAssetsListProcessor _list;

		[Inject]
		public AssetsDownloadingProcessFactory(IAssetsBulkDownloaderFactory downloaders, AssetsSaver saver,
			ISettingsProvider settings, IAssetsListProcessor list)
		{
			_downloaders = downloaders;
			_saver = saver;
			_settings = settings;
			_list = list;
		}

		public AssetsDownloadingProcess Create(IList<AssetEntry> entries, AssetsDownloadingConfig config, PackDownloadingCallbacks callbacks)
		{
			// Null config or callbacks become defaults. The list CRC is read now, so this is the
			// value stored if the run succeeds.
			return new AssetsDownloadingProcess(entries, config ?? new AssetsDownloadingConfig(), callbacks ?? new PackDownloadingCallbacks(),
				_downloaders, _saver, _settings, _list.DownloadedListCRC);
		}
	}

	/// <summary>
	/// One run of pack downloading. The entries are cut into packs in list order: a pack is
	/// closed before an entry that would take it over the memory budget. Up to
	/// MaxParallelDownloadingJobs packs are fetched at once; each fetched pack is stored at once.
	/// A pack that fails is tried again up to <see cref="PACK_RETRIES"/> times, then the run ends
	/// unsuccessful. When every pack is stored, the cached list and its CRC are written to the
	/// settings together and the run ends successful.
	/// </summary>
	internal class AssetsDownloadingProcess
	{
		public const int PACK_RETRIES = 3;

		private readonly AssetsDownloadingConfig _config;
		private readonly PackDownloadingCallbacks _callbacks;
		private readonly IAssetsBulkDownloaderFactory _downloaders;
		private readonly AssetsSaver _saver;
		private readonly ISettingsProvider _settings;
		private readonly string _listCrc;
		/// <summary>
		/// Packs waiting to start, each paired with how many of its attempts have already failed.
		/// </summary>
		private readonly Queue<KeyValuePair<List<AssetEntry>, int>> _waiting = new Queue<KeyValuePair<List<AssetEntry>, int>>();
		private readonly List<AssetsBulkDownloader> _running = new List<AssetsBulkDownloader>();
		private readonly int _totalEntries;
		private long _finishedBytes;
		private int _storedEntries;
		private bool _installationStarted;
		private bool _aborted;

		public List<List<AssetEntry>> Packs { get; }
		public long TotalBytes { get; }
		public bool IsFinished { get; private set; }
		public bool Succeeded { get; private set; }

		/// <summary>
		/// Called once with the result, on the thread that finished the last pack.
		/// </summary>
		public event Action<bool> Finished;

		public AssetsDownloadingProcess(IList<AssetEntry> entries, AssetsDownloadingConfig config, PackDownloadingCallbacks callbacks,
			IAssetsBulkDownloaderFactory downloaders, AssetsSaver saver, ISettingsProvider settings, string listCrc)
		{
			_config = config;
			_callbacks = callbacks;
			_downloaders = downloaders;
			_saver = saver;
			_settings = settings;
			_listCrc = listCrc;
			Packs = CutIntoPacks(entries, config.AssetsDownloadingMemoryBudget);
			TotalBytes = entries.Sum(e => (long)e.Size);
			_totalEntries = entries.Count;
		}

		/// <summary>
		/// Example with budget 100 and sizes 60, 50, 30, 200: first [60]; 60+50 exceeds the budget,
		/// so [50, 30]; 80+200 exceeds it, so [200]. An entry bigger than the budget still gets a
		/// pack of its own, because a pack is closed only when it already holds something. No
		/// entries give no packs.
		/// </summary>
		public static List<List<AssetEntry>> CutIntoPacks(IList<AssetEntry> entries, long budget)
		{
			var packs = new List<List<AssetEntry>>();
			List<AssetEntry> pack = null;
			long packBytes = 0;
			foreach (var entry in entries)
			{
				if (pack == null || (pack.Count > 0 && packBytes + entry.Size > budget))
				{
					pack = new List<AssetEntry>();
					packs.Add(pack);
					packBytes = 0;
				}
				pack.Add(entry);
				packBytes += entry.Size;
			}
			return packs;
		}

		public void Start()
		{
			lock (this)
			{
				foreach (var pack in Packs)
					_waiting.Enqueue(new KeyValuePair<List<AssetEntry>, int>(pack, 0));
			}
			// With no packs there is nothing to wait for, so the run succeeds at once.
			if (Packs.Count == 0)
				Finish(true);
			else
				StartWaiting();
		}

		public void Abort()
		{
			lock (this)
			{
				_aborted = true;
				// Clearing the queue stops new packs from starting. Downloads already running
				// still complete, but OnPackDone ignores them.
				_waiting.Clear();
			}
			Finish(false);
		}

		/// <summary>
		/// Bytes of finished packs plus those of packs being fetched.
		/// </summary>
		public long DownloadedBytes
		{
			get
			{
				lock (this)
					return _finishedBytes + _running.Sum(d => d.DownloadedBytes);
			}
		}

		private void StartWaiting()
		{
			while (true)
			{
				KeyValuePair<List<AssetEntry>, int> next;
				AssetsBulkDownloader downloader;
				lock (this)
				{
					// Stops when the run is over, the queue is empty or the parallel limit is
					// reached. A configured limit below 1 still allows one job.
					if (_aborted || IsFinished || _waiting.Count == 0 || _running.Count >= Math.Max(1, _config.MaxParallelDownloadingJobs))
						return;
					next = _waiting.Dequeue();
					downloader = _downloaders.Construct(new AssetsBulkDownloader.Parameters
					{
						AssetsToDownload = next.Key.AsReadOnly(),
						StaticBuffer = new StaticBufferRef(this, new StaticBuffer((int)Math.Max(1024, next.Key.Sum(e => (long)e.Size) + 1024))),
						Uri = _settings.Instance.AssetsDownloadURI.Get()
					});
					_running.Add(downloader);
				}

				var pack = next;
				// The download starts only after the lock is released, so the download work does
				// not run inside it.
				downloader.StartDownloading().OnComplete(f => OnPackDone(downloader, pack));
			}
		}

		private void OnPackDone(AssetsBulkDownloader downloader, KeyValuePair<List<AssetEntry>, int> pack)
		{
			lock (this)
			{
				_running.Remove(downloader);
				if (_aborted || IsFinished)
					return;
			}

			// A pack counts as failed if the downloader reports failure or returns a different
			// number of entries than were asked for.
			if (downloader.HasFailed || downloader.DownloadedEntries.Count != pack.Key.Count)
			{
				GLog.Info("Asset pack failed (attempt " + (pack.Value + 1) + "): ", downloader.DownloadingException);
				// pack.Value counts earlier failures. Failures at 0, 1 and 2 requeue the pack; a
				// failure at 3 (3+1 > 3) ends the run. So each pack gets one try plus three
				// retries.
				if (pack.Value + 1 > PACK_RETRIES)
				{
					Finish(false);
					return;
				}
				lock (this)
					_waiting.Enqueue(new KeyValuePair<List<AssetEntry>, int>(pack.Key, pack.Value + 1));
				StartWaiting();
				return;
			}

			// OnInstallationStarted fires once, before the first entry is saved.
			if (!_installationStarted)
			{
				_installationStarted = true;
				_callbacks.OnInstallationStarted?.Invoke();
			}

			foreach (var asset in downloader.DownloadedEntries)
			{
				// One failed save ends the whole run unsuccessfully.
				if (!_saver.Save(asset, downloader.Data, false))
				{
					Finish(false);
					return;
				}
				int stored;
				lock (this)
					stored = ++_storedEntries;
				// Example: 5 of 20 entries stored reports 0.25.
				_callbacks.OnInstallationProgress?.Invoke((float)stored / _totalEntries);
			}

			bool allDone;
			lock (this)
			{
				_finishedBytes += pack.Key.Sum(e => (long)e.Size);
				// Completion is judged by entries stored, not by packs. It is read under the lock
				// because packs finish on different threads.
				allDone = _storedEntries >= _totalEntries;
			}
			// An empty list reports full progress instead of dividing by zero.
			_callbacks.OnDownloadingProgress?.Invoke(TotalBytes == 0 ? 1f : (float)DownloadedBytes / TotalBytes);

			if (allDone)
				Finish(true);
			else
				StartWaiting();
		}

		private void Finish(bool success)
		{
			lock (this)
			{
				// Only the first caller sets the result. Later calls from other packs or from
				// Abort return here.
				if (IsFinished)
					return;
				IsFinished = true;
				Succeeded = success;
			}

			// Nothing is written for a failed run or an empty list.
			if (success && _totalEntries > 0)
			{
				// The list and its CRC describe the same content, so they are written together.
				var settings = _settings.Instance;
				settings.CachedAssetsListCRC.Set(_listCrc);
				settings.Store();
			}
			// Raised after the lock is released.
			Finished?.Invoke(success);
		}
	}
}

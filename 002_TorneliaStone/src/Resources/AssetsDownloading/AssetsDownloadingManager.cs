using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Utils;
using Tornelia.Stone.Resources.Internal;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	/// <summary>
	/// Fetches, before play, the assets of the list that should be on the device and are not.
	/// </summary>
	internal class AssetsDownloadingManager
	{
		private readonly IAssetsToDownloadGatherer _gatherer;
		private readonly IAssetsDownloadingProcessFactory _processes;
		private readonly IOldBundlesConverter _converter;
		private readonly IAssetsListProcessor _list;
		private readonly SessionConfig _session;
		private readonly List<Action<bool>> _onceDone = new List<Action<bool>>();
		private AssetsDownloadingProcess _process;
		private bool? _lastResult;

		/// <summary>
		/// Bytes of the assets still to fetch, known once the list is read (or packs start).
		/// </summary>
		public long TotalPacksToDownloadBytes { get; set; }

		public bool IsDownloading
		{
			get { return _process != null && !_process.IsFinished; }
		}

		[Inject]
		public AssetsDownloadingManager(IAssetsToDownloadGatherer gatherer, IAssetsDownloadingProcessFactory processes,
			IOldBundlesConverter converter, IAssetsListProcessor list, SessionConfig session)
		{
			_gatherer = gatherer;
			_processes = processes;
			_converter = converter;
			_list = list;
			_session = session;
		}

		public List<AssetEntry> GetEntriesToDownload(IEnumerable<AssetEntry> assets)
		{
			return _gatherer.Gather(assets);
		}

		public void DownloadAssetPacks(Action<int> onPacksCount, PackDownloadingCallbacks callbacks, Action<string> onError,
			AssetsDownloadingConfig config)
		{
			if (IsDownloading)
			{
				onError?.Invoke("Asset packs are already being downloaded");
				return;
			}
			if (!_list.HasDownloadedList)
			{
				onError?.Invoke("Assets list is not downloaded");
				onPacksCount?.Invoke(0);
				return;
			}

			var list = _list.GetList();
			_converter.Convert(list);
			var entries = GetEntriesToDownload(list);
			TotalPacksToDownloadBytes = entries.Sum(e => (long)e.Size);
			_session.DownloadingConfig = config ?? new AssetsDownloadingConfig();

			_lastResult = null;
			_process = _processes.Create(entries, _session.DownloadingConfig, callbacks);
			_process.Finished += OnProcessFinished;
			GLog.Info("Asset packs to download: " + _process.Packs.Count + " (" + TotalPacksToDownloadBytes + " bytes)");
			onPacksCount?.Invoke(_process.Packs.Count);
			_process.Start();
		}

		/// <summary>
		/// onDone gets the result of the current run when it ends, or at once when the last run
		/// has ended and no other runs.
		/// </summary>
		public void OnPacksDownloadedOnce(Action<bool> onDone)
		{
			bool? result;
			lock (_onceDone)
			{
				result = IsDownloading ? null : _lastResult;
				if (result == null)
				{
					_onceDone.Add(onDone);
					return;
				}
			}
			onDone?.Invoke(result.Value);
		}

		public void Abort()
		{
			_process?.Abort();
		}

		private void OnProcessFinished(bool success)
		{
			List<Action<bool>> toCall;
			lock (_onceDone)
			{
				_lastResult = success;
				toCall = new List<Action<bool>>(_onceDone);
				_onceDone.Clear();
			}
			GLog.Info("Asset packs downloading finished, success: " + success);
			foreach (var action in toCall)
				CallGuard.Invoke(action, success);
		}
	}
}

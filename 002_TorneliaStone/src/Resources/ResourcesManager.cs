using System;
using System.Text;
using Tornelia.Stone.Internal;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources.AssetsDownloading;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// The game's entry to its graphics: it builds the resource services (through
	/// <see cref="SharedObjects"/> and its container), downloads the assets list and the asset
	/// packs, and lends out loaded bundles through the bundle manager.
	/// </summary>
	public class ResourcesManager : IDisposable
	{
		/// <summary>
		/// A loader the game may put before the normal one (e.g. bundles shipped with the build).
		/// Returns false, or calls back with null, to fall back to storage and download.
		/// </summary>
		public delegate bool LoadAssetBundle(AssetBundleInfo info, Action<ResourceInfo> onLoaded, Action<float> onProgress);

		public class Config
		{
			/// <summary>
			/// Shows the message and reloads the game; used when the data no longer fit together
			/// (e.g. a graphics id missing from the list).
			/// </summary>
			public Action<string> OnShowAlertAndReload;
			public string GraphicsQualityName;
			public string PlatformName;
			public int MaxConcurrentDownloads = 4;
			public int MaxConcurrentPacksDownloads = 2;
			public ITimestampGenerator Timestamper;
			public LoadAssetBundle AlternativeBundleLoading;
			/// <summary>
			/// Asks the game to fetch the assets list (and its data) again; the argument is called
			/// when that is done.
			/// </summary>
			public Action<Action> RefreshAssetsList;
			public bool ProduceThreadedCallStacks;
		}

		/// <summary>
		/// Timing figures of png loading, gathered while <see cref="CollectData"/> is set.
		/// </summary>
		public class PngStatistics
		{
			public bool CollectData;
			public int Checks { get; private set; }
			public double CheckMs { get; private set; }
			public int Reads { get; private set; }
			public double ReadMs { get; private set; }
			public int ReadFrames { get; private set; }

			public void AddPngCheck(double ms)
			{
				lock (this)
				{
					Checks++;
					CheckMs += ms;
				}
			}

			public void AddReadTime(bool asyncRead, double ms, int frames)
			{
				lock (this)
				{
					Reads++;
					ReadMs += ms;
					ReadFrames += frames;
				}
			}
		}

		/// <summary>
		/// The container of the current resource services; rebuilt on every Recreate.
		/// </summary>
		public static IContainer Container { get; internal set; }

		public static bool LoggingEnabled;
		public static bool TextureLoadingEnabled = true;
		public static bool IsBundleLoadingPaused;
		public static bool ResetWaitTime;
		public static float MaxBundlePauseTime = 10f;
		public static int MaxConcurrentBundlesLoad;
		public static readonly PngStatistics PngStats = new PngStatistics();

		private static int _loadingAssetBundlesCount;

		public static bool CollectPngTimes
		{
			get { return PngStats.CollectData; }
			set { PngStats.CollectData = value; }
		}

		/// <summary>
		/// Bundles being turned from bytes into objects right now.
		/// </summary>
		public static int LoadingAssetBundlesCount
		{
			get { return _loadingAssetBundlesCount; }
		}

		public static void StartLoadingAssetBundle()
		{
			System.Threading.Interlocked.Increment(ref _loadingAssetBundlesCount);
		}

		public static void EndLoadingAssetBundle()
		{
			System.Threading.Interlocked.Decrement(ref _loadingAssetBundlesCount);
		}

		/// <summary>
		/// Logs the parts as one Info line while <see cref="LoggingEnabled"/>.
		/// </summary>
		public static void Log(params object[] parts)
		{
			if (!LoggingEnabled)
				return;
			var sb = new StringBuilder();
			foreach (var part in parts)
				sb.Append(part);
			GLog.Info(sb.ToString());
		}

		private readonly SharedObjects _shared = new SharedObjects();

		public event Action<Exception> OnRemoteError;
		public event Action<string> OnInternalError;
		public event Action<string> OnLocalError;

		public ResourcesManager(Config config)
		{
			using (FlowProfiler.Flows.GetInitProfiler().Region("resources manager"))
			{
				_shared.Config = config ?? new Config();
				_shared.Initialize();
				Recreate();
			}
		}

		/// <summary>
		/// Drops the current services (running downloads are cancelled) and builds new ones.
		/// </summary>
		public void Reload()
		{
			var host = _shared.HostURI;
			var platform = _shared.Platform;
			_shared.OnReload();
			Recreate();
			_shared.HostURI = host;
			_shared.Platform = platform;
		}

		private void Recreate()
		{
			_shared.Recreate(
				e => { GLog.Warning("Remote data error", e.Message); OnRemoteError?.Invoke(e); },
				message => { GLog.Warning("Resources internal error", message); OnInternalError?.Invoke(message); },
				message => { GLog.Warning("Resources local error", message); OnLocalError?.Invoke(message); });
		}

		/// <summary>
		/// Where relative download paths point (e.g. "http://127.0.0.1:8080/") and the platform's
		/// graphics name.
		/// </summary>
		public void Setup(string hostUri, string platformName)
		{
			_shared.HostURI = hostUri;
			_shared.Platform = platformName;
		}

		public string HostURI
		{
			get { return _shared.HostURI; }
		}

		public AssetBundleInfo GetAssetBundleInfo(int graphicsId)
		{
			return _shared.BundleManger?.GetAssetBundleInfo(graphicsId);
		}

		public void GetAssetBundle(int graphicsId, LoadAssetDelegate onLoad, Action<float> onProgress = null)
		{
			GetAssetBundle(GetAssetBundleInfo(graphicsId), onLoad, onProgress);
		}

		public void GetAssetBundle(AssetBundleInfo info, LoadAssetDelegate onLoad, Action<float> onProgress = null)
		{
			_shared.BundleManger.GetAssetBundle(info, onLoad, onProgress);
		}

		public bool HasCachedAssetBundle(AssetBundleInfo info)
		{
			return _shared.BundleManger != null && _shared.BundleManger.HasCachedAssetBundle(info);
		}

		public bool HasCachedAssetBundle(int graphicsId)
		{
			return _shared.BundleManger != null && _shared.BundleManger.HasCachedAssetBundle(graphicsId);
		}

		public int AssetsInUseCount()
		{
			return _shared.BundleManger?.AssetsInUseCount() ?? 0;
		}

		public event Action<float> TotalProgressDelegate
		{
			add { _shared.Tracker.TotalProgressDelegate += value; }
			remove { _shared.Tracker.TotalProgressDelegate -= value; }
		}

		public event Action<int> DownloadsLeftDelegate
		{
			add { _shared.Tracker.OnDownloadsLeft += value; }
			remove { _shared.Tracker.OnDownloadsLeft -= value; }
		}

		public event Action<HTTPResponseInfo> OnHTTPResponse
		{
			add { _shared.Remote.OnHTTPResponse += value; }
			remove { _shared.Remote.OnHTTPResponse -= value; }
		}

		public void StartMeasureProgress()
		{
			_shared.Tracker.StartMeasureProgress();
		}

		public void PauseDownload()
		{
			_shared.Remote.IsPaused = true;
		}

		/// <summary>
		/// Unpauses the remote data (queued requests start) and fills the free bundle slots.
		/// </summary>
		public void ResumeDownload()
		{
			_shared.Remote.IsPaused = false;
			_shared.BundleManger.ResumeDownload();
		}

		public bool IsDownloading()
		{
			return GetAllCount() > 0 || _shared.Remote.IsCurrentlyDownloading ||
			       (_shared.AssetsDownloadingManager != null && _shared.AssetsDownloadingManager.IsDownloading);
		}

		/// <summary>
		/// Bundles queued plus bundles being fetched.
		/// </summary>
		public int GetAllCount()
		{
			return _shared.BundleManger.GetAllCount();
		}

		public long TotalPacksToDownloadBytes
		{
			get { return _shared.AssetsDownloadingManager.TotalPacksToDownloadBytes; }
		}

		/// <summary>
		/// Fetches the assets list when none is held or the CRC changed; onDone(true) once a list
		/// is held, false when fetching failed.
		/// </summary>
		public void DownloadAssetsList(Action<bool> onDone, string newAssetsCRC, bool calculateAssetsSize = true)
		{
			var list = _shared.ListProcessor;
			if (list.HasDownloadedList && !list.IsAssetsUpdateRequired(newAssetsCRC))
			{
				onDone?.Invoke(true);
				return;
			}

			list.GotAssetsListOnceDelegate += onDone;
			list.DownloadAssetsList(newAssetsCRC, calculateAssetsSize);
		}

		/// <summary>
		/// Starts fetching the packs of every list entry that should be on the device and is
		/// not; onPacksCount gets the number of packs (0: nothing to fetch).
		/// </summary>
		public void DownloadAssetPacks(Action<int> onPacksCount, PackDownloadingCallbacks callbacks, Action<string> onError,
			AssetsDownloadingConfig config)
		{
			_shared.AssetsDownloadingManager.DownloadAssetPacks(onPacksCount, callbacks, onError, config);
		}

		public void OnAssetPacksDownloadedOnce(Action<bool> onDone)
		{
			_shared.AssetsDownloadingManager.OnPacksDownloadedOnce(onDone);
		}

		public void AbortDownloading()
		{
			_shared.AssetsDownloadingManager.Abort();
		}

		/// <summary>
		/// Unloads everything, deletes every stored bundle and forgets the cached list.
		/// </summary>
		/// <returns>true when the stored bundles were deleted.</returns>
		public bool CleanCache()
		{
			_shared.BundleManger.Reset();
			var settings = Utils.Settings.Instance;
			settings?.CachedAssetsList.Delete();
			settings?.CachedAssetsListCRC.Delete();
			return _shared.Storage.Clear();
		}

		/// <summary>
		/// Called once per frame: unloads the resources nobody holds.
		/// </summary>
		public void Tick()
		{
			_shared.BundleManger?.Tick();
		}

		public void OnApplicationQuit()
		{
			_shared.OnApplicationQuit();
		}

		public void Dispose()
		{
			_shared.Dispose();
		}
	}
}

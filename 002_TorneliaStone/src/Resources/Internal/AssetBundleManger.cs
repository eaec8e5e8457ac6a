/*
 * Loads asset bundles, or PNG textures when texture loading is enabled, by graphics id, and
 * reference-counts the loaded resources in _assetsInUse. GetAssetBundle either reuses an entry
 * already in use or queues an AssetBundleRef, merging requests for the same id. DownloadNextAsset
 * moves refs from the queue into the downloading list up to the concurrency limit and starts
 * LoadAssetBundle, which calls Acquire. Acquire gets the bundle from an alternative loader, from
 * local storage through ProcessData, or through a single-bundle download. Each ref's result goes
 * to every onLoad delegate it collected, and a failed result makes the wrapper built in
 * GetAssetBundle delete the stored file and request again. Tick later drops entries whose
 * TryUnload succeeds, and a null _shared after Dispose stops the load coroutines before they call
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using System.Threading;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Resources.AssetsDownloading;
using Tornelia.Stone.Resources.AssetsDownloading.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Time = Tornelia.Stone.Utils.Time;

namespace Tornelia.Stone.Resources.Internal
{
	internal class AssetBundleManger : IDisposable
	{
		public const int DEFAULT_BUNDLE_BUFFER_SIZE = 524288;
		/// <summary>
		/// GetAssetBundle gives up once tryCount reaches this value. With a limit of 10, attempts 0
		/// to 9 can run and a request carrying tryCount 10 only logs an error, without calling
		/// onLoad or onProgress.
		/// </summary>
		public const int BUNDLE_LOAD_MAX_TRIES = 10;
		/// <summary>
		/// When the attempt with exactly this tryCount fails, its retry is delayed by five seconds.
		/// Every other failed attempt retries immediately, so the delay happens at most once per
		/// request chain.
		/// </summary>
		public const int SINGLE_BUNDLE_DOWNLOAD_RETRIES = 5;

		/// <summary>
		/// A null value doubles as the disposed flag, so most members reach it through
		/// null-conditional access.
		/// </summary>
		private SharedObjects _shared;

		/// <summary>
		/// Refs still waiting to start. SetAssetBundleRef places refs whose file is already stored
		/// ahead of refs that are not, using EnqueueBefore.
		/// </summary>
		private readonly ConcurrentQueue<AssetBundleRef> _toLoadPriority = new ConcurrentQueue<AssetBundleRef>();
		/// <summary>
		/// Refs whose LoadAssetBundle coroutine is running. Its count is held under
		/// Config.MaxConcurrentDownloads, and its order is the index used by
		/// GetBundleDownloadProgress.
		/// </summary>
		private readonly List<AssetBundleRef> _downloadingBundleRef = new List<AssetBundleRef>();
		/// <summary>
		/// Keyed by graphics id. WaitingToLoadCount goes up once per consumer and down when that
		/// consumer's release action runs.
		/// </summary>
		private readonly Dictionary<int, ResourceInfo> _assetsInUse = new Dictionary<int, ResourceInfo>();

		/// <summary>
		/// Scratch list reused by Tick so that keys are removed only after enumeration of the
		/// dictionary has finished.
		/// </summary>
		private readonly List<int> _assetsToRemove = new List<int>();
		private readonly AssetsSaver _assetsSaver;
		private readonly SingleBundleDownloaderFactory _singleBundleDownloaderFactory;

		/// <summary>
		/// Number of loads that passed WaitBeforeLoad and have not yet called AssetLoadFinished. It
		/// only changes when MaxConcurrentBundlesLoad is above zero.
		/// </summary>
		private int _assetsLoadingCount;

		/// <summary>
		/// Returns a new list, so the caller can keep it while Tick or Reset change the dictionary.
		/// </summary>
		public List<ResourceInfo> GetAssetsInUse() =>
			new List<ResourceInfo>(_assetsInUse.Values);

		public int AssetsInUseCount() => _assetsInUse.Count;

		[Inject]
		public AssetBundleManger(
			SharedObjects shared,
			AssetsSaver assetsSaver,
			SingleBundleDownloaderFactory singleBundleDownloaderFactory)
		{
			_shared = shared;
			_singleBundleDownloaderFactory = singleBundleDownloaderFactory;
			_assetsSaver = assetsSaver;
		}

		/// <summary>
		/// Only clears _shared. Coroutines already running check IsDisposed after their load and
		/// end without calling back, and the other members stop at their null checks.
		/// </summary>
		public void Dispose()
		{
			_shared = null;
		}

		private bool IsDisposed()
		{
			return _shared == null;
		}

		/// <summary>
		/// Meant to be called repeatedly. Each entry whose TryUnload reports true is collected
		/// first and removed in a second pass.
		/// </summary>
		public void Tick()
		{
			_assetsToRemove.Clear();
			foreach (var kv in _assetsInUse.Each())
			{
				if (kv.Value.TryUnload())
				{
					_assetsToRemove.Add(kv.Key);
				}
			}

			for (int i = 0; i < _assetsToRemove.Count; i++)
			{
				_assetsInUse.Remove(_assetsToRemove[i]);
			}
		}

		public void GetAssetBundle(AssetBundleInfo info, LoadAssetDelegate onLoad, Action<float> onProgress = null,
			int tryCount = 0)
		{
			// A null info still reports full progress and calls onLoad with a null resource and a
			// no-op release, so the caller does not wait forever.
			if (info == null)
			{
				GLog.Error("AssetBundleInfo 'info' is null");
				onProgress?.Invoke(1);
				if (onLoad != null)
				{
					CallGuard.Invoke<ResourceInfo, Action>(onLoad.Invoke, null, () => { });
				}
				return;
			}

			int gid = info.GraphicsId;

			// Wraps the caller's onLoad. A loaded resource goes straight through. Anything else
			// clears the stale entry, deletes the stored file so it is fetched again, and
			// re-requests with a higher tryCount.
			LoadAssetDelegate tmpLoadAction = (resourceInfo, action) =>
			{
				// check loaded
				if (resourceInfo != null && resourceInfo.IsLoaded)
				{
					if (onLoad != null)
					{
						CallGuard.Invoke<ResourceInfo, Action>(onLoad.Invoke, resourceInfo, action);
					}
					return;
				}

				// unload and remove stored unloaded asset
				if (_assetsInUse.TryGetValue(gid, out ResourceInfo tmpResourceInfo) && tmpResourceInfo != null)
				{
					tmpResourceInfo.UnloadImmediate();
					_assetsInUse.Remove(gid);
				}

				// remove asset if it exists already and try to load it again
				string path = info.FileName;
				if (_shared?.Storage == null)
				{
					GLog.Info("Cannot remove bundle, shared objects are null");
				}
				else if (_shared.Storage.DeleteData(path))
				{
					GLog.Info("Broken asset bundle removed", " Path: ", path);
				}
				else
				{
					GLog.Info(_shared.Storage.HasData(path)
						? "Could not remove broken asset bundle: it does not exist"
						: "Could not remove broken asset bundle", " Path: " + path);
				}

				var retry = new Action(() =>
				{
					// The retry re-enters GetAssetBundle through the dispatcher instead of calling
					// it directly, so it runs after the failing callback has returned. Because
					// tryCount is captured, the next call receives tryCount + 1.
					Dispatcher.InvokeAsync(() =>
					{
						// limit how many times we try
						GetAssetBundle(info, onLoad, onProgress, ++tryCount);
					});
				});

				// The delayed path sleeps inside the Future.Process work item rather than in the
				// calling code.
				if (tryCount == SINGLE_BUNDLE_DOWNLOAD_RETRIES)
				{
					GLog.Info("Retrying to GetAssetBundle after 5 sec...");
					Future.Process(() =>
					{
						Thread.Sleep(5000);
						retry();
					});
				}
				else
				{
					retry();
				}
			};

			// limit how many times we try
			if (tryCount >= BUNDLE_LOAD_MAX_TRIES)
			{
				GLog.Error("Bundle loading failed after too many retries", " Graphics id: ", info.GraphicsId);
				return;
			}

			ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | DOWNLOAD ASSET BUNDLE: ", info.GraphicsId);

			AssetProfiler.Mark(info.GraphicsId, "Initial Request for bundle");

			// get from asset bundle if has already been loaded and is in used nothing further needs to be done
			if (_assetsInUse.TryGetValue(info.GraphicsId, out ResourceInfo resourceInfo))
			{
				onProgress?.Invoke(1);

				// increase wait count to enqueue multiple answers to one load request
				resourceInfo.WaitingToLoadCount += 1;

				tmpLoadAction(resourceInfo, () => { UnloadUsedAsset(gid); });

				_shared?.Tracker?.CalculateTotalAssetsProgress();

				ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | GOT ALREADY LOADED ASSET BUNDLE: ",
					info.GraphicsId);

				AssetProfiler.Mark(info.GraphicsId, "Asset already in use");
			}
			else
			{
				// download asset bundle and calculate download progress
				AssetProfiler.Mark(info.GraphicsId, "Adding asset do download queue. ID: " + info.GraphicsId);
				// If a ref for this id is already queued or downloading, the callbacks join it, so
				// one download serves every request for the id.
				AddAssetBundleToDownloadQueue(info, tmpLoadAction, onProgress);
			}
		}

		/// <summary>
		/// Id 0 yields null without a lookup. An id with no graphics data triggers Reset, which
		/// drops every queued and in-use asset, and asks the config to show an alert and reload.
		/// </summary>
		public AssetBundleInfo GetAssetBundleInfo(int id)
		{
			if (id == 0)
			{
				GLog.Info("trying to get asset bundle with id: ", id);
				return null;
			}

			var graphicsData = _shared?.ListProcessor?.GetGraphics(id);
			if (graphicsData == null)
			{
				GLog.Info("ListProcessor HasDownloadedList: " + _shared?.ListProcessor?.HasDownloadedList);
				GLog.Info("ListProcessor Count: " + _shared?.ListProcessor?.GetTotalCount());

				GLog.Error("no graphics in asset bundle downloader", "graphics id: ", id);
				if (_shared?.Config == null)
				{
					GLog.Error("_shared.Config is null and can't show alert because of it");
				}

				Reset();
				_shared?.Config?.OnShowAlertAndReload?.Invoke("missing graphic info " + id);
				return null;
			}

			return graphicsData.ToCurrentBundleInfo();
		}

		public int GetCurrentlyDownloadingCount()
		{
			return _downloadingBundleRef.Count;
		}

		public int TotalPriorityQueuedCount()
		{
			return _toLoadPriority.Count;
		}

		public int GetAllCount()
		{
			return GetCurrentlyDownloadingCount() + TotalPriorityQueuedCount();
		}

		/// <summary>
		/// An index outside the current downloading list yields 0 instead of throwing.
		/// </summary>
		public float GetBundleDownloadProgress(int index)
		{
			if (index < 0 || index >= _downloadingBundleRef.Count)
			{
				return 0;
			}

			return _downloadingBundleRef[index].DownloadProgress;
		}

		/// <summary>
		/// Starts downloads until DownloadNextAsset refuses, which happens when the concurrency
		/// limit is reached, remote loading is paused, the queue is empty, or shared objects are
		/// missing.
		/// </summary>
		public void ResumeDownload()
		{
			while (DownloadNextAsset())
			{
			}
		}

		/// <summary>
		/// Queued and downloading refs are dropped without calling their onLoad delegates.
		/// Coroutines already running still finish, and they call the delegates they captured.
		/// </summary>
		public void Reset()
		{
			_toLoadPriority.Clear();
			_shared?.Tracker?.ResetTotalProgress();
			_downloadingBundleRef.Clear();

			// unload old assets
			foreach (var kv in _assetsInUse.Each())
			{
				kv.Value?.UnloadImmediate();
			}

			_assetsInUse.Clear();
		}

		/// <summary>
		/// Goes through GetAssetBundleInfo, so an unknown id here also triggers Reset and the
		/// reload alert.
		/// </summary>
		public bool HasCachedAssetBundle(int id)
		{
			return HasCachedAssetBundle(GetAssetBundleInfo(id));
		}

		public bool HasCachedAssetBundle(AssetBundleInfo info)
		{
			return info != null && _shared != null && _shared.Storage != null && _shared.Storage.HasData(info.FileName);
		}

		/// <summary>
		/// PNG data begins with one byte followed by the ASCII letters "PNG", so the first four
		/// bytes, read as ASCII and lowercased, end in "png". Data shorter than four bytes, or
		/// texture loading being disabled, counts as not PNG.
		/// </summary>
		private static bool IsPngFile(byte[] data)
		{
			if (!ResourcesManager.TextureLoadingEnabled)
			{
				return false;
			}

			if (data == null || data.Length < 4)
			{
				return false;
			}

			byte[] bytes = {data[0], data[1], data[2], data[3]};
			string str = Encoding.ASCII.GetString(bytes);

			return !string.IsNullOrEmpty(str) && str.ToLower().EndsWith("png");
		}

		/// <summary>
		/// Reads only the first four bytes, with FileShare.ReadWrite so a file held open by a
		/// writer can still be opened. Any exception counts as not PNG, and a shorter read leaves
		/// zero bytes that fail the check.
		/// </summary>
		private static bool IsPngFile(string path)
		{
			if (!ResourcesManager.TextureLoadingEnabled)
			{
				return false;
			}

			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			var buffer = new byte[4];
			try
			{
				var sw = ResourcesManager.PngStats.CollectData ? Stopwatch.StartNew() : null;
				using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					f.Read(buffer, 0, 4);
				}

				if (sw != null)
				{
					sw.Stop();
					ResourcesManager.PngStats.AddPngCheck(sw.Elapsed.TotalMilliseconds);
				}
			}
			catch (Exception e)
			{
				GLog.Warning("checking asset data type failed", e.Message);
				return false;
			}

			return IsPngFile(buffer);
		}

		/// <summary>
		/// Picks the texture or bundle loader from the data's leading bytes and runs it as a
		/// coroutine. A null callback is reported as an internal error and nothing loads.
		/// </summary>
		private void ProcessData(byte[] data, Action<ResourceInfo> callback, int graphicID)
		{
			if (callback == null)
			{
				_shared?.OnInternalError?.Invoke("callback is null");
				return;
			}

			AssetProfiler.Mark(graphicID, "Assetbundle loaded from files");

			CoroutineRunner.Run(IsPngFile(data)
				? AsyncLoadTexture(null, data, callback, graphicID)
				: AsyncLoadFromMemory(data, callback, graphicID));
		}

		private void ProcessData(string path, Action<ResourceInfo> callback, int graphicId)
		{
			if (callback == null)
			{
				_shared?.OnInternalError?.Invoke("callback is null");
				return;
			}

			AssetProfiler.Mark(graphicId, "Assetbundle loaded from files");

			CoroutineRunner.Run(IsPngFile(path)
				? AsyncLoadTexture(path, null, callback, graphicId)
				: AsyncLoadFromFile(path, callback, graphicId));
		}

		/// <summary>
		/// First waits while bundle loading is paused, restarting the timer whenever ResetWaitTime
		/// is set. It gives up after MaxBundlePauseTime seconds. It then waits while
		/// _assetsLoadingCount exceeds MaxConcurrentBundlesLoad, and takes a slot.
		/// </summary>
		private IEnumerator WaitBeforeLoad()
		{
			var startWait = Time.SecondsSinceStartup;

			while (ResourcesManager.IsBundleLoadingPaused)
			{
				if (ResourcesManager.ResetWaitTime)
				{
					startWait = Time.SecondsSinceStartup;
				}

				var dt = Time.SecondsSinceStartup - startWait;
				if (dt > ResourcesManager.MaxBundlePauseTime)
				{
					GLog.StatWithoutLogs("waiting too long for clean...", "wait time: ", dt);
					break;
				}

				yield return null;
			}

			// A slot taken here has to be returned by AssetLoadFinished on every exit of the
			// calling coroutine, or later loads keep waiting.
			if (ResourcesManager.MaxConcurrentBundlesLoad > 0)
			{
				while (_assetsLoadingCount > ResourcesManager.MaxConcurrentBundlesLoad)
				{
					yield return null;
				}

				_assetsLoadingCount++;
			}
		}

		private void AssetLoadFinished()
		{
			if (ResourcesManager.MaxConcurrentBundlesLoad > 0)
			{
				_assetsLoadingCount--;
			}
		}

		/// <summary>
		/// Decodes the PNG with LoadImage within a single frame, with markNonReadable set so the
		/// CPU copy is released. Bytes from memory are used when path is empty, otherwise the file
		/// is read. With stats on, both the time and the frames that passed are recorded.
		/// </summary>
		private IEnumerator AsyncLoadTexture(string path, byte[] data, Action<ResourceInfo> callback, int graphicId)
		{
			yield return WaitBeforeLoad();

			ResourcesManager.StartLoadingAssetBundle();

			// load texture
			Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);

			Stopwatch sw = null;
			int frame = 0;
			if (ResourcesManager.PngStats.CollectData)
			{
				sw = Stopwatch.StartNew();
				frame = UnityEngine.Time.frameCount;
			}

			bool asyncRead;

			if (string.IsNullOrEmpty(path))
			{
				asyncRead = false;
				tex.LoadImage(data, true);
			}
			else
			{
				asyncRead = true;
				tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				tex.LoadImage(FileStorage.Default.LoadFile(path, false, false), true);
			}

			if (ResourcesManager.PngStats.CollectData && sw != null)
			{
				sw.Stop();
				ResourcesManager.PngStats.AddReadTime(asyncRead, sw.Elapsed.TotalMilliseconds,
					UnityEngine.Time.frameCount - frame);
			}

			ResourcesManager.EndLoadingAssetBundle();

			// After Dispose the slot is released but the callback is never called.
			if (IsDisposed())
			{
				AssetLoadFinished();
				yield break;
			}

			try
			{
				AssetProfiler.Mark(graphicId, "Texture created from file");
				callback(new ResourceInfo(graphicId, tex));
			}
			catch (Exception e)
			{
				AssetProfiler.Mark(graphicId, "Caught error when creating");
				callback(null);
				GLog.Info(e.Message);
				_shared?.OnInternalError?.Invoke("Caught error when creating asset from file");
			}
			finally
			{
				AssetLoadFinished();
			}
		}

		/// <summary>
		/// Starts Unity's asynchronous bundle load and polls isDone once per frame.
		/// </summary>
		private IEnumerator AsyncLoadFromFile(string path, Action<ResourceInfo> callback, int graphicId)
		{
			yield return WaitBeforeLoad();

			ResourcesManager.StartLoadingAssetBundle();

			var req = AssetBundle.LoadFromFileAsync(path);
			if (req == null)
			{
				callback(null);
				_shared?.OnInternalError?.Invoke("Caught error when creating asset from file");
				ResourcesManager.EndLoadingAssetBundle();
				yield break;
			}

			while (!req.isDone)
			{
				yield return null;
			}

			ResourcesManager.EndLoadingAssetBundle();

			if (IsDisposed())
			{
				AssetLoadFinished();
				yield break;
			}

			// A file that does not load as a bundle is deleted so that the retry downloads it
			// again. callback(null) is what leads LoadAssetBundle to the failure path.
			if (req.assetBundle == null)
			{
				GLog.Info("Loading asset bundle from file failed!", " Path '", path, "' ID: ", graphicId);

				if (_shared?.Storage == null)
				{
					AssetLoadFinished();
					callback(null);
					yield break;
				}

				try
				{
					if (!_shared.Storage.DeleteDataFullPath(path))
					{
						GLog.Warning("Could not remove bundle", " ", path);
					}
				}
				catch (Exception e)
				{
					GLog.Warning("Could not remove bundle", path, " exception:\n", e.ToString());
				}
				finally
				{
					AssetLoadFinished();
				}

				_shared?.OnInternalError?.Invoke("Unknown error when loading bundle from file. Removing file.");
				callback(null);
				yield break;
			}

			try
			{
				AssetProfiler.Mark(graphicId, "AssetBundle created from file");
				callback(new ResourceInfo(graphicId, req.assetBundle));
			}
			catch (Exception e)
			{
				AssetProfiler.Mark(graphicId, "Caught error when creating");
				callback(null);
				GLog.Info(e.Message);
				_shared?.OnInternalError?.Invoke("Caught error when creating asset from file");
			}
			finally
			{
				AssetLoadFinished();
			}
		}

		/// <summary>
		/// Loads from downloaded bytes. The result, including a null assetBundle, is wrapped in a
		/// ResourceInfo and handed to the callback.
		/// </summary>
		private IEnumerator AsyncLoadFromMemory(byte[] data, Action<ResourceInfo> callback, int graphicId)
		{
			yield return WaitBeforeLoad();

			ResourcesManager.StartLoadingAssetBundle();

			var req = AssetBundle.LoadFromMemoryAsync(data);
			while (!req.isDone)
			{
				yield return null;
			}

			ResourcesManager.EndLoadingAssetBundle();

			try
			{
				AssetProfiler.Mark(graphicId, "AssetBundle created from bytes[]");
				callback(new ResourceInfo(graphicId, req.assetBundle));
			}
			catch (Exception e)
			{
				AssetProfiler.Mark(graphicId, "Caught error when creating");
				callback(null);
				GLog.Info(e.Message);
				_shared?.OnInternalError?.Invoke("Caught error when creating asset from memory");
			}
			finally
			{
				AssetLoadFinished();
			}
		}

		/// <summary>
		/// The first registration stores the resource. Later ones only add to the existing entry's
		/// WaitingToLoadCount.
		/// </summary>
		private void AddUsedAsset(ResourceInfo resource)
		{
			if (resource == null)
			{
				return;
			}

			if (!_assetsInUse.TryGetValue(resource.GraphicsID, out ResourceInfo result) || result == null)
			{
				_assetsInUse[resource.GraphicsID] = resource;
			}
			else
			{
				result.WaitingToLoadCount += 1;
			}
		}

		/// <summary>
		/// Only lowers the count. The real unload happens later, when Tick finds that TryUnload
		/// succeeds. A null entry is simply removed.
		/// </summary>
		private void UnloadUsedAsset(int graphicsId)
		{
			if (!_assetsInUse.TryGetValue(graphicsId, out ResourceInfo resource))
			{
				return;
			}

			if (resource == null)
			{
				_assetsInUse.Remove(graphicsId);
				return;
			}

			resource.WaitingToLoadCount -= 1;
		}

		private void AddAssetBundleToDownloadQueue(
			AssetBundleInfo info, LoadAssetDelegate onLoad, Action<float> onProgress)
		{
			AssetProfiler.Mark(info.GraphicsId, "Setting Assetbundle reference");
			SetAssetBundleRef(_toLoadPriority, info, onLoad, onProgress, _downloadingBundleRef);
			DownloadNextAsset();
		}

		/*
			LOADING STEPS

			First ask the game side if it has a bundle loaded

			1. check in memory to see if it has already been loaded if so return it
			2. check in cache to see if it has been loaded already
			3. load the file and save it to the cache
		*/
		private bool Acquire(AssetBundleInfo assetBundle, Action<ResourceInfo> callback, Action<float> progress = null,
			bool skipLocal = false)
		{
			// A false result tells LoadAssetBundle not to wait for the callback.
			if (assetBundle == null)
			{
				_shared?.OnInternalError("'assetBundle' parameter cannot be null or empty!");
				return false;
			}

			if (callback == null)
			{
				_shared?.OnInternalError("callback is null");
				return false;
			}

			// this bundle really needs to be left in on our side and managed one one location
			// we ask the SDK to check if the bundle is loaded if not it will load the bundle
			// unload the bundle, our bundle manager is responsible for managing the bundle

			// if something is wrong cancel loading and fall back to normal loading

			if (_shared?.Config == null || _shared.Storage == null)
			{
				callback(null);
				return false;
			}

			// The alternative loader is tried first. If it returns false or reports a null
			// resource, fail calls Acquire again with skipLocal set, which goes to storage or
			// download.
			if (_shared?.Config?.AlternativeBundleLoading != null && !skipLocal)
			{
				Func<bool> fail = () =>
				{
					if (ResourcesManager.LoggingEnabled)
					{
						GLog.Warning("Could not load bundle from alternative loading, fallback to normal loading...");
					}

					return Acquire(assetBundle, callback, progress, true);
				};

				Action<ResourceInfo> onAlternativeLoaded = x =>
				{
					if (x == null)
					{
						// fallback, slightly error prone because we could have unloaded the bundle already
						fail();
						return;
					}

					ResourcesManager.Log("Loaded from local!");
					callback(x);
				};

				return _shared?.Config != null && _shared.Config.AlternativeBundleLoading(assetBundle, onAlternativeLoaded, progress) ||
				       fail();
			}

			if (skipLocal)
			{
				ResourcesManager.Log("Skipping local loading...");
			}

			var path = assetBundle.FileName;
			// A stored file is processed by path through _shared.BundleManger; otherwise the
			// bundle is downloaded.
			if (_shared.Storage.HasData(path))
			{
				// just process existing bundle
				_shared.BundleManger.ProcessData(_shared.Storage.GetAbsoluteFilePath(path), callback,
					assetBundle.GraphicsId);
			}
			else
			{
				DownloadSingleBundle(assetBundle, callback);
			}

			return true;
		}

		/// <summary>
		/// The downloaded bytes are saved through AssetsSaver and then loaded from memory, not from
		/// the saved file.
		/// </summary>
		private void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<ResourceInfo> callback)
		{
			_singleBundleDownloaderFactory.Get()
				.DownloadSingleBundle(assetBundle, (asset, data) =>
				{
					ResourcesManager.Log("Single bundle downloaded, ID: " + assetBundle.GraphicsId);
					_assetsSaver.Save(asset, data);
					_shared?.BundleManger.ProcessData(data, callback, assetBundle.GraphicsId);
				});
		}

		/// <summary>
		/// Waits frame by frame until Acquire's callback sets isDone, forwarding progress along the
		/// way. On success it hands the resource to every onLoad. On failure it passes the null or
		/// unloaded resource to them, which starts the retry in GetAssetBundle's wrapper. Either
		/// way it then starts the next download in the freed slot.
		/// </summary>
		private IEnumerator LoadAssetBundle(AssetBundleRef bundleRef)
		{
			var info = bundleRef.Info;
			var onProgress = bundleRef.OnProgress;
			var onLoad = bundleRef.OnLoad;
			bool isDone = false;
			ResourceInfo resource = null;

			ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | LOAD ASSET BUNDLE: ", bundleRef.Info.GraphicsId,
				"; FROM CACHE: ", bundleRef.IsCached);

			AssetProfiler.Mark(bundleRef.Info.GraphicsId,
				"Load Asset Bundle started from : " + (bundleRef.IsCached ? "cache" : "www"));

			// get bundle
			if (Acquire(bundleRef.Info, (asset) =>
			{
				resource = asset;
				isDone = true;
			}, percentage => { bundleRef.DownloadProgress = percentage; }))
			{
				if (_shared?.Tracker == null)
				{
					yield break;
				}

				// Per-frame progress is only computed when some listener exists; otherwise the
				// loop just waits.
				if (onProgress != null || _shared.Tracker.HasProgressDelegate())
				{
					while (!isDone)
					{
						if (onProgress != null)
						{
							for (int i = 0, c = onProgress.Count; i < c; i++)
							{
								onProgress[i]?.Invoke(bundleRef.DownloadProgress);
							}
						}

						_shared?.Tracker?.CalculateTotalAssetsProgress();

						yield return null;
					}
				}
				else
				{
					while (!isDone)
					{
						yield return null;
					}
				}

				bundleRef.DownloadProgress = 1;
				_shared?.Tracker?.CalculateTotalAssetsProgress();
			}

			if (resource != null && resource.IsLoaded)
			{
				ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | GOT ASSET BUNDLE: ", info.GraphicsId);
				AssetProfiler.Mark(info?.GraphicsId ?? 0, "Executing on load action");

				_downloadingBundleRef.Remove(bundleRef);
				ExecuteOnLoadAction(resource, onLoad);
				DownloadNextAsset();
			}
			else
			{
				ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | COULD NOT GET ASSET BUNDLE: ", info.GraphicsId);
				AssetProfiler.Mark(info?.GraphicsId ?? 0, "retrying download");

				// On failure the queued onLoad delegates get the failed resource, so the retry inside
				// them runs from here.
				_downloadingBundleRef.Remove(bundleRef);
				for (int i = 0; i < onLoad.Count; i++)
				{
					onLoad[i]?.Invoke(resource, () => { });
				}
				DownloadNextAsset();
			}
		}

		/// <summary>
		/// Starts at most one ref per call and returns true only when one was started.
		/// </summary>
		private bool DownloadNextAsset()
		{
			// during scene reloading only from FL instance
			// it can happen that some of this objects are uninitialised
			if (_shared?.Config == null
			    || _shared?.Remote == null
			    || _downloadingBundleRef == null
			    || _shared.Remote == null
			    || _toLoadPriority == null
			    || _downloadingBundleRef == null
			    || _shared.Tracker == null
			    || _shared.HasApplicationExited)
			{
				GLog.Info(
					"Could not download next asset: some critical object is null. Is the game reloading?");
				return false;
			}

			// limitation
			if (_downloadingBundleRef.Count >= _shared.Config.MaxConcurrentDownloads || _shared.Remote.IsPaused)
			{
				// The ref stays queued and is picked up by a later call, made when a running
				// LoadAssetBundle finishes or through ResumeDownload.
				return false;
			}

			_shared.Tracker.CalculateTotalAssetsProgress();

			if (_toLoadPriority.Count <= 0)
			{
				return false;
			}

			AssetBundleRef bundleRef = null;

			if (_toLoadPriority.Count > 0)
			{
				bundleRef = _toLoadPriority.Dequeue();
			}

			if (bundleRef == null)
			{
				return false;
			}

			_downloadingBundleRef.Add(bundleRef);
			CoroutineRunner.Run(LoadAssetBundle(bundleRef));
			return true;
		}

		/*
			checks if the asset has already been added to the list
			if it hasn't but it has already been cached moves it to the front of the queue

		*/
		private void SetAssetBundleRef(ConcurrentQueue<AssetBundleRef> queue, AssetBundleInfo info, LoadAssetDelegate onLoad, Action<float> onProgress,
			List<AssetBundleRef> currentBundleRef)
		{
			// Looks for a ref with the same graphics id among running downloads first, then among
			// queued ones. A new ref is created only when neither has one.
			AssetBundleRef reference = null;

			for (int i = 0; i < currentBundleRef.Count; i++)
			{
				if (currentBundleRef[i].Info.GraphicsId == info.GraphicsId)
				{
					reference = currentBundleRef[i];
					break;
				}
			}

			if (reference == null)
			{
				foreach (var r in queue)
				{
					if (r.Info.GraphicsId == info.GraphicsId)
					{
						reference = r;
						break;
					}
				}
			}

			// create a new ref
			if (reference == null)
			{
				reference = new AssetBundleRef(info);
				if (HasCachedAssetBundle(info))
				{
					// rearrange the cached bundles to the front
					reference.IsCached = true;
					queue.EnqueueBefore(reference, (other) => { return !other.IsCached; });
				}
				else
				{
					queue.Enqueue(reference);
				}
			}

			// Delegates are appended even to a ref that is already running, so they receive its
			// result when it completes.
			if (onLoad != null)
			{
				reference.OnLoad.Add(onLoad);
			}

			if (onProgress != null)
			{
				reference.OnProgress.Add(onProgress);
			}

			AssetProfiler.Mark(info.GraphicsId, "Assetbundle reference set");
		}

		/// <summary>
		/// All counts are added before any delegate runs, so a delegate that releases at once
		/// cannot lower the count while later consumers are still uncounted. Each release action
		/// captures the id.
		/// </summary>
		private void ExecuteOnLoadAction(ResourceInfo resource, IList<LoadAssetDelegate> onLoad)
		{
			for (int i = 0; i < onLoad.Count; i++)
			{
				if (onLoad[i] != null)
				{
					AddUsedAsset(resource);
				}
			}

			for (int i = 0; i < onLoad.Count; i++)
			{
				if (onLoad[i] != null)
				{
					int id = resource.GraphicsID;
					onLoad[i](resource, () => UnloadUsedAsset(id));
				}
			}
		}

		/// <summary>
		/// One per graphics id in flight. DownloadProgress is written by Acquire's progress
		/// callback and read by GetBundleDownloadProgress and LoadAssetBundle.
		/// </summary>
		private class AssetBundleRef
		{
			public readonly AssetBundleInfo Info;
			public readonly List<LoadAssetDelegate> OnLoad;
			public readonly List<Action<float>> OnProgress;
			public bool IsCached;
			public float DownloadProgress;

			public AssetBundleRef(AssetBundleInfo bundleInfo)
			{
				Info = bundleInfo;
				OnLoad = new List<LoadAssetDelegate>();
				OnProgress = new List<Action<float>>();
			}
		}
	}
}

/*
 * Fetches the assets list from the host, stores its entries by graphic id, and reports the outcome
 * once to a one-shot callback. CheckForUpdates compares CRCs, installs a wrapper as
 * GotAssetsListOnceDelegate and calls DownloadAssetsList. That method guards against overlapping
 * downloads with _isDownloading and prefixes HostURI onto the configured path.
 * DownloadAssetPackAssetsList then asks AssetsListDownloader for the entries and retries on a null
 * result. A received list is rebuilt into the map through Future.Process, after which the CRC is
 * recorded, the callback fires and HasDownloadedList is published.
 */
using System;
using System.Linq;
using Tornelia.Stone.Resources.AssetsDownloading;
using Tornelia.Stone.Resources.AssetsDownloading.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using Zenject;
using AssetEntry = Tornelia.Stone.Resources.AssetsDownloading.AssetEntry;

namespace Tornelia.Stone.Resources.Internal
{
    internal class AssetsListProcessor : IAssetsListProcessor
    {
        /// <summary>
        /// retyCount starts at 0 and a call is refused only once it exceeds this value, so one
        /// download makes at most 11 attempts: the first plus 10 retries.
        /// </summary>
        public const int LIST_DOWNLOAD_RETRY_LIMIT = 10;

        /// <summary>
        /// Set to true only in the completion callback of a successfully processed list, and never
        /// set back to false here.
        /// </summary>
        public bool HasDownloadedList { get; private set; }
        public string DownloadedListCRC { get; private set; }
        /// <summary>
        /// Set by the wrapper that CheckForUpdates installs whenever that wrapper runs, including
        /// when it reports false.
        /// </summary>
        public bool WasListUpdated { get; private set; }

        /// <summary>
        /// One-shot: TriggerGotAssetsListOnce clears it right after invoking it.
        /// </summary>
        public event Action<bool> GotAssetsListOnceDelegate;

        private SharedObjects _shared;
        private readonly Settings _settings;
        private readonly AssetsListDownloader _listDownloader;
        private bool _isDownloading;
        /// <summary>
        /// CRC of the list currently in flight; it is copied into DownloadedListCRC only after the
        /// list has been processed.
        /// </summary>
        private string _downloadingAssetsCRC;
        /// <summary>
        /// Keyed by AssetEntry.GraphicId; when the list repeats an id, the later entry replaces the
        /// earlier one.
        /// </summary>
        private readonly ConcurrentDictionary<int, AssetEntry> _graphics = new ConcurrentDictionary<int, AssetEntry>();

        [Inject]
        public AssetsListProcessor(SharedObjects shared, Settings settings, AssetsListDownloader listDownloader)
        {
            _shared = shared;
            _settings = settings;
            _listDownloader = listDownloader;
        }

        public void Dispose()
        {
            _shared = null;
            GotAssetsListOnceDelegate = null;
        }

        public void DownloadAssetsList(string newAssetsCRC, bool calculateAssetsSize)
        {
            // A second request while one is in flight is dropped without firing the one-shot
            // delegate; the running download fires it later.
            if (_isDownloading)
            {
                GLog.Info("Already downloading assets list!");
                return;
            }

            var uri = _settings.AssetsListURI.Get();
            // An empty URI reports an internal error and leaves _isDownloading false, and the
            // pending one-shot delegate stays unfired.
            if (string.IsNullOrEmpty(uri))
            {
                _shared.OnInternalError?.Invoke("Assets list URI is empty");
                return;
            }

            ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | DOWNLOAD ASSETS LIST: ", uri);

            _isDownloading = true;
            _downloadingAssetsCRC = newAssetsCRC;

            try
            {
                // True only means the request was issued. The result arrives asynchronously, so
                // _isDownloading stays set until the downloader callback clears it.
                if (DownloadAssetsListInternal(uri, _downloadingAssetsCRC, calculateAssetsSize))
                    return;

                GLog.Info("DownloadAssetsList failed. DownloadAssetsList returned false");
                _isDownloading = false;
                TriggerGotAssetsListOnce(false);
            }
            catch (Exception e)
            {
                // On an exception the flag is cleared but the one-shot delegate is neither invoked
                // nor removed.
                _isDownloading = false;
                GLog.Error("Error while downloading assets list", "Exception " + e);
            }
        }

        public int GetTotalCount()
        {
            return _graphics.Count;
        }

        public AssetEntry GetGraphics(int id)
        {
            // Returns null (the default value) when no entry has this id.
            _graphics.TryGetValue(id, out var entry);
            return entry;
        }

        private void TriggerGotAssetsListOnce(bool success)
        {
            GLog.Info("TriggerGotAssetsListOnce success: " + success);

            if (GotAssetsListOnceDelegate == null) return;

            // The delegate is cleared after the call, so a new delegate assigned from inside the
            // handler is discarded.
            GotAssetsListOnceDelegate(success);
            GotAssetsListOnceDelegate = null;
        }

        private void ProcessAssetsList(AssetEntry[] assets, bool calculateAssetsSize)
        {
            ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | GOT ASSETS LIST: ", assets.Length);

            ClearGraphicsList();
            _graphics.Clear();
            for (int i = 0, assetsLength = assets.Length; i < assetsLength; i++)
            {
                AssetEntry asset = assets[i];
                // Later entries overwrite earlier ones that share a GraphicId.
                _graphics[asset.GraphicId] = asset;
            }

            if (calculateAssetsSize)
            {
                var entriesToDownload = _shared.AssetsDownloadingManager.GetEntriesToDownload(assets);
                // The total is the sum of Size over the entries the downloading manager selects
                // from this list, not over the whole list.
                _shared.AssetsDownloadingManager.TotalPacksToDownloadBytes = entriesToDownload.Sum(x => x.Size);
            }
        }

        private void ClearGraphicsList()
        {
            ResourcesManager.Log("=== ASSET BUNDLE DOWNLOADER | CLEAR GRAPHICS LIST");
            _graphics.Clear();
        }

        private bool DownloadAssetsListInternal(string uri, string newAssetsCRC, bool calculateAssetsSize)
        {
            if (string.IsNullOrEmpty(uri))
            {
                _shared.OnInternalError?.Invoke("`uri` parameter cannot be null or empty!");
                return false;
            }

            // HostURI and uri are joined with no separator, so any slash between them must already
            // be part of one of the strings.
            return DownloadAssetPackAssetsList($"{_shared.HostURI}{uri}", newAssetsCRC, calculateAssetsSize);
        }

        private bool DownloadAssetPackAssetsList(string uri, string newAssetsCRC, bool calculateAssetsSize, int retyCount = 0)
        {
            if (retyCount > LIST_DOWNLOAD_RETRY_LIMIT)
            {
                _shared.OnInternalError.Invoke("DownloadAssetPackAssetsList failed after too many retries");
                return false;
            }
            
            if (retyCount > 0)
            {
                GLog.Info("Retrying DownloadAssetPackAssetsList... Retry #" + retyCount);
            }

            // Returns false without retrying. On the first attempt this makes DownloadAssetsList
            // end the attempt; inside a retry it ends the attempt from the callback.
            if (_shared?.Remote == null)
            {
                GLog.Info("_shared Remote is null");
                return false;
            }

            _listDownloader.DownloadAssetsList(entries =>
            {
                // A null entries array marks a failed download. The retry runs from inside the
                // downloader callback with an incremented count, and the attempt ends only when
                // that retry cannot be issued.
                if (entries == null)
                {
                    GLog.Info("Assets list downloading failed, retrying");
                    if (!DownloadAssetPackAssetsList(uri, newAssetsCRC, calculateAssetsSize, ++retyCount))
                    {
                        _isDownloading = false;
                        TriggerGotAssetsListOnce(false);
                    }
                    return;
                }

                Future.Process<int>(() => ProcessAssetsList(entries, calculateAssetsSize), result =>
                {
                    _isDownloading = false;

                    GLog.Info("Downloaded new AssetsListCRC: " + _downloadingAssetsCRC + " (old CRC: " + DownloadedListCRC + ")");

                    // The CRC is recorded and the callback fired before HasDownloadedList is set.
                    // The barriers on both sides of that write keep other threads from seeing the
                    // flag as true ahead of those earlier writes.
                    DownloadedListCRC = _downloadingAssetsCRC;
                    TriggerGotAssetsListOnce(true);
                    System.Threading.Thread.MemoryBarrier();
                    HasDownloadedList = true;
                    System.Threading.Thread.MemoryBarrier();
                });
            }, uri, newAssetsCRC);

            // The request has been handed to the downloader; success or failure is reported later
            // through TriggerGotAssetsListOnce.
            return true;
        }

        public AssetEntry[] GetList()
        {
            return _graphics?.Values;
        }

        public void CheckForUpdates(Action<bool> triggerOnce, string newAssetsCRC, bool forced, bool calculateAssetsSize)
        {
            // Both early exits report false straight to the caller's callback and leave
            // GotAssetsListOnceDelegate untouched.
            if (_isDownloading)
            {
                GLog.Info("Cannot check for assets list updates: already downloading");
                triggerOnce(false);
                return;
            }

            // IsAssetsUpdateRequired returns false while no list has been downloaded. The very
            // first download therefore goes ahead only when forced is true.
            if (!IsAssetsUpdateRequired(newAssetsCRC) && !forced)
            {
                triggerOnce(false);
                return;
            }

            // Replaces any delegate that was still pending.
            GotAssetsListOnceDelegate = x =>
            {
                WasListUpdated = true;
                triggerOnce(x);
            };

            DownloadAssetsList(newAssetsCRC, calculateAssetsSize);
        }

        public bool IsAssetsUpdateRequired(string newAssetsCRC)
        {
            // An empty stored CRC means no list has been recorded yet, so a CRC comparison is not
            // made.
            if (string.IsNullOrEmpty(DownloadedListCRC))
            {
                GLog.Info("Downloaded assets list crc is empty, skipping updating assets.");
                return false;
            }

            // Ordinal, case-sensitive string comparison. A stored "A1" against a new "a1" counts
            // as an update, and a null new CRC against a stored one also counts as an update.
            bool isUpdatedRequired = newAssetsCRC != DownloadedListCRC;

            if (isUpdatedRequired)
            {
                GLog.Info($"Assets list update is required. DownloadedListCRC: '{DownloadedListCRC}' NewCRC: '{newAssetsCRC}'");
            }

            return isUpdatedRequired;
        }
    }
}

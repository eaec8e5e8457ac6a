/*
 * Downloads one asset bundle by wrapping its single graphics entry in a bulk download request,
 * then hands the downloaded entry and its bytes to the caller from a main-thread completion
 * handler. A failed or empty download schedules another attempt. That attempt waits one second
 * inside Future.Process, then posts a fresh call with the retry count raised through
 * Dispatcher.InvokeAsync. Once the count passes the limit, the shared objects get an internal
 * error and the callback is not called. Each attempt builds its own buffer and downloader, so
 * attempts share only the captured bundle, callback and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using ResourcesManager = Tornelia.Stone.Resources.ResourcesManager;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading.Internal
{
    public class BulkSingleBundleDownloader : ISingleBundleDownloader
    {
        private readonly ISharedObjects _shared;
        private readonly ISettingsProvider _settings;
        private readonly IAssetsListProcessor _listProcessor;
        private readonly IAssetsBulkDownloaderFactory _assetsBulkDownloaderFactory;
        private readonly ICoroutineRunner _coroutineRunner;

        [Inject]
        internal BulkSingleBundleDownloader(
            ISharedObjects shared,
            ISettingsProvider settings,
            IAssetsListProcessor listProcessor,
            IAssetsBulkDownloaderFactory assetsBulkDownloaderFactory,
            ICoroutineRunner coroutineRunner)
        {
            _shared = shared;
            _settings = settings;
            _listProcessor = listProcessor;
            _assetsBulkDownloaderFactory = assetsBulkDownloaderFactory;
            _coroutineRunner = coroutineRunner;
        }

        public void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback)
        {
            DownloadSingleBundle(assetBundle, callback, 0);
        }

        private void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback, int retryCount)
        {
            if (assetBundle == null)
                throw new ArgumentNullException("assetBundle");

            // The count starts at 0 and is checked before each attempt, so a limit of N allows N +
            // 1 tries. For example, a limit of 3 runs attempts 0 to 3, and the call carrying 4
            // stops here.
            if (retryCount > AssetBundleManger.SINGLE_BUNDLE_DOWNLOAD_RETRIES)
            {
                GLog.Info("Failed bundle: " + assetBundle.GraphicsId + " Retry count: " + retryCount);
                _shared?.OnInternalError("Could not download single bundle after some retries");
                return;
            }

            // A new buffer of the default bundle size is made per attempt, and the callback
            // receives ToExactBuffer of it rather than the whole static buffer.
            var downloadBuffer = new StaticBufferRef(null, new StaticBuffer(AssetBundleManger.DEFAULT_BUNDLE_BUFFER_SIZE));
            var assetEntries = new [] { _listProcessor.GetGraphics(assetBundle.GraphicsId) };
            var parameters = new AssetsBulkDownloader.Parameters
            {
                AssetsToDownload = assetEntries.ToList().AsReadOnly(),
                StaticBuffer = downloadBuffer,
                Uri = _settings.Instance.AssetsDownloadURI.Get()
            };
            var downloader = _assetsBulkDownloaderFactory.Construct(parameters);

            ResourcesManager.Log("Starting to download single bundle with id: " + assetBundle.GraphicsId);
            // The completion handler runs through WaitOnMainThread with the coroutine runner, so
            // both the retry decision and the callback happen there.
            downloader.StartDownloading().WaitOnMainThread(_coroutineRunner, () =>
            {
                Action retry = () =>
                {
                    // The one-second Thread.Sleep sits inside Future.Process rather than in the
                    // completion handler itself, and the next attempt is posted back through the
                    // dispatcher.
                    Future.Process(() =>
                    {
                        int nextRetry = retryCount + 1;
                        GLog.Info("Retry #" + nextRetry + " after 1 second...");
                        Thread.Sleep(1000);
                        Dispatcher.InvokeAsync(() => { DownloadSingleBundle(assetBundle, callback, nextRetry); });
                    });
                };

                if (downloader.HasFailed)
                {
                    GLog.Info("Failed to download AssetBundle with ID: '" + assetBundle.GraphicsId + " Exception: " +
                              downloader.DownloadingException);
                    retry();
                    return;
                }
                // A download that did not report failure but produced no entries is still treated
                // as a failed attempt.
                if (downloader.DownloadedEntries.Count == 0)
                {
                    GLog.Info("Failed to download AssetBundle with ID: " + assetBundle.GraphicsId);
                    retry();
                    return;
                }

                // Only one entry was requested, so Single is used; a result with more than one
                // entry would throw here.
                callback.Invoke(downloader.DownloadedEntries.Single(), downloadBuffer.Buffer.ToExactBuffer());
            });
        }
    }
}

/*
 * Downloads one asset bundle with a direct GET request built from the download URI template and
 * the bundle's file id. It checks the response's size and MD5 against the asset list entry, then
 * passes the entry and the raw bytes to the callback. DownloadSingleBundle enforces the retry
 * limit and builds the retry action. The single-try method then builds the request, and its
 * main-thread completion handler calls OnWebRequestFinished, which validates through ParseData.
 * Any failure (missing entry, request error, or null, wrongly sized or mismatching data) invokes
 * retry, which waits a second and calls again with the count raised. Past the limit, an internal
 * error is reported instead.
 */
using System;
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
    internal class LiteSingleBundleDownloader : ISingleBundleDownloader
    {
        private readonly ISharedObjects _shared;
        private readonly ISettingsProvider _settings;
        private readonly IAssetsListProcessor _listProcessor;
        private readonly IWebRequestFactory _webRequestFactory;
        private readonly ICoroutineRunner _coroutineRunner;

        [Inject]
        public LiteSingleBundleDownloader(ISharedObjects shared,
            ISettingsProvider settings,
            IAssetsListProcessor listProcessor,
            IWebRequestFactory webRequestFactory,
            ICoroutineRunner coroutineRunner)
        {
            _shared = shared;
            _settings = settings;
            _listProcessor = listProcessor;
            _webRequestFactory = webRequestFactory;
            _coroutineRunner = coroutineRunner;
        }

        public void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback)
        {
            DownloadSingleBundle(assetBundle, callback, 0);
        }

        private void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback,
            int retryCount)
        {
            if (assetBundle == null)
                throw new ArgumentNullException("assetBundle");

            // The count starts at 0, so a limit of N allows N + 1 tries before the internal error
            // is raised.
            if (retryCount > AssetBundleManger.SINGLE_BUNDLE_DOWNLOAD_RETRIES)
            {
                GLog.Info("Failed bundle: " + assetBundle.GraphicsId + " Retry count: " + retryCount);
                _shared?.OnInternalError("Could not download single bundle after some retries");
                return;
            }

            // A retry may be signalled before the single try returns or later when the request
            // completes, so the next attempt is scheduled from the signal itself.
            Action retry = () =>
            {
                Future.Process(() =>
                {
                    int nextRetry = retryCount + 1;
                    GLog.Info("Retry #" + nextRetry + " after 1 second...");
                    Thread.Sleep(1000);
                    Dispatcher.InvokeAsync(() => { DownloadSingleBundle(assetBundle, callback, nextRetry); });
                });
            };

            DownloadSingleBundleSingleTry(assetBundle, callback, retry);
        }

        private void DownloadSingleBundleSingleTry(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback,
            Action retry)
        {
            AssetEntry assetBundleEntry = _listProcessor.GetGraphics(assetBundle.GraphicsId);

            // A bundle id missing from the asset list is retried like a network failure instead of
            // throwing.
            if (assetBundleEntry == null)
            {
                GLog.Info("Failed to download AssetBundle with ID: '" + assetBundle.GraphicsId + "': AssetEntry is null");
                retry();
                return;
            }

            string uri = _settings.Instance.AssetsDownloadURI.Get();
            // The template's "_ids_" placeholder is replaced by the entry's file id. For example,
            // "/assets/_ids_" with file id 42 becomes "/assets/42".
            string ids = "";
            ids += assetBundleEntry.FileId;
            uri = uri.Replace("_ids_", ids);
            // Trimming and re-adding the slash leaves exactly one trailing slash. For example,
            // "/assets/42" and "/assets/42//" both become "/assets/42/" before HostURI is
            // prefixed.
            uri = uri.TrimEnd('/') + '/';

            uri = _shared.HostURI + uri;
            ResourcesManager.Log("Starting to download single bundle with id: " + assetBundle.GraphicsId + " from '" +
                uri + "'");
            IWebRequest webRequest = _webRequestFactory.Create(WebRequestMethod.Get, uri, WebRequestApi.DotNet, null, false);
            webRequest.Send().WaitOnMainThread(_coroutineRunner, () =>
            {
                // The handler reads the response and may invoke the callback before the request is
                // disposed. A retry is only scheduled here and starts its own request later.
                if (!OnWebRequestFinished(assetBundle, callback, webRequest, assetBundleEntry))
                    retry();
                webRequest.Dispose();
            });
        }

        private bool OnWebRequestFinished(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback,
            IWebRequest webRequest, AssetEntry assetBundleEntry)
        {
            if (webRequest.HasFailed)
            {
                GLog.Info("Failed to download AssetBundle with ID: '" + assetBundle.GraphicsId + " Error: " +
                          webRequest.Error);
                return false;
            }

            byte[] data = webRequest.GetDownloadedData();
            AssetData assetData;
            if (!ParseData(data, assetBundleEntry, out assetData))
                return false;

            // The callback gets the response array itself, whose length has already been checked
            // against the entry size.
            callback.Invoke(assetData, data);
            return true;
        }

        private bool ParseData(byte[] data, AssetEntry assetEntry, out AssetData assetData)
        {
            assetData = null;

            if (data == null)
            {
                GLog.Info("Downloaded bundle data is null");
                return false;
            }
            // The length must equal the entry's size exactly; an empty response gets its own log
            // line but fails the same way.
            if (data.Length != assetEntry.Size)
            {
                if (data.Length == 0)
                    GLog.Info("Downloaded bundle size is 0");
                else
                    GLog.Info("Downloaded bundle size is invalid");
                return false;
            }
            // The whole downloaded array is hashed, and MD5.Match against the entry's stored MD5
            // decides acceptance.
            MD5 calculatedMD5Prefix = MD5.CalculateFromBytes(data);
            MD5 expectedMD5Prefix = assetEntry.MD5;
            if (!calculatedMD5Prefix.Match(expectedMD5Prefix))
            {
                GLog.Info("Calculated MD5 beginning does not match expected beginning. Expected beginning: " +
                    expectedMD5Prefix + " Actual calculated: " + calculatedMD5Prefix);
                return false;
            }

            // The asset data spans the whole array, from offset 0 for data.Length bytes, because
            // the response holds only this bundle.
            assetData = new AssetData(assetEntry, 0, data.Length);
            return true;
        }
    }
}

/*
 * Holds two injected single-bundle downloaders and hands out whichever one is currently selected.
 * The constructor selects the lite one, and ChangeType can switch later. Get returns the selection
 * at call time, so a caller that keeps its result keeps the old downloader.
 */
namespace Tornelia.Stone.Resources.AssetsDownloading
{
    using Tornelia.Stone.Resources.AssetsDownloading.Internal;
    using Zenject;

    public class SingleBundleDownloaderFactory
    {
        private readonly LiteSingleBundleDownloader _liteDownloader;
        private readonly BulkSingleBundleDownloader _bulkDownloader;

        /// <summary>
        /// Reassigned by every ChangeType call, including the one in the constructor.
        /// </summary>
        private ISingleBundleDownloader _downloader;

        [Inject]
        internal SingleBundleDownloaderFactory(LiteSingleBundleDownloader liteDownloader, BulkSingleBundleDownloader bulkDownloader)
        {
            _liteDownloader = liteDownloader;
            _bulkDownloader = bulkDownloader;

            ChangeType(DownloaderType.Lite);
        }

        public enum DownloaderType
        {
            Unknown,
            UsingBulkDownloader,
            Lite
        }

        public void ChangeType(DownloaderType selectedType)
        {
            // Only UsingBulkDownloader picks the bulk downloader. Unknown, Lite and any other
            // value fall back to the lite one.
            if(selectedType == DownloaderType.UsingBulkDownloader) {
                _downloader = _bulkDownloader;
            }
            else {
                _downloader = _liteDownloader;
            }
        }

        public ISingleBundleDownloader Get()
        {
            return _downloader;
        }

    }
}

/*
 * Turns the bundle manager's queue counts and per-bundle download progress into one overall
 * fraction and reports it to subscribers along with a count. StartMeasureProgress takes the
 * starting total. Repeated CalculateTotalAssetsProgress calls then let the total grow when more
 * work is queued, and they clamp the fraction so it never moves backwards. ResetTotalProgress
 * drops both subscribers, and Dispose also drops the shared-objects reference.
 */
using System;
using UnityEngine;

namespace Tornelia.Stone.Resources.Internal
{
    internal class AssetsProgressTracker : IDisposable
    {
        public event Action<int> OnDownloadsLeft;

        public event Action<float> TotalProgressDelegate;

        private SharedObjects _shared;

        private int _assetsToDownloadCount;
        /// <summary>
        /// Last value reported; each new value is raised to at least this, so progress is
        /// monotonic.
        /// </summary>
        private float _previousProgress = 0f;

        public AssetsProgressTracker(SharedObjects shared)
        {
            _shared = shared;
        }

        public void Dispose()
        {
            _shared = null;
            OnDownloadsLeft = null;
            TotalProgressDelegate = null;
        }

        public void StartMeasureProgress()
        {
            _previousProgress = 0;
            _assetsToDownloadCount = _shared.BundleManger.TotalPriorityQueuedCount() +
                                     _shared.BundleManger.GetCurrentlyDownloadingCount();
        }

        public void ResetTotalProgress()
        {
            _assetsToDownloadCount = 0;
            _previousProgress = 0;
            // Unsubscribes everyone, so after this CalculateTotalAssetsProgress returns
            // immediately until a handler is added again.
            TotalProgressDelegate = null;
            OnDownloadsLeft = null;
        }

        public void CalculateTotalAssetsProgress()
        {
            if (TotalProgressDelegate == null && OnDownloadsLeft == null)
                return;

            // A zero total would divide by zero below, and a previous value near 1 means the work
            // is done, so both report completion instead.
            if (_assetsToDownloadCount == 0 ||
                _previousProgress > 0.9999f)
            {
                TotalProgressDelegate?.Invoke(1f);
                OnDownloadsLeft?.Invoke(0);
                return;
            }

            var priorityQueue = _shared.BundleManger.TotalPriorityQueuedCount();
            var currently = _shared.BundleManger.GetCurrentlyDownloadingCount();

            // The total only grows: work queued after StartMeasureProgress raises it, and finished
            // work never shrinks it.
            _assetsToDownloadCount = Mathf.Max(_assetsToDownloadCount, priorityQueue + currently);

            var totalAssets = _assetsToDownloadCount;
            var downloadedCount = (float) (totalAssets - priorityQueue - currently);
            var currentProgress = 0f;

            for (int i = 0; i < currently; ++i)
            {
                currentProgress += _shared.BundleManger.GetBundleDownloadProgress(i);
            }

            var currentProgressInPercent = (1f / totalAssets * currentProgress);

            // Finished bundles count as whole units and active ones as fractions. For example,
            // with a total of 10, 4 queued and 2 active at 0.5 and 0.25, the result is 4/10 +
            // 0.75/10 = 0.475.
            var total = downloadedCount / totalAssets + currentProgressInPercent;
            total = Mathf.Min(1f, Mathf.Max(0f, total));

            total = Mathf.Max(total, _previousProgress);

            TotalProgressDelegate?.Invoke(total);
            // Passes the running total count totalAssets, not the queued plus active count.
            OnDownloadsLeft?.Invoke(totalAssets);

            _previousProgress = total;
        }

        public bool HasProgressDelegate()
        {
            return TotalProgressDelegate != null || OnDownloadsLeft != null;
        }
    }
}

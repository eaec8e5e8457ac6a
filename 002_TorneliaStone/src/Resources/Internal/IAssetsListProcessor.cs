/*
 * Declares a disposable contract for fetching an assets list identified by a CRC string, with an
 * event carrying a bool result, update checks against a new CRC, and entry lookup by id or as an
 * array.
 */
using System;
using Tornelia.Stone.Resources.AssetsDownloading;

namespace Tornelia.Stone.Resources.Internal
{
    internal interface IAssetsListProcessor : IDisposable
    {
        event Action<bool> GotAssetsListOnceDelegate;
        bool HasDownloadedList { get; }
        string DownloadedListCRC { get; }
        bool WasListUpdated { get; }

        void DownloadAssetsList(string newAssetsCRC, bool calculateAssetsSize);

        int GetTotalCount();

        AssetEntry GetGraphics(int id);

        AssetEntry[] GetList();

        void CheckForUpdates(Action<bool> triggerOnce, string newAssetsCRC, bool forced, bool calculateAssetsSize);
        bool IsAssetsUpdateRequired(string newAssetsCRC);
    }
}

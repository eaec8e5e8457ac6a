/*
 * Fetches one asset bundle and passes its asset data and raw bytes to a callback.
 */
using System;
using Tornelia.Stone.Resources.AssetsDownloading.Internal;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	public interface ISingleBundleDownloader
	{
		void DownloadSingleBundle(AssetBundleInfo assetBundle, Action<AssetData, byte[]> callback);
	}
}

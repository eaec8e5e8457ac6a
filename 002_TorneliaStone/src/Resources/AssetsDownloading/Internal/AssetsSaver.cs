using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading.Internal
{
	/// <summary>
	/// Stores a downloaded asset and records its entry in the cached assets list of the settings.
	/// </summary>
	internal class AssetsSaver
	{
		private readonly IAssetsStorage _storage;
		private readonly ISettingsProvider _settings;

		[Inject]
		public AssetsSaver(IAssetsStorage storage, ISettingsProvider settings)
		{
			_storage = storage;
			_settings = settings;
		}

		/// <summary>
		/// Saves one asset and writes the list file at once.
		/// </summary>
		public bool Save(AssetData asset, byte[] data)
		{
			return Save(asset, data, true);
		}

		/// <param name="storeList">false while saving a batch; the batch's owner stores the list
		/// at its end.</param>
		public bool Save(AssetData asset, byte[] data, bool storeList)
		{
			if (asset == null || data == null)
				return false;
			if (!_storage.Store(asset, data))
				return false;
			var cached = _settings.Instance.CachedAssetsList;
			cached.AddOrReplace(asset.Entry);
			if (storeList)
				cached.Store();
			return true;
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Resources.Internal;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	internal interface IAssetsStorage
	{
		bool Store(AssetData asset, byte[] data);
		bool Has(AssetEntry entry);
	}

	/// <summary>
	/// Keeps downloaded assets as bundle files, named after the entry's graphics id and checksum.
	/// </summary>
	internal class AssetsStorage : IAssetsStorage
	{
		private readonly IAssetBundleStorageProvider _provider;

		[Inject]
		public AssetsStorage(IAssetBundleStorageProvider provider)
		{
			_provider = provider;
		}

		public bool Store(AssetData asset, byte[] data)
		{
			return _provider.SaveData(asset.BundleInfo.FileName, data, asset.Offset, asset.Length);
		}

		public bool Has(AssetEntry entry)
		{
			return entry != null && _provider.HasData(entry.ToCurrentBundleInfo().FileName);
		}
	}

	internal interface IAssetsToDownloadGatherer
	{
		List<AssetEntry> Gather(IEnumerable<AssetEntry> entries);
	}

	/// <summary>
	/// Picks the entries to fetch before play: those meant to be predownloaded whose current
	/// version is not stored. Entries fetched on demand are left to the bundle manager.
	/// </summary>
	internal class AssetsToDownloadGatherer : IAssetsToDownloadGatherer
	{
		private readonly IAssetsStorage _storage;

		[Inject]
		public AssetsToDownloadGatherer(IAssetsStorage storage)
		{
			_storage = storage;
		}

		public List<AssetEntry> Gather(IEnumerable<AssetEntry> entries)
		{
			if (entries == null)
				return new List<AssetEntry>();
			return entries.Where(e => e != null && e.ShouldBePredownloaded && !_storage.Has(e))
				.OrderBy(e => e.FileId)
				.ToList();
		}
	}
}

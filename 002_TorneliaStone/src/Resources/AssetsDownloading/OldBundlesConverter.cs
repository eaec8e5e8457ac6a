using System.Collections.Generic;
using System.Text.RegularExpressions;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	internal interface IOldBundlesConverter
	{
		int Convert(IEnumerable<AssetEntry> list);
	}

	/// <summary>
	/// Bundles stored by an earlier layout are named by graphics id only ("12.bundle"). Once per
	/// install, each such file whose content still matches the list entry's checksum is renamed
	/// to the current name; the others are deleted, so they are fetched again.
	/// </summary>
	internal class OldBundlesConverter : IOldBundlesConverter
	{
		private static readonly Regex OldName = new Regex(@"^(\d+)\.bundle$");

		private readonly IAssetBundleStorageProvider _storage;
		private readonly ISettingsProvider _settings;

		[Inject]
		public OldBundlesConverter(IAssetBundleStorageProvider storage, ISettingsProvider settings)
		{
			_storage = storage;
			_settings = settings;
		}

		/// <returns>how many files were kept under their new name.</returns>
		public int Convert(IEnumerable<AssetEntry> list)
		{
			var done = _settings.Instance.WereOldBundlesConverted;
			if (done.Get())
				return 0;

			var byGraphic = new Dictionary<int, AssetEntry>();
			foreach (var entry in list)
				byGraphic[entry.GraphicId] = entry;

			var converted = 0;
			foreach (var fileName in _storage.GetStoredFileNames())
			{
				var match = OldName.Match(fileName);
				if (!match.Success)
					continue;

				var graphicId = int.Parse(match.Groups[1].Value);
				var path = _storage.GetAbsoluteFilePath(fileName);
				byte[] data = System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
				if (byGraphic.TryGetValue(graphicId, out var current) && data != null &&
				    MD5.CalculateFromBytes(data).Match(current.MD5) &&
				    _storage.SaveData(current.ToCurrentBundleInfo().FileName, data, 0, data.Length))
				{
					converted++;
				}
				_storage.DeleteData(fileName);
			}

			done.Set(true);
			GLog.Info("Old bundles converted: " + converted);
			return converted;
		}
	}
}

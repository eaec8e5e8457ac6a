using Zenject;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// The framework's own settings: where the assets list and the bundles are fetched from, the
	/// list cached on disk with its CRC, and the GeoIP cache.
	/// </summary>
	public class Settings : ISettings
	{
		/// <summary>
		/// The instance of the current resources container (replaced when it is rebuilt).
		/// </summary>
		public static Settings Instance { get; set; }

		private readonly ISettingFactory _factory;

		public ISetting<string> NewAssetsCRC { get; }
		public ISetting<string> AssetsListURI { get; }
		public ISetting<string> AssetsDownloadURI { get; }
		public ISetting<string> CachedAssetsListCRC { get; }
		public AssetEntriesSettingsFile CachedAssetsList { get; }
		public ISetting<bool> WereOldBundlesConverted { get; }
		public ISetting<string> GeoIPCountryCode { get; }
		public ISetting<string> GeoIPContinentCode { get; }
		public ISetting<double> GeoIPTimestamp { get; }
		public ISetting<string> GeoIPRawData { get; }

		[Inject]
		public Settings(ISettingFactory factory)
		{
			_factory = factory;
			NewAssetsCRC = factory.Create<string>("stone_new_assets_crc");
			AssetsListURI = factory.Create<string>("stone_assets_list_uri");
			AssetsDownloadURI = factory.Create<string>("stone_assets_download_uri");
			CachedAssetsListCRC = factory.Create<string>("stone_cached_assets_list_crc");
			CachedAssetsList = new AssetEntriesSettingsFile("stone_cached_assets_list.bin");
			WereOldBundlesConverted = factory.Create<bool>("stone_old_bundles_converted");
			GeoIPCountryCode = factory.Create<string>("stone_geoip_country");
			GeoIPContinentCode = factory.Create<string>("stone_geoip_continent");
			GeoIPTimestamp = factory.Create<double>("stone_geoip_timestamp");
			GeoIPRawData = factory.Create<string>("stone_geoip_raw");
		}

		public void Store()
		{
			_factory.Store();
			CachedAssetsList.Store();
		}

		public void Clear()
		{
			_factory.Clear();
			CachedAssetsList.Delete();
		}

		public string Dump()
		{
			return _factory.Dump() + "stone_cached_assets_list entries = " + CachedAssetsList.Get().Count + "\n";
		}
	}

	/// <summary>
	/// Hands out the settings instance of the current container.
	/// </summary>
	public class SettingsProvider : ISettingsProvider
	{
		private readonly Settings _settings;

		[Inject]
		public SettingsProvider(Settings settings)
		{
			_settings = settings;
		}

		public ISettings Instance
		{
			get { return _settings; }
		}
	}
}

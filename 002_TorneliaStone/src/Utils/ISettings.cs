namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// Settings used by the asset download system and for caching the GeoIP lookup.
    /// </summary>
    public interface ISettings
    {
        public ISetting<string> NewAssetsCRC { get; }
        public ISetting<string> AssetsListURI { get; }
        public ISetting<string> AssetsDownloadURI { get; }
        public ISetting<string> CachedAssetsListCRC { get; }
        /// <summary>
        /// Valid only together with CachedAssetsListCRC, so update both at the same time.
        /// </summary>
        public AssetEntriesSettingsFile CachedAssetsList { get; } //depends on CachedAssetsListCRC
        public ISetting<bool> WereOldBundlesConverted { get; }

        public ISetting<string> GeoIPCountryCode { get; }
        public ISetting<string> GeoIPContinentCode { get; }
        /// <summary>
        /// Records when the GeoIP values were fetched, so their age can be checked.
        /// </summary>
        public ISetting<double> GeoIPTimestamp { get; }

        public ISetting<string> GeoIPRawData { get; }

        /// <summary>
        /// Store the settings to disk
        /// </summary>
        public void Store();

        /// <summary>
        /// Clear out all settings
        /// </summary>
        public void Clear();

        /// <summary>
        /// Dump the settings
        /// </summary>
        /// <returns>String representation of all settings</returns>
        public string Dump();
    }
}

/*
 * Copies static-data locations and checksums from the server into the world's static data and into
 * Settings. The details URI and global CRC are updated only when their keys parse, while the asset
 * list URI, asset pack URI and asset CRC are set on every call, starting from an empty string.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class StaticDataParser : Parser<NullRevertible, NullData>
	{
		private const string TAG_URI_DETAILS = "uri_details";
		private const string TAG_CRC_DETAILS = "crc_details";
		private const string TAG_CRC_DETAILS_GLOBAL = "crc_details_global";

		private const string TAG_URI_ASSETS_LIST = "uri_assets";
		private const string TAG_URI_ASSETS_DOWNLOADING = "uri_packs";
		private const string TAG_ASSETS_CRC = "crc_assets";

		public override void NotifyFinished()
		{
		}

		protected override void ParseData(Dictionary<string, object> data, NullData storage)
		{
			string globalCrc = null;
			if (TryParseType(TAG_CRC_DETAILS_GLOBAL, data, ref globalCrc))
			{
				GameMaster.World.StaticData.UpdateCRCDetailsGlobal(globalCrc);
			}

			string detailsURI = null;
			if (TryParseType(TAG_URI_DETAILS, data, ref detailsURI))
			{
				GameMaster.World.StaticData.SetDetailsUri(detailsURI);
			}

			string assetsListURI = string.Empty;
			TryParseType(TAG_URI_ASSETS_LIST, data, ref assetsListURI);
			// This is set even when the key is missing, in which case the empty initial value is
			// passed.
			Settings.Instance.AssetsListURI.Set(assetsListURI);
			
			string assetsDownloadURI = string.Empty;
			TryParseType(TAG_URI_ASSETS_DOWNLOADING, data, ref assetsDownloadURI);
			Settings.Instance.AssetsDownloadURI.Set(assetsDownloadURI);

			var detailsCrc = ConvertToDict(TAG_CRC_DETAILS, data);
			if (detailsCrc != null)
			{
				var detailsCrcStrings = new Dictionary<string, string>();

				// Values that do not convert to a string are left out of the map passed to
				// SetDetailsCrc; keys are kept as sent.
				foreach (var keyValuePair in detailsCrc)
				{
					string value = null;
					if (!keyValuePair.Value.TryConvert(ref value))
					{
						continue;
					}

					detailsCrcStrings[keyValuePair.Key] = value;
				}

				GameMaster.World.StaticData.SetDetailsCrc(detailsCrcStrings);
			}
			
			string assetsCrc = string.Empty;
			TryParseType(TAG_ASSETS_CRC, data, ref assetsCrc);
			Settings.Instance.NewAssetsCRC.Set(assetsCrc);
		}
	}
}

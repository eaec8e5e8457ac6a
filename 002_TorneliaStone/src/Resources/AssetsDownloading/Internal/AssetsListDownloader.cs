using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading.Internal
{
	/// <summary>
	/// Fetches the assets list: a JSON array of entries
	/// <c>{"fileId":1,"graphicId":10,"size":2048,"md5":"…","type":0,"predownload":true}</c>
	/// ("predownload" may be left out and is then true). A "_crc_" in the uri is replaced by the
	/// CRC the list is asked for.
	/// </summary>
	internal class AssetsListDownloader
	{
		private class EntryJson
		{
			public int fileId;
			public int graphicId;
			public int size;
			public string md5;
			public int type;
			public bool predownload = true;
		}

		private readonly IRemoteDataProvider _remote;

		[Inject]
		public AssetsListDownloader(IRemoteDataProvider remote)
		{
			_remote = remote;
		}

		/// <summary>
		/// onDone gets the entries, or null when fetching or reading failed (one attempt; the
		/// caller decides about retrying).
		/// </summary>
		public void DownloadAssetsList(Action<AssetEntry[]> onDone, string uri, string crc)
		{
			var fullUri = uri.Replace("_crc_", Uri.EscapeDataString(crc ?? string.Empty));
			_remote.ObtainData(fullUri, (data, length) => onDone(Parse(data, length)), null, null, false);
		}

		internal static AssetEntry[] Parse(byte[] data, int length)
		{
			if (data == null || length <= 0)
				return null;
			try
			{
				var items = JsonConvert.DeserializeObject<List<EntryJson>>(Encoding.UTF8.GetString(data, 0, length));
				if (items == null)
					return null;
				var entries = new AssetEntry[items.Count];
				for (int i = 0; i < items.Count; i++)
				{
					var item = items[i];
					entries[i] = new AssetEntry(item.fileId, item.graphicId, item.size, MD5.FromString(item.md5), item.type, item.predownload);
				}
				return entries;
			}
			catch (Exception e)
			{
				GLog.Warning("Assets list cannot be read", e.Message);
				return null;
			}
		}
	}
}

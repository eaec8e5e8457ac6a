using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.AssetsDownloading.Internal
{
	internal interface IAssetsBulkDownloaderFactory
	{
		AssetsBulkDownloader Construct(AssetsBulkDownloader.Parameters parameters);
	}

	internal class AssetsBulkDownloaderFactory : IAssetsBulkDownloaderFactory
	{
		private readonly IRemoteDataProvider _remote;

		[Inject]
		public AssetsBulkDownloaderFactory(IRemoteDataProvider remote)
		{
			_remote = remote;
		}

		public AssetsBulkDownloader Construct(AssetsBulkDownloader.Parameters parameters)
		{
			return new AssetsBulkDownloader(parameters, _remote);
		}
	}

	/// <summary>
	/// Fetches several assets as one asset pack. The download path is the assets download
	/// setting with "_ids_" replaced by the file ids joined with commas (e.g. "get/3,7/"),
	/// relative to the host. Each asset of the pack whose file id was asked for and whose bytes
	/// match the entry's size and checksum becomes one of <see cref="DownloadedEntries"/>, its
	/// offset pointing into the buffer.
	/// </summary>
	internal class AssetsBulkDownloader
	{
		public class Parameters
		{
			public IReadOnlyList<AssetEntry> AssetsToDownload;
			public StaticBufferRef StaticBuffer;
			public string Uri;
			public bool RetryOnFail = true;
		}

		private readonly Parameters _parameters;
		private readonly IRemoteDataProvider _remote;
		private readonly Future<AssetsBulkDownloader> _future = new Future<AssetsBulkDownloader>();
		private long _downloadedBytes;

		public List<AssetData> DownloadedEntries { get; } = new List<AssetData>();
		public bool HasFailed { get; private set; }
		public Exception DownloadingException { get; private set; }

		/// <summary>
		/// The array the downloaded assets lie in (the buffer's array; only its first
		/// <see cref="DataLength"/> bytes are the pack).
		/// </summary>
		public byte[] Data { get; private set; }
		public int DataLength { get; private set; }

		public long DownloadedBytes
		{
			get { return System.Threading.Interlocked.Read(ref _downloadedBytes); }
		}

		public AssetsBulkDownloader(Parameters parameters, IRemoteDataProvider remote)
		{
			_parameters = parameters;
			_remote = remote;
		}

		public static string MakeUri(string template, IEnumerable<AssetEntry> entries)
		{
			var ids = string.Join(",", entries.Select(e => e.FileId));
			return (template ?? string.Empty).Replace("_ids_", ids).TrimEnd('/') + '/';
		}

		public IFuture<AssetsBulkDownloader> StartDownloading()
		{
			var entries = _parameters.AssetsToDownload;
			if (entries == null || entries.Count == 0 || entries.Any(e => e == null))
			{
				Fail(new ArgumentException("Nothing (or an unknown entry) to download"));
				return _future;
			}

			var buffer = _parameters.StaticBuffer?.Buffer ?? new StaticBuffer(AssetBundleManger.DEFAULT_BUNDLE_BUFFER_SIZE);
			_remote.ObtainStaticData(MakeUri(_parameters.Uri, entries), (data, length) => OnData(data, length),
				(bytes, progress) => System.Threading.Interlocked.Exchange(ref _downloadedBytes, bytes), buffer, _parameters.RetryOnFail);
			return _future;
		}

		private void OnData(byte[] data, int length)
		{
			if (data == null)
			{
				Fail(new Exception("Asset pack download failed"));
				return;
			}

			var pack = AssetPackReader.Read(data, length);
			if (pack == null)
			{
				Fail(new FormatException("Asset pack cannot be read"));
				return;
			}

			Data = data;
			DataLength = length;
			foreach (var asset in pack.Assets)
			{
				var entry = _parameters.AssetsToDownload.FirstOrDefault(e => e.FileId == asset.Id);
				if (entry == null)
				{
					GLog.Info("Asset pack holds an asset that was not asked for: ", asset.Id);
					continue;
				}
				if (asset.DataLength != entry.Size ||
				    !MD5.CalculateFromBytes(data, asset.DataOffset, asset.DataLength).Match(entry.MD5))
				{
					GLog.Info("Asset in pack does not match its entry: ", entry);
					continue;
				}
				DownloadedEntries.Add(new AssetData(entry, asset.DataOffset, asset.DataLength));
			}

			System.Threading.Interlocked.Exchange(ref _downloadedBytes, length);
			_future.SetValue(this);
		}

		private void Fail(Exception e)
		{
			HasFailed = true;
			DownloadingException = e;
			_future.SetValue(this);
		}
	}
}

/*
 * Serves fixed asset data for the download tests. Each asset's bytes, size and MD5 come from its
 * file id alone, so the list, the packs and the single-file answers always agree. Start answers
 * requests by path. NewResources points a ResourcesManager at that server and sets the list and
 * download addresses. LoadList pumps the manager until the list download reports, and throws if it
 * failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;

namespace GameTests.Framework
{
	/// <summary>
	/// Test data of the asset downloads: a few blank bundle files, the list that names them,
	/// and a server answering "assets/list.json", "packs/ids/" (an asset pack) and
	/// "lite/id/" (one raw file).
	/// </summary>
	public static class AssetServer
	{
		/// <summary>
		/// Written first in every pack, followed by the file count.
		/// </summary>
		public const uint PACK_HEADER = 1263553617;

		// file id, graphics id, predownload
		public static readonly int[][] Assets = { new[] { 1, 10, 1 }, new[] { 2, 11, 1 }, new[] { 3, 12, 1 }, new[] { 4, 20, 0 } };

		public static byte[] FileBytes(int fileId)
		{
			// Forty dots of padding keep every file the same length apart from its id's digits;
			// for example, file 1 is 14 + 40 = 54 bytes.
			return Encoding.ASCII.GetBytes("blank bundle " + fileId + new string('.', 40));
		}

		public static string Md5(byte[] data)
		{
			return MD5.CalculateFromBytes(data).MD5String;
		}

		public static string ListJson()
		{
			// One JSON entry per asset, with its size and md5 taken from FileBytes so they match
			// what the server sends; predownload is true where the third column is 1.
			return "[" + string.Join(",", Assets.Select(a =>
				$"{{\"fileId\":{a[0]},\"graphicId\":{a[1]},\"size\":{FileBytes(a[0]).Length},\"md5\":\"{Md5(FileBytes(a[0]))}\",\"type\":0,\"predownload\":{(a[2] == 1 ? "true" : "false")}}}")) + "]";
		}

		public static byte[] Pack(IEnumerable<int> fileIds)
		{
			var ids = fileIds.ToList();
			var output = new MemoryStream();
			var writer = new BinaryWriter(output);
			// Pack layout: the header, the count, then for each file its id, its length, a zero
			// word, the 16 raw MD5 bytes and the data, all integers little-endian as BinaryWriter
			// writes them.
			writer.Write(PACK_HEADER);
			writer.Write((uint)ids.Count);
			foreach (var id in ids)
			{
				var data = FileBytes(id);
				writer.Write((uint)id);
				writer.Write((uint)data.Length);
				writer.Write(0u);
				writer.Write(System.Security.Cryptography.MD5.HashData(data));
				writer.Write(data);
			}
			return output.ToArray();
		}

		public static TestHttpServer Start()
		{
			return new TestHttpServer((path, body) =>
			{
				if (path == "/assets/list.json")
					return TestHttpServer.Answer(200, ListJson());
				// Slashes are trimmed before splitting, so "/packs/1,2/" gives "packs" and "1,2",
				// and the ids are parsed from the comma list.
				var parts = path.Trim('/').Split('/');
				if (parts.Length == 2 && parts[0] == "packs")
					return TestHttpServer.Answer(200, Pack(parts[1].Split(',').Select(int.Parse)));
				if (parts.Length == 2 && parts[0] == "lite")
					return TestHttpServer.Answer(200, FileBytes(int.Parse(parts[1])));
				// Any other path gets a 404.
				return TestHttpServer.Answer(404, "missing");
			});
		}

		/// <summary>
		/// The resources manager as GameMaster builds it, pointed at the server.
		/// </summary>
		public static ResourcesManager NewResources(TestHttpServer server, string downloadTemplate)
		{
			// Two downloads may run at once but only one pack at a time, and a reload alert is
			// recorded among FrameworkHost's errors.
			var resources = new ResourcesManager(new ResourcesManager.Config
			{
				MaxConcurrentDownloads = 2,
				MaxConcurrentPacksDownloads = 1,
				OnShowAlertAndReload = message => FrameworkHost.Errors.Add("reload: " + message)
			});
			resources.Setup(server.Root, "android");
			Settings.Instance.AssetsListURI.Set("assets/list.json");
			Settings.Instance.AssetsDownloadURI.Set(downloadTemplate);
			return resources;
		}

		public static void LoadList(ResourcesManager resources, string crc)
		{
			// Stays null until the list callback runs; PumpUntil drives the manager until then or
			// until its limit of 1500 is reached.
			bool? listOk = null;
			resources.DownloadAssetsList(ok => listOk = ok, crc);
			FrameworkHost.PumpUntil(() => listOk != null, 1500, resources);
			if (listOk != true)
				throw new InvalidOperationException("assets list was not downloaded");
		}
	}
}

/*
 * Converts a List<AssetEntry> to and from a FlatBuffers byte array. Serialize clears one shared
 * builder, writes each entry table, then the vector of their offsets, then the root table, and
 * returns the finished bytes. Deserialize reads that root back into a new list.
 */
using System;
using System.Collections.Generic;
using Google.FlatBuffers;
using Tornelia.Stone.Resources.AssetsDownloading;
using Stone.Utils.Settings.Serializers;

namespace Tornelia.Stone.Utils
{
	public class SettingAssetEntriesSerializer : ISettingSerializer
	{
		/// <summary>
		/// Reused by every Serialize call, starting at 1024 bytes, which FlatBuffers grows as
		/// needed.
		/// </summary>
		readonly FlatBufferBuilder _builder = new FlatBufferBuilder(1024);

		public byte[] Serialize(object ob, Func<byte[], byte[]> encryptDecryptMethod)
		{
			_builder.Clear();
			// Optional
			List<AssetEntry> assetEntries = ob as List<AssetEntry>;
			// Stays null when the input is not a List<AssetEntry> or is empty, so the root is
			// written without an entries field and reads back as zero entries.
			VectorOffset? entriesOffset = null;
			if (assetEntries != null && assetEntries.Count > 0)
			{
				Offset<AssetEntryData>[] entriesData = new Offset<AssetEntryData>[assetEntries.Count];

				for (int i = 0; i < assetEntries.Count; i++)
				{
					entriesData[i] = Generate(assetEntries[i]);
				}

				// Built before StartAssetEntriesData, because FlatBuffers cannot build a vector
				// while a table is open.
				entriesOffset = AssetEntriesData.CreateEntriesVector(_builder, entriesData);
			}

			AssetEntriesData.StartAssetEntriesData(_builder);
			if (entriesOffset != null)
			{
				AssetEntriesData.AddEntries(_builder, entriesOffset.Value);
			}
			_builder.Finish(AssetEntriesData.EndAssetEntriesData(_builder).Value);
			// ToSizedArray returns only the bytes written, not the whole buffer.
			return _builder.DataBuffer.ToSizedArray();
		}

		Offset<AssetEntryData> Generate(AssetEntry entry)
		{
			var md5 = entry.MD5.MD5String;
			StringOffset? md5Offset = null;
			// The string must exist before StartAssetEntryData opens the table; a null or empty
			// hash leaves the Md5 field out.
			if (!String.IsNullOrEmpty(md5))
			{
				md5Offset = _builder.CreateString(md5);
			}

			AssetEntryData.StartAssetEntryData(_builder);
			AssetEntryData.AddFileId(_builder, entry.FileId);
			AssetEntryData.AddGraphicId(_builder, entry.GraphicId);
			AssetEntryData.AddSize(_builder, entry.Size);
			AssetEntryData.AddGraphicsType(_builder, entry.GraphicsType);
			AssetEntryData.AddShouldBePreDownloaded(_builder, entry.ShouldBePredownloaded);
			if (md5Offset != null)
			{
				AssetEntryData.AddMd5(_builder, md5Offset.Value);
			}

			return AssetEntryData.EndAssetEntryData(_builder);
		}

		public object Deserialize<T>(byte[] data, Func<byte[], byte[]> encryptDecryptMethod)
		{
			AssetEntriesData rootData = AssetEntriesData.GetRootAsAssetEntriesData(new ByteBuffer(data));
			int entryCount = rootData.EntriesLength;
			List<AssetEntry> result = new List<AssetEntry>(entryCount);
			for (int i = 0; i < entryCount; i++)
			{
				var entry = rootData.Entries(i);
				// Entries that read back as null are dropped, so the list can be shorter than
				// EntriesLength.
				if (!entry.HasValue)
				{
					continue;
				}
				result.Add(new AssetEntry(entry.Value.FileId, entry.Value.GraphicId, entry.Value.Size, MD5.FromString(entry.Value.Md5), entry.Value.GraphicsType, entry.Value.ShouldBePreDownloaded));
			}

			return result;
		}
	}
}

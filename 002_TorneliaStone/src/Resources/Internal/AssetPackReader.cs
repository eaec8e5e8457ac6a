using System.Collections.Generic;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources.Internal
{
	/// <summary>
	/// Splits an asset pack into its assets. The layout, little-endian: the pack header
	/// (see <see cref="AssetPackDecoder"/>), the asset count, then per asset its file id, size,
	/// quality flag, 16 MD5 bytes and the asset's bytes. Asset data is not copied: each asset
	/// points into the pack's array.
	/// </summary>
	internal static class AssetPackReader
	{
		/// <returns>null when the header is wrong or the pack is cut short.</returns>
		public static AssetPackPart Read(byte[] data, int dataLength)
		{
			if (!AssetPackDecoder.CheckPackHeader(data, dataLength))
				return null;

			var reader = new ArrayReader(data, dataLength);
			reader.ReadUInt32();
			try
			{
				var count = reader.ReadUInt32();
				var part = new AssetPackPart { Assets = new List<AssetPackPart.Asset>((int)System.Math.Min(count, 4096)) };
				for (uint i = 0; i < count; i++)
				{
					var asset = new AssetPackPart.Asset
					{
						Id = reader.ReadUInt32(),
						Size = reader.ReadUInt32(),
						QualityFlag = reader.ReadUInt32(),
						Md5 = reader.ReadBytes(16),
						Data = data
					};
					asset.DataOffset = reader.Position;
					asset.DataLength = (int)asset.Size;
					reader.Skip((int)asset.Size);
					part.Assets.Add(asset);
				}
				return part;
			}
			catch (System.IndexOutOfRangeException e)
			{
				GLog.Info("Asset pack is cut short: ", e.Message);
				return null;
			}
		}
	}
}

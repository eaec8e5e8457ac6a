/*
 * Checks that a byte buffer starts with the expected asset pack header. It reads one unsigned
 * 32-bit value through ArrayReader, compares it with RESOURCE_PACK_HEADER, and logs both values in
 * hexadecimal when they differ.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Tornelia.Stone.Resources.Internal
{
	internal class AssetPackDecoder
	{
		private const uint RESOURCE_PACK_HEADER = 1263553617;

		public static bool CheckPackHeader(byte[] data, int dataLength)
		{
			if (data == null)
			{
				GLog.Error("data is null");
				return false;
			}

			var reader = new ArrayReader(data, dataLength);
			var header = reader.ReadUInt32();
			if (header != RESOURCE_PACK_HEADER)
			{
				var expected = RESOURCE_PACK_HEADER.ToString("X8");
				var got = header.ToString("X8");
				GLog.Info("Wrong asset pack header!", " Expected: ", expected, " got: ", got);
				return false;
			}

			return true;
		}
	}
}

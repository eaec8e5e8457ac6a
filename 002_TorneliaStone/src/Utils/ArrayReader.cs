/*
 * Reads raw bytes and unsigned 32-bit integers forward from a byte array, advancing Position after
 * each read. Every read is checked against the limit first, so a short buffer throws instead of
 * returning partial data.
 */
using System;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Reads little-endian values from the first <c>length</c> bytes of an array; reading past
	/// that limit throws.
	/// </summary>
	public class ArrayReader
	{
		private readonly byte[] _data;
		private readonly int _length;

		public int Position { get; private set; }

		public ArrayReader(byte[] data, int length)
		{
			_data = data ?? throw new ArgumentNullException(nameof(data));
			// A length larger than the array is clamped to the array's length.
			_length = Math.Min(length, data.Length);
		}

		public byte[] ReadBytes(int count)
		{
			Check(count);
			var bytes = new byte[count];
			Array.Copy(_data, Position, bytes, 0, count);
			Position += count;
			return bytes;
		}

		public void Skip(int count)
		{
			Check(count);
			Position += count;
		}

		private void Check(int count)
		{
			// Negative counts are refused as well.
			if (count < 0 || Position + count > _length)
				throw new IndexOutOfRangeException("ArrayReader: read past the data length " + _length);
		}

		public uint ReadUInt32()
		{
			Check(4);
			var value = BitConverter.ToUInt32(_data, Position);
			if (!BitConverter.IsLittleEndian)
				value = (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
			Position += 4;
			return value;
		}
	}
}

using System;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// A reusable download buffer: <see cref="Data"/> may be longer than what was written, and
	/// <see cref="DataLength"/> tells how many bytes are valid.
	/// </summary>
	public class StaticBuffer
	{
		public byte[] Data { get; private set; }

		public int DataLength { get; set; }

		public StaticBuffer(int size)
		{
			Data = new byte[size];
		}

		/// <summary>
		/// Replaces the array with a zeroed one of the new size; nothing is kept.
		/// </summary>
		public void ResizeAndClear(int newSize)
		{
			Data = new byte[newSize];
			DataLength = 0;
		}

		/// <summary>
		/// A copy holding only the valid bytes.
		/// </summary>
		public byte[] ToExactBuffer()
		{
			var result = new byte[DataLength];
			Array.Copy(Data, result, DataLength);
			return result;
		}
	}

	/// <summary>
	/// Hands a buffer to a downloader together with the owner it came from (null when the buffer
	/// was made for one download only).
	/// </summary>
	public class StaticBufferRef
	{
		public object Owner { get; }
		public StaticBuffer Buffer { get; }

		public StaticBufferRef(object owner, StaticBuffer buffer)
		{
			Owner = owner;
			Buffer = buffer;
		}
	}
}

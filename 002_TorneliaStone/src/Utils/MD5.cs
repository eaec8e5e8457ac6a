using System;
using System.Text;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// An MD5 checksum kept as lower-case hex. A list entry may carry only the beginning of the
	/// checksum, so <see cref="Match"/> compares the common prefix; an empty checksum matches
	/// nothing.
	/// </summary>
	[Serializable]
	public class MD5
	{
		public string MD5String { get; }

		public MD5(string md5String)
		{
			MD5String = (md5String ?? string.Empty).Trim().ToLowerInvariant();
		}

		public static MD5 FromString(string md5String)
		{
			return new MD5(md5String);
		}

		public static MD5 CalculateFromBytes(byte[] data)
		{
			return CalculateFromBytes(data, 0, data.Length);
		}

		public static MD5 CalculateFromBytes(byte[] data, int offset, int length)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
			{
				var hash = md5.ComputeHash(data, offset, length);
				var sb = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
					sb.Append(b.ToString("x2"));
				return new MD5(sb.ToString());
			}
		}

		public bool Match(MD5 other)
		{
			if (other == null || MD5String.Length == 0 || other.MD5String.Length == 0)
				return false;
			var length = Math.Min(MD5String.Length, other.MD5String.Length);
			return string.CompareOrdinal(MD5String, 0, other.MD5String, 0, length) == 0;
		}

		public override string ToString()
		{
			return MD5String;
		}
	}
}

using System.Security.Cryptography;
using System.Text;

namespace Questland
{
	/// <summary>
	/// Checksums of texts: the static data files' CRCs compared with the server's, and the names of
	/// cached avatar files.
	/// </summary>
	public static class Crypto
	{
		/// <summary>
		/// The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits; null counts as empty.
		/// </summary>
		public static string GenerateMD5(string input)
		{
			byte[] hash;
			using (var md5 = MD5.Create())
			{
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
			}

			var sb = new StringBuilder(hash.Length * 2);
			foreach (var b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}

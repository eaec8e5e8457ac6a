using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Text forms of numbers, sizes, times and colours for labels and logs; culture-independent.
	/// </summary>
	public static class StringFormatter
	{
		private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

		/// <summary>
		/// 7 with 3 digits is "007"; a longer number is kept whole, a negative one keeps its sign
		/// in front ("-07").
		/// </summary>
		public static string AddLeadingZeros(long value, int digits)
		{
			var text = Math.Abs(value).ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');
			return value < 0 ? "-" + text : text;
		}

		/// <summary>
		/// The value with at most the given decimals, trailing zeros left out: 45.678 with 1 is
		/// "45.7", 2.0 with 2 is "2".
		/// </summary>
		public static string Round(double value, int decimals)
		{
			var format = decimals > 0 ? "0." + new string('#', decimals) : "0";
			return Math.Round(value, Math.Max(0, decimals), MidpointRounding.AwayFromZero).ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A byte count in the largest unit (of 1024) that keeps it at least 1: 1536 is "1.5 KB".
		/// </summary>
		public static string BytesToHumanReadable(long bytes, int decimals = 2)
		{
			double value = bytes;
			var unit = 0;
			while (Math.Abs(value) >= 1024 && unit < SizeUnits.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return Round(value, decimals) + " " + SizeUnits[unit];
		}

		/// <summary>
		/// A byte count always in KB: 1536 is "1.5 KB".
		/// </summary>
		public static string BytesToHumanReadableKb(long bytes, int decimals = 2)
		{
			return Round(bytes / 1024.0, decimals) + " KB";
		}

		/// <summary>
		/// A count of seconds as hours, minutes and seconds: "01:02:03"; hours above 99 stay
		/// whole. Negative counts show as zero.
		/// </summary>
		public static string Clock(double seconds)
		{
			var total = (long)Math.Max(0, Math.Floor(seconds));
			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
		}

		/// <summary>
		/// A countdown: "MM:SS" under an hour, "H:MM:SS" from an hour on. Negative counts show as
		/// "00:00".
		/// </summary>
		public static string Stopper(double seconds)
		{
			var total = (long)Math.Max(0, Math.Ceiling(seconds));
			return total >= 3600
				? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60)
				: string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", total / 60, total % 60);
		}

		/// <summary>
		/// "3-5", or just "3" when both ends are the same.
		/// </summary>
		public static string GetFormattedRange(long min, long max)
		{
			return min == max
				? min.ToString(CultureInfo.InvariantCulture)
				: min.ToString(CultureInfo.InvariantCulture) + "-" + max.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The colour as a rich-text tag value "#RRGGBBAA".
		/// </summary>
		public static string GetColorHash(UnityEngine.Color color)
		{
			UnityEngine.Color32 c = color;
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		public static string Date(DateTime date, string format)
		{
			return date.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Roman numerals for 1 to 3999; other numbers as digits.
		/// </summary>
		public static string ToRoman(int number)
		{
			if (number < 1 || number > 3999)
				return number.ToString(CultureInfo.InvariantCulture);
			int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			var sb = new StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				while (number >= values[i])
				{
					sb.Append(numerals[i]);
					number -= values[i];
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// "HeroPanelScreen" is "Hero Panel Screen"; runs of capitals stay together ("PVPArena"
		/// is "PVP Arena").
		/// </summary>
		public static string SplitCamelCase(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			return Regex.Replace(Regex.Replace(text, "([a-z0-9])([A-Z])", "$1 $2"), "([A-Z]+)([A-Z][a-z])", "$1 $2");
		}

		public static bool TryBase64Decode(string text, out byte[] bytes)
		{
			bytes = null;
			if (text == null)
				return false;
			try
			{
				bytes = Convert.FromBase64String(text);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// The decoded bytes, or null when the text is not base64.
		/// </summary>
		public static byte[] Base64DecodeToBytes(string text)
		{
			return TryBase64Decode(text, out var bytes) ? bytes : null;
		}

		/// <summary>
		/// Spells a number in letters the way spreadsheet columns are named: 1 is A, 26 is Z,
		/// 27 is AA, 404 is ON. Zero and negative numbers give "-" and the letters of their size.
		/// Report tools that blank out digits still tell such codes apart.
		/// </summary>
		public static string ToAlphaText(int number)
		{
			if (number == 0)
				return "-";
			var sb = new StringBuilder();
			long n = number < 0 ? -(long)number : number;
			while (n > 0)
			{
				n--;
				sb.Insert(0, (char)('A' + (int)(n % 26)));
				n /= 26;
			}
			if (number < 0)
				sb.Insert(0, '-');
			return sb.ToString();
		}
	}
}

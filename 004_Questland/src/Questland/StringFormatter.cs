using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// How the game writes numbers, times, sizes and tagged texts on screen.
	/// </summary>
	public static class StringFormatter
	{
		private static readonly string[] BigNumberSymbols = { "", "K", "M", "B", "T" };
		private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB" };

		private static readonly Regex NguiColorOpen = new Regex(@"\[([0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?)\]");
		private static readonly Regex NguiColorClose = new Regex(@"\[-\]");
		private static readonly Regex NguiStyle = new Regex(@"\[(/?)(b|i|u|s|sub|sup)\]");
		private static readonly Regex AnyTag = new Regex(@"<[^>]+>|\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?(?:b|i|u|s|sub|sup))\]");
		private static readonly Regex Amount = new Regex(@"\b(X)(\d+)|(\d+)([KMBT])\b");

		// NUMBERS: -----------------------------------------------------------------------------

		/// <summary>
		/// A stat as shown on screen: whole numbers with a space between thousands (12 345). With sign,
		/// positive values get a plus in front.
		/// </summary>
		public static string StatNumber(this long value, bool withSign = false)
		{
			var format = new NumberFormatInfo { NumberGroupSeparator = " ", NumberGroupSizes = new[] { 3 } };
			var text = value.ToString("#,0", format);
			return withSign && value > 0 ? "+" + text : text;
		}

		public static string StatNumber(this int value, bool withSign = false)
		{
			return StatNumber((long)value, withSign);
		}

		public static string StatNumber(this float value, bool withSign = false)
		{
			return StatNumber((long)Math.Round(value, MidpointRounding.AwayFromZero), withSign);
		}

		public static string StatNumber(this double value, bool withSign = false)
		{
			return StatNumber((long)Math.Round(value, MidpointRounding.AwayFromZero), withSign);
		}

		/// <summary>
		/// Large amounts cut to a symbol once they reach ten thousand: 9 999 stays, 12 500 is 12.5K,
		/// 3 000 000 is 3M. One decimal is kept, and dropped when it is zero.
		/// </summary>
		public static string BigNumberSymbolicated(this long value)
		{
			var negative = value < 0;
			double number = Math.Abs((double)value);
			if (number < 10000)
				return (negative ? "-" : "") + ((long)number).ToString(CultureInfo.InvariantCulture);

			int symbol = 0;
			while (number >= 1000 && symbol < BigNumberSymbols.Length - 1)
			{
				number /= 1000;
				symbol++;
			}

			var truncated = Math.Floor(number * 10) / 10;
			return (negative ? "-" : "") + truncated.ToString("0.#", CultureInfo.InvariantCulture) + BigNumberSymbols[symbol];
		}

		public static string BigNumberSymbolicated(this int value)
		{
			return BigNumberSymbolicated((long)value);
		}

		public static string BigNumberSymbolicated(this uint value)
		{
			return BigNumberSymbolicated((long)value);
		}

		public static string BigNumberSymbolicated(this float value)
		{
			return BigNumberSymbolicated((long)value);
		}

		public static string BigNumberSymbolicated(this double value)
		{
			return BigNumberSymbolicated((long)value);
		}

		/// <summary>
		/// The value rounded to the given decimals, without trailing zeros (2.50 is 2.5).
		/// </summary>
		public static string Round(float value, int decimals = 0)
		{
			return Round((double)value, decimals);
		}

		public static string Round(double value, int decimals = 0)
		{
			decimals = Mathf.Clamp(decimals, 0, 15);
			var rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
			return rounded.ToString("0." + new string('#', Math.Max(decimals, 1)), CultureInfo.InvariantCulture);
		}

		public static string AddLeadingZeros(int value, int length)
		{
			return value.ToString(CultureInfo.InvariantCulture).PadLeft(length, '0');
		}

		/// <summary>
		/// "min-max", or a single number when both ends are equal.
		/// </summary>
		public static string GetFormattedRange(int min, int max)
		{
			return min == max ? min.ToString(CultureInfo.InvariantCulture) : min + "-" + max;
		}

		public static string CombinedEffectStat(object type, float value)
		{
			return (value > 0 ? "+" : "") + Round(value, 1);
		}

		public static string ToRoman(int number)
		{
			if (number <= 0 || number >= 4000)
				return number.ToString(CultureInfo.InvariantCulture);

			int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			var builder = new StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				while (number >= values[i])
				{
					builder.Append(numerals[i]);
					number -= values[i];
				}
			}

			return builder.ToString();
		}

		// SIZES: -------------------------------------------------------------------------------

		/// <summary>
		/// A byte count in the largest unit that keeps it at one or more: 1536 is "1.5 KB".
		/// </summary>
		public static string BytesToHumanReadable(long bytes, int decimals = 1)
		{
			double size = bytes;
			int unit = 0;
			while (Math.Abs(size) >= 1024 && unit < ByteUnits.Length - 1)
			{
				size /= 1024;
				unit++;
			}

			return Round(size, decimals) + " " + ByteUnits[unit];
		}

		public static string BytesToHumanReadable(double bytes, int decimals = 1)
		{
			return BytesToHumanReadable((long)bytes, decimals);
		}

		/// <summary>
		/// A byte count always in kilobytes.
		/// </summary>
		public static string BytesToHumanReadableKb(long bytes, int decimals = 1)
		{
			return Round(bytes / 1024.0, decimals) + " KB";
		}

		public static string BytesToHumanReadableKb(double bytes, int decimals = 1)
		{
			return BytesToHumanReadableKb((long)bytes, decimals);
		}

		// TIME: --------------------------------------------------------------------------------

		/// <summary>
		/// A duration with a symbol per unit, e.g. "1d 2h 5m" or "45s". The largest unit comes first;
		/// a unit is left out when it is zero unless its "always" flag is set, and seconds are shown
		/// only below a day.
		/// </summary>
		public static string TimeWithSymbols(double seconds, bool alwaysDays = false, bool alwaysHours = false, bool alwaysMinutes = false, bool alwaysSeconds = false)
		{
			var total = (long)Math.Max(0, Math.Ceiling(seconds));
			long days = total / 86400;
			long hours = total % 86400 / 3600;
			long minutes = total % 3600 / 60;
			long secs = total % 60;

			var builder = new StringBuilder();
			Append(builder, days, "d", alwaysDays);
			Append(builder, hours, "h", alwaysHours);
			Append(builder, minutes, "m", alwaysMinutes);
			if (days == 0)
				Append(builder, secs, "s", alwaysSeconds);

			return builder.Length == 0 ? "0s" : builder.ToString();
		}

		private static void Append(StringBuilder builder, long value, string symbol, bool always)
		{
			if (value == 0 && !always)
				return;

			if (builder.Length > 0)
				builder.Append(' ');
			builder.Append(value).Append(symbol);
		}

		/// <summary>
		/// A countdown clock: "hh:mm:ss", or "mm:ss" below an hour.
		/// </summary>
		public static string Clock(double seconds)
		{
			var total = (long)Math.Max(0, Math.Ceiling(seconds));
			long hours = total / 3600;
			long minutes = total % 3600 / 60;
			long secs = total % 60;
			return hours > 0
				? string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", hours, minutes, secs)
				: string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", minutes, secs);
		}

		/// <summary>
		/// A short stopwatch: "m:ss".
		/// </summary>
		public static string Stopper(double seconds)
		{
			var total = (long)Math.Max(0, Math.Ceiling(seconds));
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", total / 60, total % 60);
		}

		/// <summary>
		/// How long ago a server timestamp (seconds) was, in its largest unit: "5m ago".
		/// </summary>
		public static string TimeTillNow(double timestamp)
		{
			var seconds = Math.Max(0, Timer.Timestamp() - timestamp);
			if (seconds < 60)
				return "<1m ago";
			if (seconds < 3600)
				return (long)(seconds / 60) + "m ago";
			if (seconds < 86400)
				return (long)(seconds / 3600) + "h ago";
			return (long)(seconds / 86400) + "d ago";
		}

		public static string Date(DateTime date, string format)
		{
			return date.ToString(format, CultureInfo.InvariantCulture);
		}

		// TEXT: --------------------------------------------------------------------------------

		/// <summary>
		/// The colour as an rgba hex for text tags, e.g. "#FF8000FF".
		/// </summary>
		public static string GetColorHash(Color color)
		{
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		/// <summary>
		/// Turns the old text tags ([ff0000]red[-], [b]bold[/b]) into rich text tags.
		/// </summary>
		public static string ConvertTagsFromNguiToUui(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text ?? string.Empty;

			text = NguiColorOpen.Replace(text, m => "<color=#" + m.Groups[1].Value + ">");
			text = NguiColorClose.Replace(text, "</color>");
			return NguiStyle.Replace(text, m => "<" + m.Groups[1].Value + m.Groups[2].Value + ">");
		}

		/// <summary>
		/// Converts the old tags of a text; a colour closed with [-] falls back to the given base colour.
		/// </summary>
		public static string ParseTags(this string text, Color baseColor)
		{
			if (string.IsNullOrEmpty(text))
				return text ?? string.Empty;

			text = NguiColorOpen.Replace(text, m => "<color=#" + m.Groups[1].Value + ">");
			text = NguiColorClose.Replace(text, "<color=" + GetColorHash(baseColor) + ">");
			return NguiStyle.Replace(text, m => "<" + m.Groups[1].Value + m.Groups[2].Value + ">");
		}

		public static string RemoveParsingTags(string text)
		{
			return string.IsNullOrEmpty(text) ? text ?? string.Empty : AnyTag.Replace(text, string.Empty);
		}

		/// <summary>
		/// In an upper-cased text, amounts keep their small letters: "X5" is "x5", "10K" is "10k".
		/// </summary>
		public static string FindAndChangeAmountToLowerCase(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return text ?? string.Empty;

			return Amount.Replace(text, m => m.Groups[1].Success
				? "x" + m.Groups[2].Value
				: m.Groups[3].Value + m.Groups[4].Value.ToLowerInvariant());
		}

		/// <summary>
		/// "CurrentScreen" is "Current Screen".
		/// </summary>
		public static string SplitCamelCase(string text)
		{
			return string.IsNullOrEmpty(text) ? text ?? string.Empty : Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
		}

		// STORAGE: -----------------------------------------------------------------------------

		public static bool TryBase64Decode(string text, out byte[] bytes)
		{
			bytes = null;
			if (string.IsNullOrEmpty(text))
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

		public static byte[] Base64DecodeToBytes(string text)
		{
			byte[] bytes;
			return TryBase64Decode(text, out bytes) ? bytes : null;
		}
	}
}

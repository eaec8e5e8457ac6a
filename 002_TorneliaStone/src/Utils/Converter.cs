using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Turns values read from server JSON (long, double, string, bool, lists of objects,
	/// dictionaries) into the types the game keeps. Numbers convert between each other and from
	/// their invariant-culture text; enums from their number or name; bools also from numbers
	/// (non-zero is true) and from "0"/"1"; strings from any value's invariant text. A list
	/// converts item by item into a List of the wanted item type. A failed conversion leaves the
	/// target as it was and reports false.
	/// </summary>
	public static class Converter
	{
		public static bool TryConvert<T>(object value, ref T result)
		{
			if (!TryConvert(value, typeof(T), out var converted))
				return false;
			result = (T)converted;
			return true;
		}

		public static bool TryConvert(object value, out int result)
		{
			result = 0;
			return TryConvert(value, ref result);
		}

		/// <summary>
		/// The converted value, or T's default when it cannot be converted.
		/// </summary>
		public static T ConvertToObject<T>(object value)
		{
			var result = default(T);
			TryConvert(value, ref result);
			return result;
		}

		/// <summary>
		/// The converted value, or null when it cannot be converted.
		/// </summary>
		public static object ConvertToObject(object value, Type type)
		{
			return TryConvert(value, type, out var converted) ? converted : null;
		}

		public static bool TryConvertDictValueTo<T>(string key, Dictionary<string, object> dict, ref T result)
		{
			if (dict == null || key == null || !dict.TryGetValue(key, out var value))
				return false;
			return TryConvert(value, ref result);
		}

		/// <summary>
		/// The value under the key converted, or T's default when missing or not convertible.
		/// </summary>
		public static T ConvertDictValueTo<T>(string key, Dictionary<string, object> dict)
		{
			var result = default(T);
			TryConvertDictValueTo(key, dict, ref result);
			return result;
		}

		/// <summary>
		/// The value under the key converted, or T's default; success tells whether it converted.
		/// </summary>
		public static T ConvertDictValueTo<T>(string key, Dictionary<string, object> dict, out bool success)
		{
			var result = default(T);
			success = TryConvertDictValueTo(key, dict, ref result);
			return result;
		}

		/// <summary>
		/// Field number index of a value cut into fields of the given bit width, lowest first:
		/// GetBits(0b01100_00011, 5, 1) is 12.
		/// </summary>
		public static uint GetBits(uint packed, int bits, int index)
		{
			var mask = bits >= 32 ? uint.MaxValue : (1u << bits) - 1;
			var shift = bits * index;
			return shift >= 32 ? 0 : (packed >> shift) & mask;
		}

		/// <summary>
		/// Packs the values into fields of the given width, the first value lowest; each value is
		/// cut to the field width.
		/// </summary>
		public static uint ValueFromBits(uint[] values, int bits)
		{
			uint packed = 0;
			var mask = bits >= 32 ? uint.MaxValue : (1u << bits) - 1;
			for (int i = 0; i < values.Length && bits * i < 32; i++)
				packed |= (values[i] & mask) << (bits * i);
			return packed;
		}

		public static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			if (value == null)
			{
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
					return false;
				return true;
			}

			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}

			try
			{
				if (target == typeof(string))
				{
					result = Convert.ToString(value, CultureInfo.InvariantCulture);
					return true;
				}

				if (target.IsEnum)
				{
					if (value is string name)
					{
						if (long.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
						{
							result = Enum.ToObject(target, number);
							return true;
						}
						result = Enum.Parse(target, name, true);
						return true;
					}
					result = Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}

				if (target == typeof(bool))
				{
					if (value is string text)
					{
						if (text == "0" || text == "1")
						{
							result = text == "1";
							return true;
						}
						result = bool.Parse(text);
						return true;
					}
					result = Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
					return true;
				}

				if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>) && value is IEnumerable items && !(value is string))
				{
					var itemType = target.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance(target);
					foreach (var item in items)
					{
						if (!TryConvert(item, itemType, out var convertedItem))
							return false;
						list.Add(convertedItem);
					}
					result = list;
					return true;
				}

				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				{
					result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception)
			{
				result = null;
				return false;
			}

			return false;
		}
	}
}

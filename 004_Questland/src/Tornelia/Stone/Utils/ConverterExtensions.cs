using System.Collections.Generic;

namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// Converter's conversions called on the value itself, for values read from server JSON.
    /// </summary>
    public static class ConverterExtensions
    {
        /// <summary>The converted value, or T's default when it cannot be converted.</summary>
        public static T ConvertToObject<T>(this object value)
        {
            return Converter.ConvertToObject<T>(value);
        }

        /// <summary>False, leaving result as it was, when the value cannot be converted.</summary>
        public static bool TryConvert<T>(this object value, ref T result)
        {
            return Converter.TryConvert(value, ref result);
        }

        /// <summary>The list converted item by item; empty when it cannot be converted.</summary>
        public static List<T> ConvertToList<T>(this List<object> list)
        {
            return Converter.ConvertToObject<List<T>>(list) ?? new List<T>();
        }
    }
}

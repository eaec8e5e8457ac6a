using System;

namespace Questland
{
    /// <summary>
    /// Enum values from the names the server and settings store, and back.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The value named by <paramref name="value"/>, ignoring case; throws on a name the enum
        /// does not have.
        /// </summary>
        public static T FromString<T>(this string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return (T)Enum.Parse(typeof(T), value.Trim(), true);
        }

        /// <summary>
        /// The value named by <paramref name="value"/>, or the enum's default for an empty or
        /// unknown name.
        /// </summary>
        public static T FromStringOrDefault<T>(string value) where T : struct
        {
            if (string.IsNullOrEmpty(value))
                return default(T);

            T result;
            return Enum.TryParse(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result) ? result : default(T);
        }

        public static string NameFromEnum(Enum value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}

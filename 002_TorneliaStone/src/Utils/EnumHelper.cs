using System;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Enum values from the names the server and the settings write, letter case ignored.
	/// </summary>
	public static class EnumHelper
	{
		/// <summary>
		/// Throws ArgumentException for a name the enum does not have.
		/// </summary>
		public static T FromString<T>(string name)
		{
			if (name == null)
				throw new ArgumentException("No name for " + typeof(T).Name);

			return (T)Enum.Parse(typeof(T), name.Trim(), true);
		}

		/// <summary>
		/// The enum's default value for a missing or unknown name.
		/// </summary>
		public static T FromStringOrDefault<T>(string name)
		{
			if (name == null || !typeof(T).IsEnum)
				return default(T);

			try
			{
				return (T)Enum.Parse(typeof(T), name.Trim(), true);
			}
			catch (ArgumentException)
			{
				return default(T);
			}
		}

		public static string NameFromEnum(Enum value)
		{
			return value == null ? string.Empty : value.ToString();
		}
	}
}

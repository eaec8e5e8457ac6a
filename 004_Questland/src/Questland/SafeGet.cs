/*
 * Reads typed values from a loosely typed string-to-object dictionary without throwing. Each
 * getter first calls VerifyKey, which rejects a null dictionary, empty key, missing key or null
 * value. On that failure, a failed parse or a wrong type, the getter logs and returns its default
 * or a new empty collection.
 */
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;

namespace Questland {
	public class SafeGet {
		/// <summary>
		/// Bad arguments are logged as errors, while a missing key or null value is logged as a
		/// warning. A true result guarantees data[key] can be dereferenced.
		/// </summary>
		public static bool VerifyKey(Dictionary<string, object> data, string key) {
			if (data is null) {
				Log.Message(MessageType.Error, "null data (key: " + key + ")");
				return false;
			}
			if (string.IsNullOrEmpty(key)) {
				Log.Message(MessageType.Error, "null key");
				return false;
			}
			if (!data.ContainsKey(key)) {
				Log.Message(MessageType.Warning, "data doesn't contain key: " + key);
				return false;
			}
			if (data[key] is null) {
				Log.Message(MessageType.Warning, "data value is null: " + key);
				return false;
			}
			return true;
		}

		public static string ToString(Dictionary<string, object> data, string key, string defaultValue = "") {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			// An empty string is still returned, only with a warning; defaultValue applies only
			// when VerifyKey fails.
			if (string.IsNullOrEmpty(data[key].ToString())) {
				Log.Message(MessageType.Warning, "null or empty data (key: " + key + ")");
			}
			return data[key].ToString();
		}

		/// <summary>
		/// Parses the value's text with EnumHelper.FromString; any exception is swallowed and
		/// defaultValue returned.
		/// </summary>
		public static T ToEnum<T>(Dictionary<string, object> data, string key, T defaultValue = default(T)) {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			try {
				return EnumHelper.FromString<T>(data[key].ToString());
			} catch {
				Log.Message(MessageType.Error, "cannot parse enum (" + typeof(T) + "): " + data[key]);
				return defaultValue;
			}
		}

		public static int ToInt(Dictionary<string, object> data, string key, int defaultValue = 0) {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			// Works on the value's text, so a boxed long 42 and the string "42" both give 42,
			// while "4.2" fails and yields defaultValue.
			if (int.TryParse(data[key].ToString(), out int value)) {
				return value;
			} else {
				Log.Message(MessageType.Error, "cannot parse int data: " + data[key] + " (key: " + key + ")");
				return defaultValue;
			}
		}

		public static uint ToUInt(Dictionary<string, object> data, string key, uint defaultValue = 0) {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			// Negative text such as "-1" fails to parse and yields defaultValue.
			if (uint.TryParse(data[key].ToString(), out uint value)) {
				return value;
			} else {
				Log.Message(MessageType.Error, "cannot parse uint data: " + data[key] + " (key: " + key + ")");
				return defaultValue;
			}
		}

		public static bool TryValue<T>(Dictionary<string, object> data, string key, out T result) {
			// Setting result first assigns the out value on every failure path.
			result = default(T);
			if (!VerifyKey(data, key)) {
				return false;
			}
			try {
				// Any exception from Converter.ConvertToObject becomes false, with the expected
				// and actual types logged.
				result = (T)Converter.ConvertToObject(data[key], typeof(T));
			} catch {
				Log.Message(MessageType.Error, "cannot parse data key: " + key + " ==> " + data[key] + "\nexpected type : " + typeof(T) + "\ncurrent type  : " + data[key].GetType());
				return false;
			}
			return true;
		}

		public static float ToFloat(Dictionary<string, object> data, string key, float defaultValue = 0) {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			// The single-argument TryParse reads numbers in the current culture's format.
			if (float.TryParse(data[key].ToString(), out float value)) {
				return value;
			} else {
				Log.Message(MessageType.Error, "cannot parse float data: " + data[key] + " (key: " + key + ")");
				return defaultValue;
			}
		}

		public static double ToDouble(Dictionary<string, object> data, string key, double defaultValue = 0) {
			if (!VerifyKey(data, key)) {
				return defaultValue;
			}
			if (double.TryParse(data[key].ToString(), out double value)) {
				return value;
			} else {
				Log.Message(MessageType.Error, "cannot parse double data: " + data[key] + " (key: " + key + ")");
				return defaultValue;
			}
		}

		public static Dictionary<string, object> ToDict(Dictionary<string, object> data, string key) {
			if (!VerifyKey(data, key)) {
				return new Dictionary<string, object>();
			}
			// Needs the exact type, so other dictionary types yield a new empty one. A match
			// returns the stored instance itself, so edits change data.
			if (data[key].GetType() == typeof(Dictionary<string, object>)) {
				return (Dictionary<string, object>)data[key];
			} else {
				Log.Message(MessageType.Error, "data has wrong type, should be dictionary: " + data[key].GetType() + " (key: " + key + ")");
				return new Dictionary<string, object>();
			}
		}

		public static List<object> ToList(Dictionary<string, object> data, string key) {
			if (!VerifyKey(data, key)) {
				return new List<object>();
			}
			// Same exact-type rule: a List<int> is rejected, and a match is the stored list, not a
			// copy.
			if (data[key].GetType() == typeof(List<object>)) {
				return (List<object>)data[key];
			} else {
				Log.Message(MessageType.Error, "data has wrong type, should be list: " + data[key].GetType() + " (key: " + key + ")");
				return new List<object>();
			}
		}
	}
}

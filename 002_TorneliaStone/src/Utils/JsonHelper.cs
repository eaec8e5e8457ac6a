/*
 * Wraps Newtonsoft.Json for writing and reading JSON, reporting errors through the framework log.
 * Reading parses the text into a JToken and converts it to the plain tree. That tree is returned
 * when it already has the requested type; otherwise Newtonsoft converts the token to T.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// JSON text to and from objects. Read objects and arrays come back as plain
	/// Dictionary&lt;string, object&gt; and List&lt;object&gt; trees (whole numbers as long, others
	/// as double), the shapes the parsers walk; a text that cannot be read gives the type's default.
	/// </summary>
	public static class JsonHelper
	{
		public static string Serialize(object value, bool pretty = false)
		{
			return JsonConvert.SerializeObject(value, pretty ? Formatting.Indented : Formatting.None);
		}

		public static bool TrySerialize(object value, out string json, bool pretty = false)
		{
			try
			{
				json = Serialize(value, pretty);
				return true;
			}
			catch (Exception e)
			{
				// Inside Tornelia.Stone.Utils this GLog resolves to Tornelia.Stone.GLog, which is
				// found in an enclosing namespace before the global one.
				GLog.Warning("Can't serialize to json: " + e.Message);
				json = null;
				return false;
			}
		}

		public static T Deserialize<T>(string json, bool logErrors = true)
		{
			T result;
			// Deserialize logs failures by default, while TryDeserialize does not.
			if (TryDeserialize(json, out result, logErrors))
				return result;

			return default(T);
		}

		public static bool TryDeserialize<T>(string json, out T result, bool logErrors = false)
		{
			result = default(T);
			if (string.IsNullOrEmpty(json))
				return false;

			try
			{
				var token = JToken.Parse(json);
				var plain = ToPlain(token);
				// A T of object or Dictionary<string, object> takes the plain tree directly. A
				// top-level number requested as int is a long here, so it falls through to
				// ToObject.
				if (plain is T)
				{
					result = (T)plain;
					return true;
				}

				if (plain == null)
					return !typeof(T).IsValueType;

				result = token.ToObject<T>();
				return true;
			}
			catch (Exception e)
			{
				if (logErrors)
					GLog.Warning("Can't deserialize json: " + e.Message);
				return false;
			}
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
						dictionary[property.Name] = ToPlain(property.Value);
					return dictionary;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token)
						list.Add(ToPlain(item));
					return list;
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					// Strings and every remaining token type come back as their text.
					return token.ToString();
			}
		}
	}
}

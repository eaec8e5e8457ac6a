using System;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// Fields of a POST request, sent url-encoded in the order they were added. Adding a field
	/// twice sends it twice.
	/// </summary>
	public class StoneWWWForm
	{
		private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public const string CONTENT_TYPE = "application/x-www-form-urlencoded";

		public IList<KeyValuePair<string, string>> Fields
		{
			get { return _fields.AsReadOnly(); }
		}

		public void AddField(string fieldName, string value)
		{
			_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}

		public void AddField(string fieldName, int value)
		{
			AddField(fieldName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddField(string fieldName, long value)
		{
			AddField(fieldName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public string GetField(string fieldName)
		{
			for (int i = _fields.Count - 1; i >= 0; i--)
				if (_fields[i].Key == fieldName)
					return _fields[i].Value;
			return null;
		}

		public string ToUrlEncoded()
		{
			var sb = new StringBuilder();
			foreach (var field in _fields)
			{
				if (sb.Length > 0)
					sb.Append('&');
				sb.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
			}
			return sb.ToString();
		}

		public byte[] Data
		{
			get { return Encoding.UTF8.GetBytes(ToUrlEncoded()); }
		}
	}
}

using System;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// A named value the request reports to analytics once it succeeds.
	/// </summary>
	public class AnalyticsParameter<T>
	{
		public string Name;
		public T Value;
	}

	/// <summary>
	/// Fields of a POST request, sent url-encoded in the order they were added (multipart once
	/// binary data is added). Adding a field twice sends it twice.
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

		/// <summary>
		/// Adds the field; with addToAnalytics it is also reported as a parameter of the request's
		/// analytics event once the request succeeds.
		/// </summary>
		public void AddField(string fieldName, string value, bool addToAnalytics)
		{
			AddField(fieldName, value);
			if (addToAnalytics)
				AddAnalyticsParameter(fieldName, value);
		}

		public void AddField(string fieldName, int value, bool addToAnalytics)
		{
			AddField(fieldName, value);
			if (addToAnalytics)
				AddAnalyticsParameter(fieldName, value);
		}

		public void AddField(string fieldName, long value, bool addToAnalytics)
		{
			AddField(fieldName, value);
			if (addToAnalytics)
				AddAnalyticsParameter(fieldName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		private readonly List<KeyValuePair<string, byte[]>> _binary = new List<KeyValuePair<string, byte[]>>();

		public List<AnalyticsParameter<int>> AnalyticsIntParameters { get; } = new List<AnalyticsParameter<int>>();
		public List<AnalyticsParameter<string>> AnalyticsStringParameters { get; } = new List<AnalyticsParameter<string>>();

		public void AddAnalyticsParameter(string name, int value)
		{
			AnalyticsIntParameters.Add(new AnalyticsParameter<int> { Name = name, Value = value });
		}

		public void AddAnalyticsParameter(string name, string value)
		{
			AnalyticsStringParameters.Add(new AnalyticsParameter<string> { Name = name, Value = value });
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			_binary.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0]));
		}

		public bool HasBinaryData
		{
			get { return _binary.Count > 0; }
		}

		/// <summary>
		/// The fields and the binary parts as multipart/form-data; each binary part is sent as a
		/// file named after its field.
		/// </summary>
		public System.Net.Http.MultipartFormDataContent ToMultipart()
		{
			var content = new System.Net.Http.MultipartFormDataContent();
			foreach (var field in _fields)
				content.Add(new System.Net.Http.StringContent(field.Value, Encoding.UTF8), field.Key);
			foreach (var part in _binary)
				content.Add(new System.Net.Http.ByteArrayContent(part.Value), part.Key, part.Key);
			return content;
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

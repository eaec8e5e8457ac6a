using System;
using System.Collections.Specialized;

namespace Questland
{
    public static class UriExtensions
    {
        /// <summary>
        /// Returns null, not an empty collection, when there is no query. Values are not
        /// URL-decoded.
        /// </summary>
        public static NameValueCollection GetQueryParams(this Uri instance)
        {
            var query = instance.Query;
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }
            var json = new NameValueCollection();
            var queryd = (query[0] == '?' ? query.Substring(1) : query).Split('&');

            var i = 0;
            var len = queryd.Length;

            while (i < len)
            {
                var currEntry = queryd[i];
                var index = currEntry.IndexOf("=", StringComparison.Ordinal);
                var key = index < 0 ? currEntry : currEntry.Substring(0, index);
                // A key without '=' maps to an empty string. For a repeated key, the last value
                // wins.
                json[key] = index < 0 ? string.Empty : currEntry.Substring(index + 1);
                i++;
            }

            return json;
        }
    }
}

/*
 * Splits a URI's query string into a name/value collection.
 */
using System;
using System.Collections.Specialized;

namespace Questland
{
    public static class UriExtensions
    {
        public static NameValueCollection GetQueryParams(this Uri instance)
        {
            var query = instance.Query;
            // Returns null rather than an empty collection when the URI has no query.
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }
            var queryParams = new NameValueCollection();
            // The leading '?' is dropped before splitting on '&'.
            var queryEntries = (query[0] == '?' ? query.Substring(1) : query).Split('&');

            var i = 0;
            var len = queryEntries.Length;

            while (i < len)
            {
                var currEntry = queryEntries[i];
                var index = currEntry.IndexOf("=", StringComparison.Ordinal);
                // Values are not percent-decoded. "a=1&b&a=2" yields a = "2", because a later key
                // replaces an earlier one, and b = "".
                var key = index < 0 ? currEntry : currEntry.Substring(0, index);
                queryParams[key] = index < 0 ? string.Empty : currEntry.Substring(index + 1);
                i++;
            }

            return queryParams;
        }
    }
}

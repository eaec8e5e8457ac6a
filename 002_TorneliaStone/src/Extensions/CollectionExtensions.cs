using System.Collections.Generic;

namespace Tornelia.Stone.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// The pairs of a dictionary as a copy, so the dictionary may be changed while the copy is
		/// walked.
		/// </summary>
		public static List<KeyValuePair<TKey, TValue>> Each<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			return dictionary == null
				? new List<KeyValuePair<TKey, TValue>>()
				: new List<KeyValuePair<TKey, TValue>>(dictionary);
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Text;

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

		/// <summary>
		/// Adds the item unless the list holds it already.
		/// </summary>
		/// <returns>true when it was added.</returns>
		public static bool AddUnique<T>(this List<T> list, T item)
		{
			if (list.Contains(item))
				return false;
			list.Add(item);
			return true;
		}

		/// <summary>
		/// Every item of a collection for the log: "[a, b, c]", nested collections in the same
		/// way, null as "null".
		/// </summary>
		public static string ToStringFull(this IEnumerable collection)
		{
			if (collection == null)
				return "null";
			var sb = new StringBuilder("[");
			var first = true;
			foreach (var item in collection)
			{
				if (!first)
					sb.Append(", ");
				first = false;
				sb.Append(item == null ? "null" : item is IEnumerable inner && !(item is string) ? inner.ToStringFull() : item.ToString());
			}
			return sb.Append(']').ToString();
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Stone.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// The items of a collection (the pairs of a dictionary) as a copy, so the collection may
		/// be changed while the copy is walked; null gives an empty list.
		/// </summary>
		public static List<T> Each<T>(this IEnumerable<T> items)
		{
			return items == null ? new List<T>() : new List<T>(items);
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

using System.Collections.Generic;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// A set that several threads may use at once: each call takes the set's lock.
	/// </summary>
	public class ConcurrentHashSet<T>
	{
		private readonly HashSet<T> _items = new HashSet<T>();

		public int Count
		{
			get
			{
				lock (_items)
					return _items.Count;
			}
		}

		public bool Add(T item)
		{
			lock (_items)
				return _items.Add(item);
		}

		public bool Remove(T item)
		{
			lock (_items)
				return _items.Remove(item);
		}

		public bool Contains(T item)
		{
			lock (_items)
				return _items.Contains(item);
		}
	}
}

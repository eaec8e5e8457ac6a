using System.Collections;
using System.Collections.Generic;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// A dictionary guarded by one lock. Keys and values are handed out as array snapshots, so a
	/// caller can walk them while other threads keep writing.
	/// </summary>
	public class ConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

		public int Count
		{
			get { lock (_items) return _items.Count; }
		}

		public TValue this[TKey key]
		{
			get { lock (_items) return _items[key]; }
			set { lock (_items) _items[key] = value; }
		}

		/// <summary>
		/// A copy of the values at the time of the call.
		/// </summary>
		public TValue[] Values
		{
			get
			{
				lock (_items)
				{
					var values = new TValue[_items.Count];
					_items.Values.CopyTo(values, 0);
					return values;
				}
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_items) return _items.TryGetValue(key, out value);
		}

		public bool ContainsKey(TKey key)
		{
			lock (_items) return _items.ContainsKey(key);
		}

		public bool Remove(TKey key)
		{
			lock (_items) return _items.Remove(key);
		}

		public void Clear()
		{
			lock (_items) _items.Clear();
		}

		public TKey[] GetKeysArray()
		{
			lock (_items)
			{
				var keys = new TKey[_items.Count];
				_items.Keys.CopyTo(keys, 0);
				return keys;
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			List<KeyValuePair<TKey, TValue>> snapshot;
			lock (_items) snapshot = new List<KeyValuePair<TKey, TValue>>(_items);
			return snapshot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

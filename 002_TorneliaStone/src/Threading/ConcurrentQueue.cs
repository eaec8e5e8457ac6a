using System;
using System.Collections;
using System.Collections.Generic;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// A first-in first-out queue guarded by one lock. Enumeration walks a snapshot, front first.
	/// Dequeue on an empty queue returns default instead of throwing.
	/// </summary>
	public class ConcurrentQueue<T> : IEnumerable<T>
	{
		private readonly LinkedList<T> _items = new LinkedList<T>();

		public int Count
		{
			get { lock (_items) return _items.Count; }
		}

		public void Enqueue(T item)
		{
			lock (_items) _items.AddLast(item);
		}

		/// <summary>
		/// Puts the item in front of the first queued item that matches the predicate, or at the
		/// back when none does. Items ahead of that point keep their order.
		/// </summary>
		public void EnqueueBefore(T item, Func<T, bool> predicate)
		{
			lock (_items)
			{
				for (var node = _items.First; node != null; node = node.Next)
				{
					if (predicate(node.Value))
					{
						_items.AddBefore(node, item);
						return;
					}
				}
				_items.AddLast(item);
			}
		}

		public void EnqueueFirst(T item)
		{
			lock (_items) _items.AddFirst(item);
		}

		/// <summary>
		/// The front item without removing it; default when the queue is empty.
		/// </summary>
		public T Peek()
		{
			lock (_items) return _items.Count == 0 ? default(T) : _items.First.Value;
		}

		public T Dequeue()
		{
			lock (_items)
			{
				if (_items.Count == 0)
					return default(T);
				var value = _items.First.Value;
				_items.RemoveFirst();
				return value;
			}
		}

		public bool TryDequeue(out T item)
		{
			lock (_items)
			{
				if (_items.Count == 0)
				{
					item = default(T);
					return false;
				}
				item = _items.First.Value;
				_items.RemoveFirst();
				return true;
			}
		}

		public void Clear()
		{
			lock (_items) _items.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			List<T> snapshot;
			lock (_items) snapshot = new List<T>(_items);
			return snapshot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

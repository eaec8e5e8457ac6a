using System;
using System.Collections.Generic;

namespace Tornelia.Stone.Extensions
{
	public static class ListExtensions
	{
		/// <summary>
		/// The middle value of the sorted items; with an even count, the mean of the two middle values.
		/// An empty list gives 0.
		/// </summary>
		public static float Median(this List<float> list)
		{
			if (list == null || list.Count == 0)
				return 0f;

			var sorted = new List<float>(list);
			sorted.Sort();

			int middle = sorted.Count / 2;
			if (sorted.Count % 2 == 1)
				return sorted[middle];

			return (sorted[middle - 1] + sorted[middle]) / 2f;
		}
	}

	public static class HashExtensions
	{
		/// <summary>
		/// Walks a set through its own struct enumerator, so no enumerator object is allocated.
		/// </summary>
		public struct GCFreeEnumerator<T> : IDisposable
		{
			private HashSet<T>.Enumerator _enumerator;
			private readonly bool _valid;

			public GCFreeEnumerator(HashSet<T> set)
			{
				_valid = set != null;
				_enumerator = _valid ? set.GetEnumerator() : default(HashSet<T>.Enumerator);
			}

			public T Current
			{
				get { return _enumerator.Current; }
			}

			public bool MoveNext()
			{
				return _valid && _enumerator.MoveNext();
			}

			public GCFreeEnumerator<T> GetEnumerator()
			{
				return this;
			}

			public void Dispose()
			{
				if (_valid)
					_enumerator.Dispose();
			}
		}

		public static GCFreeEnumerator<T> Each<T>(this HashSet<T> set)
		{
			return new GCFreeEnumerator<T>(set);
		}
	}
}

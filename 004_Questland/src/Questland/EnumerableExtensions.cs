/*
 * Lazy Fisher–Yates shuffle: the source is copied when enumeration starts, then each step yields a
 * random element from the unvisited tail and moves the element at i into the freed slot.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
	public static class EnumerableExtensions
	{
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source) {
			return Shuffle(source, new Random());
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng) {
			return ShuffleIterator(source, rng);
		}

		private static IEnumerable<T> ShuffleIterator<T>(this IEnumerable<T> source, Random rng) {
			var buffer = new List<T>(source);
			for (int i = 0; i < buffer.Count; i++) {
				int j = rng.Next(i, buffer.Count);
				yield return buffer[j];

				buffer[j] = buffer[i];
			}
		}
	}
}

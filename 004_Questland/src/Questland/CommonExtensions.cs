using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Call-site forms of helpers that live elsewhere in the game and the framework.
	/// </summary>
	public static class CommonExtensions
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Puts the transform and everything under it on the layer.</summary>
		public static void SetLayer(this Transform root, int layer)
		{
			ResourceLoader.SetLayer(root, layer);
		}

		/// <summary>Puts the object and everything under it on the layer.</summary>
		public static void SetLayerRecursive(this GameObject root, int layer)
		{
			ResourceLoader.SetLayer(root, layer);
		}

		/// <summary>"CurrentScreen" is "Current Screen".</summary>
		public static string SplitCamelCase(this string text)
		{
			return StringFormatter.SplitCamelCase(text);
		}

		public static bool IsInScreenRange(this Vector3 worldPosition)
		{
			return QLUIUtils.IsInScreenRange(worldPosition);
		}

		/// <summary>The value under the key, or the value type's default when the key is absent.</summary>
		public static TValue TryGetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			TValue value;
			return dictionary != null && dictionary.TryGetValue(key, out value) ? value : default(TValue);
		}

		/// <summary>The first queued item that matches, left in the queue; default when none does.</summary>
		public static T Peek<T>(this Tornelia.Stone.Threading.ConcurrentQueue<T> queue, Func<T, bool> match)
		{
			return queue == null ? default(T) : queue.FirstOrDefault(match);
		}

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
		{
			return source ?? Enumerable.Empty<T>();
		}

		/// <summary>The nearest whole number.</summary>
		public static int Round(this float value)
		{
			return Mathf.RoundToInt(value);
		}

		/// <summary>Shows the group when true, hides it when false.</summary>
		public static void Enable(this CanvasGroup group, bool enable)
		{
			if (enable)
				group.Enable();
			else
				group.Disable();
		}

		/// <summary>Whole seconds since 1970-01-01 UTC.</summary>
		public static long toEpochTime(this DateTime time)
		{
			return (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
		}
	}
}

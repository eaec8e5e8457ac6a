using System;
using UnityEngine;

namespace Tornelia.Stone
{
	/// <summary>
	/// Math library.
	/// </summary>
	public static class GMath
	{
		/// <summary>
		/// Rounds value
		/// </summary>
		public static int Round(float value) {
			// Midpoints go away from zero, so 2.5 gives 3 and -2.5 gives -3. Plain Math.Round
			// would give 2 and -2.
			return (int) Math.Round(value, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Generates random float value from a specified range.
		/// </summary>
		/// <param name="minInclusive">Min inclusive range value.</param>
		/// <param name="maxInclusive">Max inclusive range value.</param>
		public static float RandomFloat(float minInclusive, float maxInclusive) {
			return UnityEngine.Random.Range(minInclusive, maxInclusive);
		}

		/// <summary>
		/// Generates random int value from a specified range.
		/// </summary>
		/// <param name="minInclusive">Min inclusive range value.</param>
		/// <param name="maxExclusive">Max exclusive range value.</param>
		public static int RandomInt(int minInclusive, int maxExclusive) {
			return UnityEngine.Random.Range(minInclusive, maxExclusive);
		}

		/// <summary>
		/// Generates true or false depends on specified player's percent chance value.
		/// </summary>
		/// <param name="chancePct">Chance value.</param>
		public static bool RandomChancePct(float chancePct) {
			var r = RandomFloat(0, 100);
			// Both ends are inclusive. A chance of 100 or more always passes, and a negative
			// chance never does.
			return r <= chancePct;
		}
		
		/// <summary>
		/// Generates true or false depends on specified player's unit chance value.
		/// </summary>
		/// <param name="chanceUnit">Chance value.</param>
		public static bool RandomChanceUnit(float chanceUnit) {
			var r = RandomFloat(0f, 1f);
			// Same rule on 0..1: a chance of 1 or more always passes.
			return r <= chanceUnit;
		}

		/// <summary>
		/// Compares one float number with another.
		/// </summary>
		/// <param name="a">First value.</param>
		/// <param name="b">Second value.</param>
		/// <param name="precision">Precision of comparison.</param>
		public static bool AlmostEquals(this float a, float b, float precision = float.Epsilon) {
			// With the default float.Epsilon this is in practice an exact comparison. Pass a
			// larger precision for tolerance.
			return Mathf.Abs(a - b) <= precision;
		}

		/// <summary>
		/// Checks if value is in range.
		/// </summary>
		/// <param name="minExclusive">Min value. Exclusive.</param>
		/// <param name="maxIncusive">>Max value. Incusive</param>
		public static bool InRange(this float value, float minExclusive, float maxIncusive) {
			return value > minExclusive && value <= maxIncusive;
		}
	}
}

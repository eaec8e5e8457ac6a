using System;
using System.Collections.Generic;

namespace Questland
{
	/// <summary>
	/// The game's clock and its named countdowns. The timestamp (Unix seconds) is taken once a
	/// frame by GenerateTimestamp, so everything in one frame compares against the same time; each
	/// countdown is kept per TimerType with an end time and an action run once when it ends, from
	/// UpdateTimers.
	/// </summary>
	public static class Timer
	{
		private class Countdown
		{
			public double EndTimestamp;
			public Action OnEnd;
		}

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly Dictionary<TimerType, Countdown> Countdowns = new Dictionary<TimerType, Countdown>();
		private static readonly Random Random = new Random();
		private static double _timestamp;

		/// <summary>Raised by GenerateTimestamp with the seconds passed since the previous one.</summary>
		public static event Action<double> LastTimestampUpdateDiff;

		public static void GenerateTimestamp()
		{
			var now = (DateTime.UtcNow - UnixEpoch).TotalSeconds;
			var previous = _timestamp;
			_timestamp = now;
			if (previous > 0 && now > previous && LastTimestampUpdateDiff != null)
			{
				LastTimestampUpdateDiff(now - previous);
			}
		}

		/// <summary>The timestamp of the current frame, in Unix seconds.</summary>
		public static double Timestamp()
		{
			if (_timestamp <= 0)
			{
				GenerateTimestamp();
			}
			return _timestamp;
		}

		/// <summary>Starts a countdown of the given seconds unless one of that type is running.</summary>
		public static void AddTimer(TimerType type, double seconds, Action onEnd = null)
		{
			if (Countdowns.ContainsKey(type))
			{
				return;
			}
			Countdowns[type] = new Countdown { EndTimestamp = Timestamp() + seconds, OnEnd = onEnd };
		}

		/// <summary>Starts the countdown, or moves the end and the action of the running one.</summary>
		public static void AddOrUpdateTimer(TimerType type, double seconds, Action onEnd = null)
		{
			Countdown countdown;
			if (!Countdowns.TryGetValue(type, out countdown))
			{
				countdown = new Countdown();
				Countdowns[type] = countdown;
			}
			countdown.EndTimestamp = Timestamp() + seconds;
			countdown.OnEnd = onEnd;
		}

		/// <summary>Drops the running countdown of the type and starts it again.</summary>
		public static void ResetTimer(TimerType type, double seconds, Action onEnd = null)
		{
			Countdowns.Remove(type);
			Countdowns[type] = new Countdown { EndTimestamp = Timestamp() + seconds, OnEnd = onEnd };
		}

		public static bool HasTimer(TimerType type)
		{
			return Countdowns.ContainsKey(type);
		}

		/// <summary>Whole seconds left, rounded up; 0 when the countdown is not running.</summary>
		public static int GetSecondsLeft(TimerType type)
		{
			Countdown countdown;
			if (!Countdowns.TryGetValue(type, out countdown))
			{
				return 0;
			}
			var left = countdown.EndTimestamp - Timestamp();
			return left > 0 ? (int)Math.Ceiling(left) : 0;
		}

		public static void RemoveTimer(TimerType type)
		{
			Countdowns.Remove(type);
		}

		public static void RemoveAllTimers()
		{
			Countdowns.Clear();
		}

		/// <summary>
		/// Ends the countdowns whose time has come: each is removed before its action runs, so the
		/// action may start it again.
		/// </summary>
		public static void UpdateTimers()
		{
			if (Countdowns.Count == 0)
			{
				return;
			}
			var now = Timestamp();
			List<TimerType> ended = null;
			foreach (var pair in Countdowns)
			{
				if (pair.Value.EndTimestamp <= now)
				{
					(ended ?? (ended = new List<TimerType>())).Add(pair.Key);
				}
			}
			if (ended == null)
			{
				return;
			}
			for (var i = 0; i < ended.Count; i++)
			{
				Countdown countdown;
				if (!Countdowns.TryGetValue(ended[i], out countdown) || countdown.EndTimestamp > now)
				{
					continue;
				}
				Countdowns.Remove(ended[i]);
				if (countdown.OnEnd != null)
				{
					countdown.OnEnd();
				}
			}
		}

		/// <summary>The local date and time of a Unix timestamp in seconds.</summary>
		public static DateTime DateFromTimestamp(double timestamp)
		{
			return UnixEpoch.AddSeconds(timestamp).ToLocalTime();
		}

		public static DateTime UnixTimeStampToDateTime(double timestamp)
		{
			return UnixEpoch.AddSeconds(timestamp).ToLocalTime();
		}

		/// <summary>A random number from min up to, but not including, max.</summary>
		public static int RandomInt(int min, int max)
		{
			return Random.Next(min, max);
		}
	}
}

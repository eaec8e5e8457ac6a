using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Tornelia.Stone
{
	/// <summary>
	/// Times code blocks by name: <c>using (ProfilerFactory.GetAndStartProfiler("name")) { … }</c>.
	/// Every sample is added to its name's count, total and longest time. A sample started with
	/// logSlow that lasts longer than <see cref="SlowSampleMs"/> is also logged as a warning.
	/// </summary>
	public static class ProfilerFactory
	{
		public class Totals
		{
			public int Count;
			public double TotalMs;
			public double MaxMs;
		}

		public static double SlowSampleMs = 50;

		/// <summary>
		/// While false, blocks are not timed at all.
		/// </summary>
		public static bool ProfilingEnabled = true;

		private static readonly IDisposable Nothing = new NoSample();

		private static readonly Dictionary<string, Totals> Samples = new Dictionary<string, Totals>();

		public static IDisposable GetAndStartProfiler(string name, bool logSlow = false)
		{
			return ProfilingEnabled ? new Sample(name, logSlow) : Nothing;
		}

		public static Totals Get(string name)
		{
			lock (Samples)
			{
				return Samples.TryGetValue(name, out var totals)
					? new Totals { Count = totals.Count, TotalMs = totals.TotalMs, MaxMs = totals.MaxMs }
					: new Totals();
			}
		}

		public static string GetReport()
		{
			var sb = new StringBuilder();
			lock (Samples)
			{
				foreach (var kv in Samples.OrderByDescending(kv => kv.Value.TotalMs))
					sb.AppendFormat("{0}: {1} x, {2:F2} ms total, {3:F2} ms max\n", kv.Key, kv.Value.Count, kv.Value.TotalMs, kv.Value.MaxMs);
			}
			return sb.ToString();
		}

		public static void Clear()
		{
			lock (Samples)
				Samples.Clear();
		}

		private static void Add(string name, double ms, bool logSlow)
		{
			lock (Samples)
			{
				if (!Samples.TryGetValue(name, out var totals))
					Samples[name] = totals = new Totals();
				totals.Count++;
				totals.TotalMs += ms;
				totals.MaxMs = Math.Max(totals.MaxMs, ms);
			}

			if (logSlow && ms > SlowSampleMs)
				GLog.Warning("Slow block: " + name, ms.ToString("F1"), " ms");
		}

		private sealed class NoSample : IDisposable
		{
			public void Dispose()
			{
			}
		}

		private sealed class Sample : IDisposable
		{
			private readonly string _name;
			private readonly bool _logSlow;
			private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
			private bool _stopped;

			public Sample(string name, bool logSlow)
			{
				_name = name;
				_logSlow = logSlow;
			}

			public void Dispose()
			{
				if (_stopped)
					return;
				_stopped = true;
				Add(_name, _stopwatch.Elapsed.TotalMilliseconds, _logSlow);
			}
		}
	}
}

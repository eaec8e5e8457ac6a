using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Tornelia.Stone
{
	/// <summary>
	/// Times named pieces of work: the profiler starts when made and stops when disposed (a using
	/// block). While profiling is off the same idle profiler is handed out and nothing is measured.
	/// A single run is logged with its time; an aggregated one (for work done very often) adds to the
	/// totals of its name, which are logged every hundred runs.
	/// </summary>
	public static class ProfilerFactory
	{
		private const int AggregatedRunsPerReport = 100;

		public static bool ProfilingEnabled;

		private static readonly IDisposable Idle = new IdleProfiler();
		private static readonly Dictionary<string, Totals> AggregatedTotals = new Dictionary<string, Totals>();

		public static IDisposable GetAndStartProfiler(string name, bool aggregated = false)
		{
			if (!ProfilingEnabled)
				return Idle;

			return new Profiler(name, aggregated);
		}

		private static void Report(string name, bool aggregated, TimeSpan elapsed)
		{
			if (!aggregated)
			{
				GLog.Info("[profiler] ", name, ": ", elapsed.TotalMilliseconds.ToString("0.###"), " ms");
				return;
			}

			Totals totals;
			lock (AggregatedTotals)
			{
				if (!AggregatedTotals.TryGetValue(name, out totals))
				{
					totals = new Totals();
					AggregatedTotals[name] = totals;
				}

				totals.Runs++;
				totals.Time += elapsed;
				if (totals.Runs % AggregatedRunsPerReport != 0)
					return;
			}

			GLog.Info("[profiler] ", name, ": ", totals.Runs, " runs, ", totals.Time.TotalMilliseconds.ToString("0.###"), " ms in all");
		}

		private class Totals
		{
			public long Runs;
			public TimeSpan Time;
		}

		private sealed class Profiler : IDisposable
		{
			private readonly string _name;
			private readonly bool _aggregated;
			private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
			private bool _stopped;

			public Profiler(string name, bool aggregated)
			{
				_name = name;
				_aggregated = aggregated;
			}

			public void Dispose()
			{
				if (_stopped)
					return;

				_stopped = true;
				_stopwatch.Stop();
				Report(_name, _aggregated, _stopwatch.Elapsed);
			}
		}

		private sealed class IdleProfiler : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}

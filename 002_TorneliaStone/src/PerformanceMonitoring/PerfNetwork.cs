using System;
using System.Threading;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// Sums the requests to one endpoint. Each finished request is logged with its own wall-clock
	/// time; a code of 0 or 400 and above counts as an error. Requests may overlap, so start
	/// times wait in a queue.
	/// </summary>
	public class PerfNetwork : IPerfNetwork
	{
		private readonly ITraceLogger _logger;
		private readonly IPerfTimer _timer;
		private readonly System.Collections.Generic.Queue<double> _starts = new System.Collections.Generic.Queue<double>();
		private long _count;
		private long _errors;
		private long _bytes;

		public string Host { get; }
		public string Source { get; }

		public long Count
		{
			get { return Interlocked.Read(ref _count); }
		}

		public long Errors
		{
			get { return Interlocked.Read(ref _errors); }
		}

		public long Bytes
		{
			get { return Interlocked.Read(ref _bytes); }
		}

		public PerfNetwork(string host, string source, ITraceLogger logger, IPerfTimer timer)
		{
			Host = host;
			Source = source;
			_logger = logger;
			_timer = timer;
		}

		public void RequestStarted()
		{
			lock (_starts)
				_starts.Enqueue(_timer.GetStopwatchTime());
		}

		public void RequestFinished(long responseCode, long bytes)
		{
			double start;
			lock (_starts)
				start = _starts.Count > 0 ? _starts.Dequeue() : _timer.GetStopwatchTime();
			Interlocked.Increment(ref _count);
			Interlocked.Add(ref _bytes, Math.Max(0, bytes));
			var failed = responseCode == 0 || responseCode >= 400;
			if (failed)
				Interlocked.Increment(ref _errors);

			_logger?.Log(new PerfRecord
			{
				Kind = "net",
				Name = Host + "/" + Source,
				StartMs = start,
				DurationMs = _timer.GetStopwatchTime() - start,
				StartFrame = _timer.GetFrameCount(),
				MemoryBytes = GC.GetTotalMemory(false),
				Count = 1,
				Bytes = bytes,
				Errors = failed ? 1 : 0
			});
		}
	}
}

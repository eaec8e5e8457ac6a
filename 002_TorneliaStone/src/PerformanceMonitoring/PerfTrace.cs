using System;
using System.Collections.Generic;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// Times an interval with the given timer; Stop without Start, or a second Stop, records
	/// nothing.
	/// </summary>
	internal class PerfTrace : IPerfTrace
	{
		private readonly ITraceLogger _logger;
		private readonly IPerfTimer _timer;
		private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();
		private double _startTime;
		private int _startFrame;
		private bool _running;

		public string Name { get; }

		public PerfTrace(string name, ITraceLogger logger, IPerfTimer timer)
		{
			Name = name;
			_logger = logger;
			_timer = timer;
		}

		public void Start()
		{
			_startTime = _timer.GetCurrentTime();
			_startFrame = _timer.GetFrameCount();
			_running = true;
		}

		public void Stop()
		{
			if (!_running)
				return;
			_running = false;
			_logger?.Log(new PerfRecord
			{
				Kind = "trace",
				Name = Name,
				StartMs = _startTime,
				DurationMs = _timer.GetCurrentTime() - _startTime,
				StartFrame = _startFrame,
				Frames = _timer.GetFrameCount() - _startFrame,
				MemoryBytes = GC.GetTotalMemory(false),
				Attributes = _attributes.Count > 0 ? new Dictionary<string, string>(_attributes) : null
			});
		}

		public void PutAttribute(string name, string value)
		{
			_attributes[name] = value;
		}
	}

	/// <summary>
	/// A timer whose time is 0 until <see cref="SetEndState"/>, then the given duration; used to
	/// record a trace whose length is already known.
	/// </summary>
	internal class PredefinedTimer : IPerfTimer
	{
		private readonly double _duration;
		private bool _ended;

		public PredefinedTimer(double duration)
		{
			_duration = duration;
		}

		public void SetEndState()
		{
			_ended = true;
		}

		public double GetCurrentTime()
		{
			return _ended ? _duration : 0;
		}

		public double GetStopwatchTime()
		{
			return GetCurrentTime();
		}

		public int GetFrameCount()
		{
			return 0;
		}
	}
}

using System;
using Tornelia.Stone.Logging;
using UnityEngine;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// Drives the framework's monitors from the frame loop: it starts the performance monitor and
	/// the stalled-main-thread (ANR) detector, then each frame hands the frame time to the
	/// monitor and tells the detector the main thread is alive. Every
	/// <see cref="FrameReportEveryFrames"/> frames it records a "frame" trace: the average frame
	/// time of the window, with the frames per second and the managed memory in use as
	/// attributes, so they reach the stats sender with the other traces.
	/// </summary>
	public class MonitorsBehaviour : MonoBehaviour
	{
		public static MonitorsBehaviour Instance { get; private set; }

		public int FrameReportEveryFrames = 300;

		private ANRDetector _anrDetector;
		private double _windowMs;
		private int _windowFrames;

		public ANRDetector AnrDetector
		{
			get { return _anrDetector; }
		}

		/// <summary>
		/// Called once at start-up. getLogs supplies the recent log lines saved with an ANR
		/// report (may be null).
		/// </summary>
		public static MonitorsBehaviour StartMonitors(PerfMonitor.Config perfConfig, Func<string> getLogs)
		{
			if (Instance != null)
				return Instance;

			// A monitor that is off gets no config: no stats logger, sender or session is made.
			var perfOn = perfConfig != null && perfConfig.Enabled;
			PerfMonitor.Instance.Initialize(perfOn ? perfConfig : null);
			FlowProfiler.FlowProfiler.MemoryStatsPrinter = milestone =>
				GLog.Info("[memory] ", milestone, ": ", (GC.GetTotalMemory(false) / 1024), " KB managed");

			var go = new GameObject("StoneMonitors");
			DontDestroyOnLoad(go);
			var behaviour = go.AddComponent<MonitorsBehaviour>();
			behaviour._anrDetector = new ANRDetector(getLogs, true);
			behaviour._anrDetector.Start();
			Instance = behaviour;
			GLog.Info("monitors started: ANR detector on, performance monitor ", perfOn ? "on" : "off");
			return behaviour;
		}

		private void Update()
		{
			_anrDetector?.TickOnMainThread();

			var frameMs = UnityEngine.Time.unscaledDeltaTime * 1000.0;
			PerfMonitor.Instance.Tick(frameMs, UnityEngine.Time.frameCount);

			_windowMs += frameMs;
			_windowFrames++;
			if (_windowFrames >= FrameReportEveryFrames)
			{
				var average = _windowMs / _windowFrames;
				PerfMonitor.Instance.CreateCustomTrace("frame", average,
					"fps", average > 0 ? ((int)Math.Round(1000.0 / average)).ToString() : "0",
					"memory_kb", (GC.GetTotalMemory(false) / 1024).ToString());
				_windowMs = 0;
				_windowFrames = 0;
			}
		}

		private void OnApplicationPause(bool paused)
		{
			// A paused application does not run frames; that is no stall.
			if (paused)
				_anrDetector?.Pause();
			else
				_anrDetector?.Resume();
		}

		private void OnDestroy()
		{
			_anrDetector?.Dispose();
			_anrDetector = null;
			PerfMonitor.Instance.ForceSave();
			if (Instance == this)
				Instance = null;
		}
	}
}

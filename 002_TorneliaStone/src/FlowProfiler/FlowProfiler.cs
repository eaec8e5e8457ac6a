/*
 * Times a named flow with a stopwatch. It records ordered milestones, zero-length events and web
 * events that carry connection time, plus named custom durations that add up. Start clears state
 * and records START. End records END, stops the clock and sends CPU and network totals to
 * PerfMonitor. Cancel stops the clock, clears the milestones and removes the profiler from Flows.
 * GetResult turns the recorded list into a text report with section times and totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tornelia.Stone.PerformanceMonitoring;
using JetBrains.Annotations;

namespace Tornelia.Stone.FlowProfiler
{
	public class FlowProfiler : IFlowProfiler
	{
		public FlowProfiler(string name)
		{
			this._name = name;
			// The profiler times from construction, so a START milestone at about 0 ms comes
			// first.
			Start();
		}

		public void AddEvent(string name)
		{
			// Events are dropped once the stopwatch stops, so nothing is added after END.
			if (!this._stopwatch.IsRunning)
			{
				return;
			}
			this._milestones.Add(new FlowProfiler.Milestone
			{
				Name = name,
				Time = this._stopwatch.Elapsed.TotalMilliseconds,
				IsEvent = true
			});
		}

		public void AddWebEvent(string name, long connectionTime)
		{
			if (!this._stopwatch.IsRunning)
			{
				return;
			}
			this._milestones.Add(new FlowProfiler.Milestone
			{
				Name = name,
				Time = this._stopwatch.Elapsed.TotalMilliseconds,
				IsEvent = true,
				ConnectionTime = connectionTime
			});
		}

		[PublicAPI]
		public IDisposable Region(string name)
		{
			return new FlowProfilerRegion(this, name);
		}

		public void SetMilestone(string name)
		{
			// The hook sees every milestone name, even one that is then dropped because the
			// profiler has stopped.
			Action<string> memoryStatsPrinter = FlowProfiler.MemoryStatsPrinter;
			if (memoryStatsPrinter != null)
			{
				memoryStatsPrinter(name);
			}
			// After a run has ended, later milestones are ignored; only a profiler that was never
			// started starts itself here.
			if (!this._stopwatch.IsRunning)
			{
				if (this._wasStarted)
				{
					return;
				}
				this.Start();
			}
			this._milestones.Add(new FlowProfiler.Milestone
			{
				Name = name,
				Time = this._stopwatch.Elapsed.TotalMilliseconds
			});
		}

		public void AddCustomMilestone(string name, long ms)
		{
			Action<string> memoryStatsPrinter = FlowProfiler.MemoryStatsPrinter;
			if (memoryStatsPrinter != null)
			{
				memoryStatsPrinter(name);
			}
			// Repeated names add up: two calls for "parse" with 30 and 20 leave one entry of 50
			// ms.
			FlowProfiler.Milestone milestone = this._customMilestones.Find((FlowProfiler.Milestone x) => x.Name == name);
			if (milestone != null)
			{
				milestone.Time += ms;
				return;
			}
			this._customMilestones.Add(new FlowProfiler.Milestone
			{
				Name = name,
				Time = ms
			});
		}

		public void Start()
		{
			// Calling Start while running keeps the current run; after End or Cancel it begins a
			// new run and discards earlier milestones and custom entries.
			if (this._stopwatch.IsRunning)
			{
				return;
			}
			this._wasStarted = true;
			this._stopwatch.Reset();
			this._stopwatch.Start();
			this._milestones.Clear();
			this._customMilestones.Clear();
			this.SetMilestone("START");
		}

		public void End()
		{
			// END must be added before stopping, because SetMilestone ignores calls on a stopped
			// profiler that was already started.
			this.SetMilestone("END");
			this._stopwatch.Stop();
			this.LogPerformanceTrances();
		}

		private void LogPerformanceTrances()
		{
			FlowProfiler.Milestone milestone = this._milestones.LastOrDefault<FlowProfiler.Milestone>();
			if (milestone == null)
			{
				return;
			}
			// Example: END at 1500 ms with web events of 400 and 300 ms gives a cpu trace of 800
			// and a net trace of 700.
			long connectionTime = this._milestones.Sum((FlowProfiler.Milestone x) => x.ConnectionTime);
			double cpuTime = milestone.Time - connectionTime;
			if (cpuTime > 0.0)
			{
				PerfMonitor.Instance.CreateCustomTrace("flow:" + this._name, cpuTime, new object[]
				{
					"type",
					"cpu"
				});
			}
			if (connectionTime > 0L)
			{
				PerfMonitor.Instance.CreateCustomTrace("flow:" + this._name, connectionTime, new object[]
				{
					"type",
					"net"
				});
			}
		}

		private FlowProfiler.Milestone FindNextImportantMilestone(int index)
		{
			// Returns the first non-event milestone at or after index, or null when only events
			// follow.
			List<FlowProfiler.Milestone> list = new List<FlowProfiler.Milestone>(this._milestones);
			for (int i = index; i < list.Count; i++)
			{
				if (!list[i].IsEvent)
				{
					return list[i];
				}
			}
			return null;
		}

		public string GetResult()
		{
			StringBuilder stringBuilder = new StringBuilder(string.Format("PROFILER : {0}\n", this._name));
			List<FlowProfiler.Milestone> list = new List<FlowProfiler.Milestone>(this._milestones);
			long connectionTime = 0L;
			for (int i = 0; i + 1 < list.Count; i++)
			{
				FlowProfiler.Milestone milestone = list[i];
				// A section runs to the next non-event milestone, so events inside it don't split
				// it: START at 0, an event at 50 and "load" at 200 give START 200 ms.
				FlowProfiler.Milestone nextMilestone = this.FindNextImportantMilestone(i + 1);
				double sectionTime = (nextMilestone == null) ? 0.0 : (nextMilestone.Time - milestone.Time);
				stringBuilder.AppendFormat("{1}{0}\n", milestone.Name, milestone.IsEvent ? "        " : string.Empty);
				if (!milestone.IsEvent)
				{
					stringBuilder.AppendFormat("    {0} ms ({1:F4} s)\n", sectionTime, sectionTime / 1000.0);
				}
				connectionTime += milestone.ConnectionTime;
			}
			// An empty list, which happens after Cancel or before any milestone, yields only the header.
			if (list.Count == 0)
			{
				return stringBuilder.ToString();
			}
			FlowProfiler.Milestone lastMilestone = list[list.Count - 1];
			stringBuilder.AppendFormat("{0}\n", lastMilestone.Name);
			stringBuilder.AppendFormat("TOTAL      : {0} ms ({1:F4} s)\n", lastMilestone.Time, lastMilestone.Time / 1000.0);
			stringBuilder.AppendFormat("CONNECTION : {0} ms ({1:F4} s)\n", connectionTime, (float)connectionTime / 1000f);
			stringBuilder.AppendFormat("RUNTIME    : {0} ms ({1:F4} s)\n", lastMilestone.Time - connectionTime, (lastMilestone.Time - connectionTime) / 1000.0);
			if (this._customMilestones.Count > 0)
			{
				stringBuilder.AppendFormat("\n{0}\n", "CUSTOM EVENTS");
				foreach (FlowProfiler.Milestone customMilestone in this._customMilestones)
				{
					stringBuilder.AppendFormat("    {0} : {1} ms ({2:F4} s)\n", customMilestone.Name, customMilestone.Time, customMilestone.Time / 1000.0);
				}
			}
			return stringBuilder.ToString();
		}

		public void Cancel()
		{
			this._stopwatch.Stop();
			this._milestones.Clear();
			// Removing the profiler from Flows makes the next GetProfiler call for this name
			// create a new one.
			Flows.Cancel(this._name);
		}

		private readonly string _name;

		private bool _wasStarted;

		/// <summary>
		/// Optional static hook shared by all profilers and called with each milestone and custom
		/// milestone name.
		/// </summary>
		[PublicAPI]
		public static Action<string> MemoryStatsPrinter;

		public bool IsRunning
		{
			get
			{
				return this._stopwatch.IsRunning;
			}
		}

		private readonly Stopwatch _stopwatch = new Stopwatch();

		private readonly List<FlowProfiler.Milestone> _milestones = new List<FlowProfiler.Milestone>();

		private readonly List<FlowProfiler.Milestone> _customMilestones = new List<FlowProfiler.Milestone>();

		/// <summary>
		/// Time is milliseconds since start, or the summed duration for custom entries;
		/// ConnectionTime is set only by web events.
		/// </summary>
		private class Milestone
		{
			public string Name;

			public double Time;

			public bool IsEvent;

			public long ConnectionTime;
		}
	}
}

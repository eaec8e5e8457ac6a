/*
 * Times named steps of a flow in milliseconds from one stopwatch per profiler, and gathers them
 * into a text report. Flows keeps one FlowProfiler per name, created on first request; the
 * constructor calls Start, so a profiler is timing as soon as it exists. In production builds
 * Flows hands out a shared EmptyFlowProfiler instead, and IsRunning reports false. Flows.AddEvent
 * sends an event to every registered profiler; each one ignores it once End has stopped its
 * stopwatch.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Debug = UnityEngine.Debug;

namespace Questland
{
	public class FlowProfiler : IFlowProfiler
	{
		private readonly string _name;
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly Dictionary<string, Milestone> _milestones = new Dictionary<string, Milestone>();
		/// <summary>
		/// Custom entries hold sums of durations that callers measure themselves; they are not
		/// stopwatch readings and are listed after the timeline.
		/// </summary>
		private readonly Dictionary<string, Milestone> _customMilestones = new Dictionary<string, Milestone>();
		public FlowProfiler(string name)
		{
			_name = name;
			Start();
		}
		protected virtual string ProfilerName() { return "flow profiler"; }
		public bool IsRunning 
		{ 
			get { return _stopwatch.IsRunning; }	
		}

		public void AddEvent(string name)
		{
			if (!_stopwatch.IsRunning) return;
			// Events are timestamped like milestones, but GetResult only indents them and gives
			// them no duration. Reusing a name overwrites the earlier entry.
			_milestones[name] = new Milestone() {Name = name, Time = _stopwatch.ElapsedMilliseconds, IsEvent = true};
		}

		public void SetMilestone(string name)
		{
			if (!_stopwatch.IsRunning) return;
			_milestones[name] = new Milestone() { Name = name, Time = _stopwatch.ElapsedMilliseconds };
			Log.Message(MessageType.Debug, ProfilerName() + " - milestone: ", name);
		}
		public void AddCustomMilestone(string name, long ms)
		{
			Milestone milestone;
			// Milestone is a class, so the value returned here is the stored object and += adds to
			// it in place; two calls with 30 and 20 ms give 50.
			if (_customMilestones.TryGetValue(name, out milestone))
				milestone.Time += ms;
			else
				_customMilestones[name] = new Milestone() { Name = name, Time = ms, IsCustom = true };
		}

		public void Start()
		{
			_stopwatch.Reset();
			_stopwatch.Start();
			_milestones.Clear();
			_customMilestones.Clear();
			Log.Message(MessageType.Debug, ProfilerName() + " - start");
			// Because START is recorded right after the stopwatch starts, _milestones is never
			// empty after construction, and GetResult can safely read the last element.
			SetMilestone("START");
		}

		public void End()
		{
			SetMilestone("END");
			_stopwatch.Stop();
		}

		/// <summary>
		/// Returns the first non-event entry at or after index, in the dictionary's enumeration
		/// order, or null if there is none.
		/// </summary>
		private Milestone FindNextImportantMilestione(int index)
		{
			var array = new List<Milestone>(_milestones.Values).ToArray();
			for (var i = index; i < array.Length; ++i)
				if (!array[i].IsEvent) return array[i];
			return null;
		}

		public string GetResult()
		{
			var sb = new StringBuilder(string.Format("PROFILER : {0}\n", _name));
			var array = new List<Milestone>(_milestones.Values).ToArray();
			for (var i = 0; i + 1 < array.Length; ++i)
			{
				var prev = array[i];
				var nextMilestone = FindNextImportantMilestione(i + 1);
				// The duration runs to the next real milestone and skips events. With START at 0,
				// an event at 5 and LOAD at 40, START shows 40 ms; with nothing after it, the
				// duration is 0.
				var delta = nextMilestone == null ? 0 : (nextMilestone.Time - prev.Time);
				sb.AppendFormat("{1}{0}\n", prev.Name, prev.IsEvent ? "        " : string.Empty);
				if (!prev.IsEvent) sb.AppendFormat( "    {1} ms ({2:F4} s)\n", prev.Name, delta, delta / 1000.0f);
			}
			// The last entry is only named; TOTAL is its own timestamp, which is the full run
			// length when End has been called.
			var last = array[array.Length - 1];
			sb.AppendFormat("{0}\n", last.Name);
			sb.AppendFormat("TOTAL: {0} ms ({1:F4} s)", last.Time, last.Time / 1000.0f);
			sb.AppendFormat("\n\n{0}\n", "CUSTOM EVENTS");
			foreach (var milestone in _customMilestones.Values)
				sb.AppendFormat("    {0} ms ({1:F4} s)\n", milestone.Name, milestone.Time /1000.0f);
			return sb.ToString(); 
		}

		private class Milestone
		{
			public string Name;
			public long Time;
			public bool IsEvent;
			public bool IsCustom;
		}
	}

	public static class Flows
	{
		private static readonly Dictionary<string, FlowProfiler> Profilers = new Dictionary<string, FlowProfiler>();
		private static readonly IFlowProfiler EmptyProfiler = new EmptyFlowProfiler();

		public static IFlowProfiler GetProfiler(string name)
		{
			if (GameplaySettings.IsProd())
				return EmptyProfiler;
			FlowProfiler flowProfiler;
			if (!Profilers.TryGetValue(name, out flowProfiler))
			{
				flowProfiler = new FlowProfiler(name);
				Profilers[name] = flowProfiler;
			}
			return flowProfiler;
		}

		public static IFlowProfiler GetPoolInitializerProfiler()
		{
			return GetProfiler("pool_initializer");
		}

		public static IFlowProfiler GetHeroOpeningProfiler()
		{
			return GetProfiler("hero_panel");
		}

		public static IFlowProfiler GetStartupProfiler()
		{
			return GetProfiler("startup");
		}
		public static List<string> GetAllProfilerNames()
		{
			return new List<string>(Profilers.Keys);
		}

		public static bool IsRunning()
		{
			if (GameplaySettings.IsProd())
				return false;
			if (Profilers.Count == 0) return false;
			foreach (var profiler in Profilers.Values)
				if (profiler.IsRunning) return true;
			return false;
		}


		public static void AddEvent(string name)
		{
			if (!IsRunning()) return;
			foreach (var profiler in Profilers.Values) 
				profiler.AddEvent(name);
		}

	}
}

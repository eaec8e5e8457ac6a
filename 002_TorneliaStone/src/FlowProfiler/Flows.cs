/*
 * Keeps one FlowProfiler per name, creating it on first request, and passes events and web events
 * to every registered profiler while any of them is running. Disable empties the registry, and
 * later requests get a shared profiler that does nothing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Tornelia.Stone.FlowProfiler
{
	public static partial class Flows
	{
		[PublicAPI]
		public static void Disable()
		{
			Flows._enabled = false;
			Flows.Profilers.Clear();
		}

		[PublicAPI]
		public static IFlowProfiler GetProfiler(string name)
		{
			if (!Flows._enabled)
			{
				return Flows.EmptyProfiler;
			}
			FlowProfiler flowProfiler;
			if (!Flows.Profilers.TryGetValue(name, out flowProfiler))
			{
				// The constructor starts the profiler, so the caller gets one that is already
				// timing.
				flowProfiler = new FlowProfiler(name);
				Flows.Profilers[name] = flowProfiler;
			}
			return flowProfiler;
		}

		/// <summary>
		/// FlowProfiler.Cancel calls this, so the next request for the name builds a new profiler.
		/// </summary>
		public static void Cancel(string name)
		{
			Flows.Profilers.Remove(name);
		}

		[PublicAPI]
		public static List<string> GetAllProfilerNames()
		{
			return new List<string>(Flows.Profilers.Keys);
		}

		[PublicAPI]
		public static bool IsRunning()
		{
			if (!Flows._enabled || Flows.Profilers.Count == 0)
			{
				return false;
			}
			foreach (FlowProfiler flowProfiler in Flows.Profilers.Values)
			{
				if (flowProfiler.IsRunning)
				{
					return true;
				}
			}
			return false;
		}

		[PublicAPI]
		public static void AddEvent(string name)
		{
			// Events go to all registered profilers when at least one is running; stopped
			// profilers drop them themselves.
			if (!Flows.IsRunning())
			{
				return;
			}
			foreach (FlowProfiler flowProfiler in Flows.Profilers.Values)
			{
				flowProfiler.AddEvent(name);
			}
		}

		[PublicAPI]
		public static void AddWebEvent(string name, long connectionTime)
		{
			if (!Flows.IsRunning())
			{
				return;
			}
			foreach (FlowProfiler flowProfiler in Flows.Profilers.Values)
			{
				flowProfiler.AddWebEvent(name, connectionTime);
			}
		}

		public static IFlowProfiler GetInitProfiler()
		{
			return Flows.GetProfiler("init");
		}

		private static bool _enabled = true;

		private static readonly Dictionary<string, FlowProfiler> Profilers = new Dictionary<string, FlowProfiler>();

		private static readonly IFlowProfiler EmptyProfiler = new EmptyFlowProfiler();
	}
}

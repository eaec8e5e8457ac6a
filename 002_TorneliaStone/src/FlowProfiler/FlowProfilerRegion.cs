/*
 * Brackets a block with "[start]" and "[end]" milestones named after the region on the given
 * profiler. The milestones are added on construction and on Dispose, and both steps are skipped
 * when the profiler is null.
 */
using System;

namespace Tornelia.Stone.FlowProfiler
{
	internal class FlowProfilerRegion : IDisposable
	{
		public FlowProfilerRegion(IFlowProfiler flowProfiler, string name)
		{
			this._flowProfiler = flowProfiler;
			this._name = name;
			IFlowProfiler profiler = this._flowProfiler;
			if (profiler == null)
			{
				return;
			}
			profiler.SetMilestone(this._name + " [start]");
		}

		public void Dispose()
		{
			IFlowProfiler flowProfiler = this._flowProfiler;
			if (flowProfiler == null)
			{
				return;
			}
			flowProfiler.SetMilestone(this._name + " [end]");
		}

		private readonly IFlowProfiler _flowProfiler;

		private readonly string _name;
	}
}

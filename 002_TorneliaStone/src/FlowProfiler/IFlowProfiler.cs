/*
 * Contract met by both FlowProfiler and the no-op EmptyFlowProfiler that Flows returns once
 * disabled.
 */
using System;

namespace Tornelia.Stone.FlowProfiler
{
	public interface IFlowProfiler
	{
		void Start();

		void End();

		void SetMilestone(string name);

		string GetResult();

		void AddCustomMilestone(string name, long ms);

		void Cancel();

		IDisposable Region(string name);
	}
}

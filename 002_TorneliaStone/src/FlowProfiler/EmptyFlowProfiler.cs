/*
 * Does nothing on every call. GetResult returns an empty string, and Region hands back one shared
 * disposable with an empty Dispose, so using-blocks allocate nothing new.
 */
using System;

namespace Tornelia.Stone.FlowProfiler
{
	internal class EmptyFlowProfiler : IFlowProfiler
	{
		public void Start()
		{
		}

		public void End()
		{
		}

		public void SetMilestone(string name)
		{
		}

		public string GetResult()
		{
			return string.Empty;
		}

		public void AddCustomMilestone(string name, long ms)
		{
		}

		public void Cancel()
		{
		}

		public IDisposable Region(string name)
		{
			return _emptyRegion;
		}

		private readonly EmptyFlowProfiler.EmptyRegion _emptyRegion = new EmptyFlowProfiler.EmptyRegion();

		private class EmptyRegion : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}

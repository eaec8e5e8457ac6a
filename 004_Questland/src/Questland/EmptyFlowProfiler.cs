namespace Questland
{
	/// <summary>
	/// The profiler handed out when flows are not kept: it measures nothing and reports an empty
	/// result, so callers need no null checks.
	/// </summary>
	public class EmptyFlowProfiler : IFlowProfiler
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
	}
}

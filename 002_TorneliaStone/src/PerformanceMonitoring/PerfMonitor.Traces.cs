namespace Tornelia.Stone.PerformanceMonitoring
{
	public partial class PerfMonitor
	{
		/// <summary>
		/// Attributes given as name, value, name, value…; a trailing name without value is
		/// dropped.
		/// </summary>
		public void CreateCustomTrace(string name, double duration, params object[] attributes)
		{
			if (!IsInitialized)
			{
				return;
			}

			var perfTimer = new PredefinedTimer(duration);
			var perfTrace = new PerfTrace(name, _logger, perfTimer);
			for (int i = 0; attributes != null && i + 1 < attributes.Length; i += 2)
			{
				if (attributes[i] != null && attributes[i + 1] != null)
					perfTrace.PutAttribute(attributes[i].ToString(), attributes[i + 1].ToString());
			}

			perfTrace.Start();
			perfTimer.SetEndState();
			perfTrace.Stop();
		}
	}
}

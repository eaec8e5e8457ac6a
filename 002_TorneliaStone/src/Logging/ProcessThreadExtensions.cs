using System;
using System.Diagnostics;

namespace Tornelia.Stone.Logging
{
	public static class ProcessThreadExtensions
	{
		/// <summary>
		/// Why the thread waits, or "running" for a thread that is not waiting (the runtime
		/// throws when asked about those).
		/// </summary>
		public static string SafeWaitReason(this ProcessThread thread)
		{
			try
			{
				return thread.ThreadState == ThreadState.Wait ? thread.WaitReason.ToString() : "running";
			}
			catch (Exception)
			{
				return "unknown";
			}
		}
	}
}

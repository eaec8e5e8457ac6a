using System;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// Limits of pack downloading: how many packs are fetched at once, and how many bytes of
	/// assets one pack may hold (a single larger asset still makes a pack of its own).
	/// </summary>
	public class AssetsDownloadingConfig
	{
		public int MaxParallelDownloadingJobs = 2;
		public long AssetsDownloadingMemoryBudget = 20 * 1024 * 1024;
	}

	/// <summary>
	/// Listeners of pack downloading. Downloading progress is the share of bytes fetched (0..1);
	/// installation starts when the first pack is stored and its progress is the share of
	/// assets stored. They may be called from worker threads.
	/// </summary>
	public class PackDownloadingCallbacks
	{
		public Action<float> OnDownloadingProgress;
		public Action OnInstallationStarted;
		public Action<float> OnInstallationProgress;
	}
}

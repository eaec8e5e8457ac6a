using Tornelia.Stone.Resources.AssetsDownloading;

namespace Tornelia.Stone.Resources.Internal
{
	/// <summary>
	/// Choices made for the current session of the resource services: the limits of pack
	/// downloading, set by the game when it starts downloading packs.
	/// </summary>
	internal class SessionConfig
	{
		public AssetsDownloadingConfig DownloadingConfig = new AssetsDownloadingConfig();
	}
}

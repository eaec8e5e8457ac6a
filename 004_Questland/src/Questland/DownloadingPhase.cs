/*
 * Pairs a phase name with a float percentage across all packs.
 */
namespace Questland
{
	public class DownloadingPhase
	{
		public string Name;
		public float AllPacksPercentage;
	}
}

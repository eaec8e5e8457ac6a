/*
 * Read-only snapshot of an item's enhancement result, holding the level before and after, a
 * percentage, upgrade points and two progress values; ToString renders it as JSON through
 * JsonHelper.
 */
using Tornelia.Stone.Utils;

namespace Questland
{
	public class ForgeEnhancedItemStats
	{
		public readonly int Percentage;
		public readonly int Level;
		public readonly int OldLevel;
		public readonly int UpgradePoints;
		public readonly float ProgressBase;
		public readonly float ProgressPreview;
		
		public ForgeEnhancedItemStats(int percentage, int level, int oldLevel, int upgradePoints, float progressBase, float progressPreview)
		{
			Percentage = percentage;
			Level = level;
			OldLevel = oldLevel;
			UpgradePoints = upgradePoints;
			ProgressBase = progressBase;
			ProgressPreview = progressPreview;
		}
		
		public override string ToString()
		{
			return JsonHelper.Serialize(this, true);
		}
	}
}

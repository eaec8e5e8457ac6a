/*
 * Snapshot of a forge job: a gemID above zero marks magic extraction and any other value marks
 * research, and the creation time is stored alongside the remaining seconds.
 */
namespace Questland
{
	public class ForgeAction
	{
		public readonly uint ID;
		public readonly ForgeActionType ActionType;
		public readonly int TimeLeftSec;
		public readonly int GemID;
		public readonly double UpdateTimestamp;
		
		public ForgeAction(uint id, int timeLeft, int gemID)
		{
			ID = id;
			ActionType = gemID > 0 ? ForgeActionType.MagicExtraction : ForgeActionType.Research;
			TimeLeftSec = timeLeft;
			GemID = gemID;
			UpdateTimestamp = Timer.Timestamp();
		}
	}
}

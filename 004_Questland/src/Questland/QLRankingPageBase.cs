namespace Questland
{
	/// <summary>
	/// One page of the hall of fame: it fills its slots from its ranking, tells which ranking it
	/// shows, and scrolls to the player's own place.
	/// </summary>
	public abstract class QLRankingPageBase : ExtendedMonoBehaviour
	{
		public abstract void SetSlots();

		public abstract RankingType GetRankingType();

		public abstract void ScrollToPlayerPosition();
	}
}

/*
 * Slot base with no-op virtual setups, so subclasses override only the roles they show: position,
 * tier summary or promotion bar.
 */
using JetBrains.Annotations;

namespace Questland.UniversalRanking
{
	public abstract class RankingPositionSlotBase : ExtendedMonoBehaviour
	{
		public virtual void SetupAsPositionSlot(IRanking ranking, [CanBeNull] IRankingPosition position)
		{
		}

		public virtual void SetupAsTierSummary(IRanking ranking, [CanBeNull] ITier tier)
		{
		}

		public virtual void SetupAsPromotionBar(IRanking ranking, bool isPromotion)
		{
		}
	}
}

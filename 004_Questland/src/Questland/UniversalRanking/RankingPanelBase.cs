/*
 * Abstract panel base whose subclasses render a given IRanking in Setup.
 */
namespace Questland.UniversalRanking
{
	public abstract class RankingPanelBase : ExtendedMonoBehaviour
	{
		public abstract void Setup(IRanking ranking);
	}
}

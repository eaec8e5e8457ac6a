/*
 * Badge component that adds nothing beyond what QLBadge inherits.
 */
namespace Questland
{
	public class QLBadgeQuestBehaviour : QLBadge
	{
		public QLBadgeQuestBehaviour()
		{
		}
	}
}

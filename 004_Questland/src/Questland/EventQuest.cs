/*
 * Groups a mini event, the hero's progress record for it, one quest and that quest's progress
 * entry.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class EventQuest
	{
		public MiniEvent MiniEvent;
		public HeroMiniEvent HeroMiniEvent;
		public Quest Quest;
		public HeroMiniEvent.HeroMiniEventQuest HeroMiniEventQuest;
	}
}

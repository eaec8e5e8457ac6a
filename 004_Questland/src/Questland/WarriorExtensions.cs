/*
 * Counts a warrior as a boss when its initial AI is either the mob boss or the campaign boss type.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using static Tornelia.Questland.Battle.Attack;

namespace Questland {
	public static class WarriorExtensions {

		public static bool IsBoss(this IWarriorModel warrior) {
			return (warrior.InitialStats.AI == WarriorAI.MobBoss || warrior.InitialStats.AI == WarriorAI.MobCampaignBoss);
		}
	}
}

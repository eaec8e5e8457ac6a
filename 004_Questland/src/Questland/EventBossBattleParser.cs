/*
 * Battle parser that reports EventBoss as its current mode, so the battles it parses are treated
 * as event boss battles.
 */
using Tornelia.Questland.Battle;

namespace Questland
{
    public class EventBossBattleParser : BattleParser
    {
        public EventBossBattleParser()
            : base()
        {
            // nothing here
        }

        protected override BattleModeType CurrentMode()
        {
            return BattleModeType.EventBoss;
        }
    }
}

using Tornelia.Questland.Battle;

namespace Questland
{
    /// <summary>
    /// Parses the battle of a boss challenge fight ("ch_boss_battle") as a boss challenge battle.
    /// </summary>
    public class BossChallengeBattleParser : BattleParser
    {
        protected override BattleModeType CurrentMode()
        {
            return BattleModeType.BossChallenge;
        }
    }
}

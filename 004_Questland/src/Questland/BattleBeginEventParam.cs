/*
 * Payload for the start of a battle: its flow and whether attacking is automatic.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;

namespace Questland
{
public class BattleBeginEventParam
{
    public bool IsAutoAttack = false;
    public BattleFlow BattleFlow;
}
}

/*
 * Event payload for the end of a player's decision for one warrior.
 */
using Tornelia.Questland.MVC;

namespace Questland
{
public class BattlePlayerDecisionEndEventParam : GameEventParam
{
    public IWarriorModel Warrior;
    public int DotsMerged;
}
}

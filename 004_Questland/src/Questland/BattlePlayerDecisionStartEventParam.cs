/*
 * Event payload for the start of a player's decision, with defenders and the selected attack.
 */
using Tornelia.Questland.MVC;

namespace Questland
{
public class BattlePlayerDecisionStartEventParam : GameEventParam
{
	public IWarriorModel[] Defenders;
	public int AttackIDSelected;
}
}

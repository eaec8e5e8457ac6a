/*
 * Battle event data that adds the warrior involved and its attack model to the battle flow
 * inherited from BattleEventArgs.
 */
namespace Tornelia.Questland.MVC
{
    public class WarriorEventArgs : BattleEventArgs
    {
        public readonly IWarriorModel Warrior;
        public readonly IAttackModel Attack;

        public WarriorEventArgs(IBattleFlowModel flow, IWarriorModel warrior, IAttackModel attack) : base(flow)
        {
            Warrior = warrior;
            Attack = attack;
        }
    }
}

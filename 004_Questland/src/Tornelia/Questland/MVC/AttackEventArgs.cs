/*
 * Event data for an attack that carries the battle flow and the attack model, both fixed at
 * construction.
 */
using System;

namespace Tornelia.Questland.MVC
{
    public class AttackEventArgs : EventArgs
    {
        public readonly IBattleFlowModel Flow;
        public readonly IAttackModel Attack;

        public AttackEventArgs(IBattleFlowModel flow, IAttackModel attack)
        {
            Flow = flow;
            Attack = attack;
        }
    }
}

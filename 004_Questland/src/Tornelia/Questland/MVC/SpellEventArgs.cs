/*
 * Event data for a spell cast by one attacker on a list of defenders. Its two methods let the
 * receiver report the hit and the end of the attack back to the battle flow with the attacker and
 * the attack. The defenders are not passed on, and Flow must be set.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Tornelia.Questland.MVC
{
    public class SpellEventArgs : EventArgs
    {
        public readonly IBattleFlowModel Flow;
        public readonly IWarriorModel Attacker;
        public readonly List<IWarriorModel> Defenders;
        public readonly IAttackModel Attack;

        public SpellEventArgs(IBattleFlowModel flow, IWarriorModel attacker, List<IWarriorModel> defenders,
            IAttackModel attack)
        {
            Flow = flow;
            Attacker = attacker;
            Attack = attack;

            Defenders = defenders;
        }

        public void HandleAttackHit()
        {
            Flow.HandleAttackHit(Attacker, Attack);
        }
        public void HandleAttackFinished()
        {
            Flow.HandleAttackFinished(Attacker, Attack);
        }
    }
}

/*
 * Base event data that carries only the battle flow; WarriorEventArgs extends it.
 */
using System;

namespace Tornelia.Questland.MVC
{
    public class BattleEventArgs : EventArgs
    {
        public readonly IBattleFlowModel Flow;

        public BattleEventArgs(IBattleFlowModel flow)
        {
            Flow = flow;
        }
    }
}

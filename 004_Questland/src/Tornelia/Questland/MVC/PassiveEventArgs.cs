/*
 * Event data for a passive effect on a warrior in a given round and wave. Flow and Warrior carry
 * JsonIgnore, so Newtonsoft JSON output holds only the passive, round and wave.
 */
using System;
using Newtonsoft.Json;

namespace Tornelia.Questland.MVC
{
    public class PassiveEventArgs : EventArgs
    {
        [JsonIgnore] public readonly IBattleFlowModel Flow;
        [JsonIgnore] public readonly IWarriorModel Warrior;

        public readonly IPassiveEffectModel Passive;
        public readonly int Round;
        public readonly int Wave;

        public PassiveEventArgs(IBattleFlowModel flow, IWarriorModel warrior, IPassiveEffectModel passive, int round,
            int wave)
        {
            Flow = flow;
            Warrior = warrior;
            Passive = passive;

            Round = round;
            Wave = wave;
        }
    }
}

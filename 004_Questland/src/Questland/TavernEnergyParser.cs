/*
 * Reads tavern energy stew timing from a server dictionary, then re-arms the two countdown timers
 * that depend on it. ParseData copies from, to and energy into the data object. NotifyFinished
 * reads the world's TavernEnergy, replaces each timer only when its seconds are positive, and
 * raises the stew-changed event. When the "from" timer expires, that event is raised again; when
 * the "to" timer expires, a fresh tavern energy list request is sent.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class TavernEnergyParser : Parser<TavernEnergy, TavernEnergyData>
    {
        protected const string TAG_TIME_FROM = "from";
        protected const string TAG_TIME_TO = "to";
        protected const string TAG_ENERGY = "energy";

        protected override void ParseData(Dictionary<string, object> data, TavernEnergyData storage)
        {
            TryParseType(TAG_TIME_FROM, data, ref storage.EnergyAvailableInSec);
            TryParseType(TAG_TIME_TO, data, ref storage.EnergyNotAvailableInSec);
            TryParseType(TAG_ENERGY, data, ref storage.Energy);
        }

        public override TavernEnergy GetTargetObject()
        {
            return GameMaster.World.Tavern.TavernEnergy;
        }

        /// <summary>
        /// Left empty: the target is always the world's own TavernEnergy, so nothing is swapped in.
        /// </summary>
        public override void SetTargetObject(TavernEnergy obj)
        {
        }

        public override void NotifyFinished()
        {
            var energy = GameMaster.World.Tavern.TavernEnergy;

            // The old timer is removed even when the new value is zero or below, so a countdown
            // from earlier data cannot fire afterwards.
            Timer.RemoveTimer(TimerType.EnergyStewTimeFrom);
            if (energy.EnergyAvailableInSec > 0)
            {
                Timer.AddTimer(TimerType.EnergyStewTimeFrom, energy.EnergyAvailableInSec, () =>
                {
                    GameMaster.Events.RiseNextFrame(GameEventType.TavernEnergyStewChanged);
                });
            }

            Timer.RemoveTimer(TimerType.EnergyStewTimeTo);
            if (energy.EnergyNotAvailableInSec > 0)
            {
                Timer.AddTimer(TimerType.EnergyStewTimeTo, energy.EnergyNotAvailableInSec, () =>
                {
                    GameMaster.Network.SendRequest(new ListTavernEnergyRequest());
                });
            }
            GameMaster.Events.RiseNextFrame(GameEventType.TavernEnergyStewChanged);
        }
    }
}

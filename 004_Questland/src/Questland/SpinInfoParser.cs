/*
 * Supplies the spin record that the base spin parser fills, creating one and registering it in the
 * world's spin list when none exists for the type. The default target is the normal spin, and
 * ParseSpin lets a caller parse data for any spin type.
 */
using System.Collections.Generic;

namespace Questland
{
    public class SpinInfoParser : BaseSpinParser
    {
        public override SpinInfo GetTargetObject()
        {
            return GetOrCreateTargetObject(SpinType.Normal);
        }

        protected SpinInfo GetOrCreateTargetObject(SpinType spinType)
        {
            var spinInfo = GameMaster.World.Spins.GetSpin(spinType);
            // A missing spin is created with only its type set and added to World.Spins, so later
            // lookups find it.
            if (spinInfo == null)
            {
                spinInfo = new SpinInfoData
                {
                    SpinType = spinType
                }.Create<SpinInfo>();
                
                GameMaster.World.Spins.AddObject(spinInfo);
            }

            return spinInfo;
        }

        /// <summary>
        /// Empty, so the target is always resolved from World.Spins and never replaced.
        /// </summary>
        public override void SetTargetObject(SpinInfo obj)
        {

        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.SpinInfoChanged);
        }

        public void ParseSpin(Dictionary<string, object> data, SpinType spinType)
        {
            var spinInfo = GetOrCreateTargetObject(spinType);
            ParseData(data, spinInfo.Data);
        }
    }
}

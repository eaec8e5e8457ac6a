/*
 * Wraps one milestone's required progress value and its reward; Number is the 1-based position
 * that SubEvent assigns when it builds milestones.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventMilestone : DataObject<EventMilestoneData>
    {
        public int Number;

        public int RequiredValue
        {
            get { return Data.RequiredValue; }
        }

        public Reward Reward
        {
            get { return DataObject<RewardData>.Create<Reward>(Data.Reward); }
        }
    }
}

/*
 * Combines one milestone tier's static definition with the hero's progress in the same mini event,
 * so UI code reads requirements, rewards, score and claim state from one object. Properties fall
 * back to -1 for ids, 0 for score, null for item lists and false for claim flags when either side
 * is missing, and claim checks go to the tier with the hero's event state.
 */
using JetBrains.Annotations;

namespace Questland
{
    public class MiniEventMilestone
    {
        private readonly MiniEventMilestoneTier _tier;
        private readonly HeroMiniEvent _heroMiniEvent;

        public MiniEventMilestone(MiniEventMilestoneTier tier, HeroMiniEvent heroMiniEvent)
        {
            _tier = tier;
            _heroMiniEvent = heroMiniEvent;
        }
        public int ID => _heroMiniEvent == null ? -1 : _heroMiniEvent.ID;
        public int Index => _tier == null ? -1 : _tier.Index;
        public long Score => _heroMiniEvent == null ? 0 : _heroMiniEvent.Score;

        public System.Collections.Generic.List<MiniEventMilestoneTier.Item> Requirements =>
            _tier == null ? null : _tier.RequireItems;
        public System.Collections.Generic.List<MiniEventMilestoneTier.Item> Rewards =>
            _tier == null ? null : _tier.Rewards;

        public bool IsClaimed => 
            _tier == null || _heroMiniEvent == null ? false : _tier.IsClaimed(_heroMiniEvent);
        
        public void Claim(int tier)
        {
            // Records the claim in the hero's event state only and requires a non-null hero event.
            _heroMiniEvent.SetMilestoneClaimed(tier);
        }
        
        public bool CanBeClaimed()
        {
            return _tier == null || _heroMiniEvent == null ? false : _tier.CanBeClaimed(_heroMiniEvent);
        }

        public GearItem GetItemByTemplateID(uint templateId)
        {
            // Looks the item up in the hero's gear by template id; the milestone's own data plays
            // no part.
            return GameMaster.Hero.Gear.GetItemByTemplateId(templateId);
        }
    }
}

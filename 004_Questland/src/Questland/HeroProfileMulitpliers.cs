/*
 * Looks up a hero's battle-event multiplier profile under "data/profile_multiply_slots", where
 * each child is keyed by hero ID. It returns null when the event is unavailable, when the hero has
 * no entry, or when the profile is invalid. Callers therefore need to null-check the result.
 */
using Tornelia.Stone.Network;
using Zenject;

namespace Questland
{
    public class HeroProfileMulitpliers
    {
        private const string HERO_PROFILE_BATTLE_EVENT_MULTIPLIER_ITEMS = "profile_multiply_slots";
        private readonly DataEntity.InterEntity _entity;

        [Inject]
        public HeroProfileMulitpliers(IDataRoot root)
        {
            _entity = new DataEntity.InterEntity(false, "data", HERO_PROFILE_BATTLE_EVENT_MULTIPLIER_ITEMS);
        }

        public HeroEventMultipliersProfile GetEventMultipliersForHero(long id)
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                return null;
            }

            // Addresses the hero's child by numeric ID under the shared multipliers node.
            var memberEntity = new DataEntity.InterEntity(_entity, false, id);
            if (!memberEntity.IsValid)
            {
                return null;
            }

            var profile = new HeroEventMultipliersProfile(memberEntity, id);
            return profile.IsValid ? profile : null;
        }
    }
}

/*
 * Connects stored hero counters to achievements. The constructor, called through Zenject
 * injection, registers a policy on the hero_achievements data path that runs on create and on
 * update, and wraps that same path in HeroAchievementsData. Each run forwards the current donation
 * and crafting totals to QLAchievements.Instance. This depends on QLAchievements.Initialize having
 * run first, because Instance is null until then.
 */
using DataEntity;
using Zenject;

namespace Questland
{
    public class HeroAchievements
    {
        private const string TAG_HERO_ACHIEVEMENTS = "hero_achievements";

        [Inject]
        public HeroAchievements(IDataRoot root)
        {
            root.Policies.Add(DataRoot.CreatePolicyPath(TAG_HERO_ACHIEVEMENTS),
                new Policy(
                    new Policy.ExecuteOnUpdate(OnCreateOrUpdate),
                    new Policy.ExecuteOnCreate(OnCreateOrUpdate)
                    )
                );
            Data = new HeroAchievementsData(new InterEntity(false, new object[]
            {
                InterEntity.ROOT,
                TAG_HERO_ACHIEVEMENTS
            }));
        }

        public HeroAchievementsData Data { get; private set; }

        private void OnCreateOrUpdate()
        {
            // Both values are absolute totals; the Android implementation turns them into step
            // differences, so repeated updates are not counted twice.
            QLAchievements.Instance.OnDonatedToGuild(Data.GuildDonates);
            QLAchievements.Instance.OnItemsCrafted(Data.ItemsCrafted);
        }
    }

    /// <summary>
    /// A read-only view over the entity; each property reads the stored value again on every
    /// access.
    /// </summary>
    public class HeroAchievementsData : InfoEntityData
    {
        public HeroAchievementsData(InterEntity entity) : base(entity)
        {
        }

        public int GuildDonates
        {
            get
            {
                return InterEntity.Value<int>(Entity, true, "guild_donate");
            }
        }

        public int ItemsCrafted
        {
            get
            {
                return InterEntity.Value<int>(Entity, true, "use_merge_recipe");
            }
        }
    }
}

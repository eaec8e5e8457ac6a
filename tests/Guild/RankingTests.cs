using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Guild.Tests
{
    public class RankingTests
    {
        [Fact]
        public void TheHeroGuildAndTierRankingsComeInOrderWithTheHerosPlace()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new RankingsGetHeroRankingRequest(RankingType.HeroPower));
                var heroes = GameMaster.World.Rankings.GetRankingByType(RankingType.HeroPower);
                Assert.Equal(new[] { 901, 903, 777 }, heroes.GetRankingPositions().Select(p => p.HeroId));
                Assert.Equal(3, heroes.GetRankingPositions().Single(p => p.HeroId == 777).Position);

                bool guildsIn = false;
                Di.Resolve<GuildRankings>().Refresh("global_guild", () => guildsIn = true);
                Assert.True(GameSession.RunUntil(() => guildsIn));
                var guilds = Di.Resolve<GuildRankings>().GetRankingByType("global_guild").RankingPositions;
                Assert.Equal(2, guilds.Single(g => g.GuildId == 12).Position);

                bool tiersIn = false;
                Di.Resolve<TierRankings>().Refresh(TierRankings.BATTLE_EVENT, () => tiersIn = true);
                Assert.True(GameSession.RunUntil(() => tiersIn));
                var tiers = Di.Resolve<TierRankings>().GetByRankingType(TierRankings.BATTLE_EVENT);
                // 1500 points: the middle tier (from 1000, under 5000), two of three tiers from the bottom.
                Assert.Equal(302, tiers.GetMyTier().GetRewardId());
                Assert.Equal(2f / 3f, tiers.TiersProgress(), 3);
                Assert.Equal("battle_event", GuildWorld.Sent(session, "rankings/gettierranking/", "type"));
            }
        }

        [Fact]
        public void ATierRankingIsNotReloadedBeforeItsCooldownAndAnUnknownOneIsDue()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                var rankings = Di.Resolve<TierRankings>();
                bool tiersIn = false;
                rankings.Refresh(TierRankings.BATTLE_EVENT, () => tiersIn = true);
                GameSession.RunUntil(() => tiersIn);

                Assert.False(rankings.IsNeedToBeRefreshed(TierRankings.BATTLE_EVENT));
                Assert.True(rankings.TimeLeftToNextRefresh(TierRankings.BATTLE_EVENT) > 0);
                Assert.True(rankings.IsNeedToBeRefreshed("quests_group"));
                Assert.Null(rankings.GetByRankingType("quests_group"));
            }
        }
    }
}

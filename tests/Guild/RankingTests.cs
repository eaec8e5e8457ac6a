using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class RankingTests
    {
        [Fact]
        public void TheHallOfFameShowsTheHeroPowerRankingWithTheHerosPlaceAndTheGuildsPage()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var hall = GuildWorld.ShowScreen<QLHallOfFamePanelBehaviour>(SceneSwitcher.GameplayScreen.HallOfFame);
                var heroPage = hall.GetComponentsInChildren<QLHeroRankingPage>().Single(p => p.GetRankingType() == RankingType.HeroPower);
                var heroGrid = GuildWorld.Field<QLLoopGrid>(heroPage, "_grid");
                GameSession.WaitFor("the hero ranking's rows", () => heroGrid.CreatedBehavioursCount == 3);

                // A row per hero in ladder order; the hero's own row, third, is marked.
                var rows = heroGrid.GetCreatedBehaviours().Cast<QLPvpRankingSlot>().ToList();
                Assert.Equal(new[] { "Aska\nLevel: 41", "Vel\nLevel: 22", "Borin\nLevel: 20" },
                    rows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text));
                Assert.Equal(new[] { 901, 903, 777 }, rows.Select(GuildWorld.AvatarOf));
                Assert.Equal(new[] { Color.black, Color.black, Color.gray },
                    rows.Select(r => GuildWorld.Field<UnityEngine.UI.Image>(r, "_background").color));

                // The guilds' page: the guilds in ranking order, and the hero's guild in its own panel.
                var guildsPage = hall.GetComponentInChildren<QLGuildsRankingPage>(true);
                Assert.True(guildsPage.gameObject.activeSelf);
                var guildRows = GuildWorld.Field<QLLoopGrid>(guildsPage, "_grid").GetCreatedBehaviours().Cast<QLGuildRankingSlotBehaviour>();
                Assert.Equal(new[] { "Ash Crowns", "Iron Oaths", "Salt Road" },
                    guildRows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text));
                Assert.Equal("Iron Oaths", GuildWorld.Field<TMPro.TextMeshProUGUI>(GuildWorld.Field<QLGuildRankingSlotBehaviour>(guildsPage, "_myGuildSlot"), "_name").text);
            }
        }

        [Fact]
        public void ATierRankingIsNotReloadedBeforeItsCooldownAndAnUnknownOneIsDue()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                var rankings = Di.Resolve<TierRankings>();
                bool tiersIn = false;
                rankings.Refresh(TierRankings.BATTLE_EVENT, () => tiersIn = true);
                GameSession.WaitFor("the tier ranking", () => tiersIn);
                // 1500 points: the middle tier (from 1000, under 5000), two of three tiers from the bottom.
                var tiers = rankings.GetByRankingType(TierRankings.BATTLE_EVENT);
                Assert.Equal(302, tiers.GetMyTier().GetRewardId());
                Assert.Equal(2f / 3f, tiers.TiersProgress(), 3);
                Assert.Equal("battle_event", GuildWorld.Sent(session, "rankings/gettierranking/", "type"));

                Assert.False(rankings.IsNeedToBeRefreshed(TierRankings.BATTLE_EVENT));
                Assert.True(rankings.TimeLeftToNextRefresh(TierRankings.BATTLE_EVENT) > 0);
                Assert.True(rankings.IsNeedToBeRefreshed("quests_group"));
                Assert.Null(rankings.GetByRankingType("quests_group"));
            }
        }
    }
}

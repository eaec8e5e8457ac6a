using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildsRankingTests
    {
        [Fact]
        public void TheGuildsRankingSwitchesToAnotherLeague()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                // The guild battle event's ranking, fetched (a test before may have left another's), then
                // shown as the game opens it, on the hero's guild's league.
                var fetched = false;
                Di.Resolve<GuildRankings>().Refresh("battle_event_guild", () => fetched = true);
                GameSession.WaitFor("the guilds' ranking", () => fetched);
                GameMaster.Switcher.ShowGuildsRanking("battle_event_guild");
                GameSession.WaitFor("the first league's guilds", () => Guilds().SequenceEqual(new[] { "Ash Crowns", "Iron Oaths" }));
                Assert.Equal("battle_event_guild", GuildWorld.Sent(session, "rankings/getguildranking/", "type"));
                var selection = Object.FindObjectsOfType<GuildRankingLeagueSelectionButtons>().Single(b => b.gameObject.activeInHierarchy);
                var buttons = GuildWorld.Field<GuildRankingLeagueSelectionButton[]>(selection, "_buttons");
                Assert.Equal(new[] { false, true, true }, buttons.Select(b => b.Button.interactable));

                // The second league's button shows that league's guilds.
                buttons[1].Button.onClick.Invoke();
                GameSession.WaitFor("the second league's guilds", () => Guilds().SequenceEqual(new[] { "Salt Road" }));
                Assert.Equal(new[] { true, false, true }, buttons.Select(b => b.Button.interactable));
            }
        }

        /// <summary>The guilds the league's ranking shown lists, in its order.</summary>
        private static string[] Guilds()
        {
            var league = Object.FindObjectsOfType<GuildRankingRanking>().SingleOrDefault(r => r.gameObject.activeInHierarchy);
            return league == null ? new string[0] : GuildWorld.Field<QLLoopGrid>(league, "_grid").GetCreatedBehaviours().Cast<GuildRankingPositionSlot>()
                .Where(s => s.gameObject.activeSelf).Select(s => GuildWorld.Field<TMPro.TextMeshProUGUI>(s, "_name").text).ToArray();
        }
    }
}

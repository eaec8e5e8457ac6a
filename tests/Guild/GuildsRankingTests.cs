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
                // Its last guild goes down: the demotion mark stands above it.
                GameSession.WaitFor("the first league's guilds", () => Rows().SequenceEqual(new[] { "Ash Crowns", "Iron Oaths", "<demotion>", "Tallow Mill" }));
                Assert.Equal("battle_event_guild", GuildWorld.Sent(session, "rankings/getguildranking/", "type"));
                var selection = Object.FindObjectsOfType<GuildRankingLeagueSelectionButtons>().Single(b => b.gameObject.activeInHierarchy);
                var buttons = GuildWorld.Field<GuildRankingLeagueSelectionButton[]>(selection, "_buttons");
                Assert.Equal(new[] { false, true, true }, buttons.Select(b => b.Button.interactable));
                // The own guild's bar shows it in its league, and in no other.
                Assert.Equal("Iron Oaths", MyGuildBar());

                // The second league's button shows that league's guilds, its first going up and its last
                // down: the separator rows show only their marks.
                buttons[1].Button.onClick.Invoke();
                GameSession.WaitFor("the second league's guilds", () => Rows().SequenceEqual(new[] { "Salt Road", "<promotion>", "Fen Lanterns", "<demotion>", "Cinder Vale" }));
                Assert.Equal(new[] { true, false, true }, buttons.Select(b => b.Button.interactable));
                Assert.Null(MyGuildBar());
                // The third league's ranking lists no guild.
                buttons[2].Button.onClick.Invoke();
                GameSession.WaitFor("the third league", () => Rows().Length == 0);
                Assert.Null(MyGuildBar());
            }
        }

        /// <summary>What the own guild's bar of the league's ranking shown shows; null while it is hidden.</summary>
        private static string MyGuildBar()
        {
            var league = Object.FindObjectsOfType<GuildRankingRanking>().Single(r => r.gameObject.activeInHierarchy);
            var row = GuildWorld.Field<GuildRankingPositionSlot>(league, "_myGuildPositionSlot");
            return row.gameObject.activeInHierarchy ? Shown(row) : null;
        }

        /// <summary>
        /// The rows of the league's ranking shown, in its order: what each shows of its promotion and
        /// demotion marks and its guild's name.
        /// </summary>
        private static string[] Rows()
        {
            var league = Object.FindObjectsOfType<GuildRankingRanking>().SingleOrDefault(r => r.gameObject.activeInHierarchy);
            return league == null ? new string[0] : GuildWorld.Field<QLLoopGrid>(league, "_grid").GetCreatedBehaviours().Cast<GuildRankingPositionSlot>()
                .Where(s => s.gameObject.activeSelf).Select(Shown).ToArray();
        }

        private static string Shown(GuildRankingPositionSlot row)
        {
            var name = GuildWorld.Field<TMPro.TextMeshProUGUI>(row, "_name");
            return string.Join(" ", new[] { GuildWorld.Field<GameObject>(row, "_promotionSlot").activeInHierarchy ? "<promotion>" : null,
                GuildWorld.Field<GameObject>(row, "_demotionSlot").activeInHierarchy ? "<demotion>" : null,
                name.gameObject.activeInHierarchy ? name.text : null }.Where(part => !string.IsNullOrEmpty(part)));
        }
    }
}

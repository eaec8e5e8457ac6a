using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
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
                // The Member data's hero ladder has three heroes, so three created rows mean every
                // row is filled.
                GameSession.WaitFor("the hero ranking's rows", () => heroGrid.CreatedBehavioursCount == 3);

                // A row per hero in ladder order; the hero's own row, third, is marked.
                var rows = heroGrid.GetCreatedBehaviours().Cast<QLPvpRankingSlot>().ToList();
                Assert.Equal(new[] { "Aska\nLevel: 41", "Vel\nLevel: 22", "Borin\nLevel: 20" },
                    rows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text));
                // AvatarOf reads each row's avatar _heroID, so these ids follow the same ladder
                // order as the names above.
                Assert.Equal(new[] { 901, 903, 777 }, rows.Select(GuildWorld.AvatarOf));
                // Only the third row, Borin's (777), has the gray background that marks the hero's
                // own row.
                Assert.Equal(new[] { Color.black, Color.black, Color.gray },
                    rows.Select(r => GuildWorld.Field<UnityEngine.UI.Image>(r, "_background").color));

                // The guilds' page: the guilds in ranking order, and the hero's guild in its own panel.
                var guildsPage = hall.GetComponentInChildren<QLGuildsRankingPage>(true);
                // The page was found with inactive children included, so this checks that the
                // guilds' page object is switched on.
                Assert.True(guildsPage.gameObject.activeSelf);
                var guildRows = GuildWorld.Field<QLLoopGrid>(guildsPage, "_grid").GetCreatedBehaviours().Cast<QLGuildRankingSlotBehaviour>();
                Assert.Equal(new[] { "Ash Crowns", "Iron Oaths", "Salt Road" },
                    guildRows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text));
                // _myGuildSlot is its own slot, apart from the grid's rows.
                Assert.Equal("Iron Oaths", GuildWorld.Field<TMPro.TextMeshProUGUI>(GuildWorld.Field<QLGuildRankingSlotBehaviour>(guildsPage, "_myGuildSlot"), "_name").text);
            }
        }

        // The guilds' page's own guild panel shows the place the server gives the hero's guild: second.
        [Fact]
        public void TheGuildsPageShowsTheOwnGuildsPlace()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var hall = GuildWorld.ShowScreen<QLHallOfFamePanelBehaviour>(SceneSwitcher.GameplayScreen.HallOfFame);
                var myGuild = GuildWorld.Field<QLGuildRankingSlotBehaviour>(hall.GetComponentInChildren<QLGuildsRankingPage>(true), "_myGuildSlot");
                // The panel's name fills in only after the ranking's answer, so the test waits on
                // it before reading the rank.
                GameSession.WaitFor("the own guild's panel", () => GuildWorld.Field<TMPro.TextMeshProUGUI>(myGuild, "_name").text == "Iron Oaths");
                Assert.Equal("2", GuildWorld.Field<TMPro.TextMeshProUGUI>(myGuild, "_rankLabel").text);
            }
        }

        // A hero power ranking of a hundred heroes (H1 to H100), Borin the 80th: the page's view, five
        // rows high, shows the first five; scrolled down five rows at a time it shows each row to the
        // hundredth. From the top again, "your rank" brings Borin's row into the view.
        [Fact]
        public void TheHallOfFameScrollsAHundredHeroesAndYourRankShowsTheHerosRow()
        {
            // The ladder is cleared and refilled in list order. Place 80 is Borin (777). Every
            // other place gets id 1000 + place and the name H + place, and power 100000 - place *
            // 100, so H1 has 99900 and H100 has 90000.
            var data = GameSession.DataWith(GuildWorld.Member, "rankings/getheroranking", answer =>
            {
                var ladder = answer["rankings_list"][0]["ladder"].AsArray();
                ladder.Clear();
                for (var place = 1; place <= 100; place++)
                    ladder.Add(JsonNode.Parse(place == 80 ? "{\"hero_id\":777,\"name\":\"Borin\",\"level\":20,\"power\":31000}"
                        : "{\"hero_id\":" + (1000 + place) + ",\"name\":\"H" + place + "\",\"level\":10,\"power\":" + (100000 - place * 100) + "}"));
            });
            var errors = new List<string>();
            // The handler is attached inside the session and removed in finally, so a failed
            // assert does not leave it listening for later tests.
            Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            using (var session = GuildWorld.Start(data))
            {
                Application.logMessageReceived += log;
                try
                {
                    session.Send(new GuildGetGuildRequest(12));
                    var hall = GuildWorld.ShowScreen<QLHallOfFamePanelBehaviour>(SceneSwitcher.GameplayScreen.HallOfFame);
                    var page = hall.GetComponentsInChildren<QLHeroRankingPage>().Single(p => p.GetRankingType() == RankingType.HeroPower);
                    var grid = GuildWorld.Field<QLLoopGrid>(page, "_grid");
                    var scroll = GuildWorld.Field<UnityEngine.UI.ScrollRect>(page, "_scroll");
                    var view = (RectTransform)scroll.transform;
                    // The grid holds 100 items but creates only 50 rows, so places past the
                    // fiftieth can appear only as the view scrolls.
                    GameSession.WaitFor("the ranking's rows", () => grid.ItemsCount() == 100 && grid.CreatedBehavioursCount == 50);
                    // The heroes of the rows in the view, top down.
                    Func<List<string>> inView = () => grid.GetCreatedBehaviours().Where(r => r.gameObject.activeSelf
                            && Mathf.Abs(view.InverseTransformPoint(r.transform.position).y) < view.rect.height / 2)
                        .OrderByDescending(r => r.transform.position.y).Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text.Split('\n')[0]).ToList();
                    Action frames = () => { EngineLoop.RunFrame(); EngineLoop.RunFrame(); };
                    Assert.Equal(new[] { "H1", "H2", "H3", "H4", "H5" }, inView());
                    var seen = new HashSet<string>();
                    // Unity puts 1 at the top and 0 at the bottom. With 100 rows and a five-row
                    // view there are 95 rows to scroll, so each 1/19 step moves five rows: 18/19
                    // shows H6 to H10, and 0 shows the last five.
                    for (var step = 18; step >= 0; step--)
                    {
                        scroll.verticalNormalizedPosition = step / 19f;
                        frames();
                        seen.UnionWith(inView());
                    }
                    Assert.Equal(new[] { "H96", "H97", "H98", "H99", "H100" }, inView());
                    // Only places 51 to 100 are required here, the ones the 50 created rows cannot
                    // all hold at once.
                    Assert.Superset(new HashSet<string>(Enumerable.Range(51, 50).Select(place => place == 80 ? "Borin" : "H" + place)), seen);

                    // The view goes back to the top first, so "your rank" has to move it all the
                    // way down to place 80.
                    scroll.verticalNormalizedPosition = 1;
                    frames();
                    hall.OpenYourRankRanking();
                    frames();
                    // Borin's row lands fourth of the five rows in view, with three heroes above
                    // it and one below.
                    Assert.Equal(new[] { "H77", "H78", "H79", "Borin", "H81" }, inView());
                    Assert.Empty(errors);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                }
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
                // The progress is compared to three decimal places, since 2/3 has no exact float
                // value.
                Assert.Equal(302, tiers.GetMyTier().GetRewardId());
                Assert.Equal(2f / 3f, tiers.TiersProgress(), 3);
                Assert.Equal("battle_event", GuildWorld.Sent(session, "rankings/gettierranking/", "type"));

                // A finished refresh starts the battle event's cooldown. "quests_group" was never
                // fetched, so it is due and has no ranking yet.
                Assert.False(rankings.IsNeedToBeRefreshed(TierRankings.BATTLE_EVENT));
                Assert.True(rankings.TimeLeftToNextRefresh(TierRankings.BATTLE_EVENT) > 0);
                Assert.True(rankings.IsNeedToBeRefreshed("quests_group"));
                Assert.Null(rankings.GetByRankingType("quests_group"));
            }
        }
    }
}

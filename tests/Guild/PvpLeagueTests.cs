/*
 * Covers the PvP league screens against the test server. They are the ranked league panel with its
 * ranking, daily rewards, promotion, win streak, reward tab and battle history, and the
 * all-leagues preview's rewards popup. The tests also cover an arena maintenance refusal and the
 * unranked league with its challenge screen. Values are read from the world's league, reward and
 * streak models and from private UI fields by name. Waits on popups, screen switches and pending
 * requests set the order in which the panels may be inspected.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class PvpLeagueTests
    {
        [Fact]
        public void TheLeagueScreenShowsTheHerosLeagueHisPromotionStreakAndTheBattleHistoryPopup()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // The stored recalculation day is deleted before the screen opens; the test then
                // expects the promotion popup to appear.
                GameplaySettings.LastPvpRecalculationDay.Delete();
                var league = GuildWorld.ShowScreen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League);
                GameSession.WaitFor("the promotion popup", () => PopupManager.Instance.IsPopupVisible(PopupType.PvpLeaguePromotionInfoPopup));

                // The ranking is asked for with the hero's league, sent as "3".
                Assert.Equal("3", GuildWorld.Sent(session, "pvp/getleaguerankingdata/", "league"));
                var heroLeague = GameMaster.World.Leagues.GetHeroLeague();
                // The ranking order is 901, 777, 903, and the hero's position is the second of
                // them.
                Assert.Equal(new[] { 901, 777, 903 }, heroLeague.GetRanking().Select(p => p.HeroId));
                Assert.Equal(2, heroLeague.GetCurrentHeroLeaguePosition());
                // A row per hero, each with his avatar.
                Assert.Equal(new[] { 901, 777, 903 }, league.GetComponentsInChildren<QLLeagueRankingSlotBehaviour>().Select(GuildWorld.AvatarOf));
                // His place's daily reward, under its header.
                Assert.True(GuildWorld.Field<TMPro.TextMeshProUGUI>(league, "_dailyRewardsName").gameObject.activeSelf);
                // Only active reward parents count; each is shown as its icon's item name and
                // amount.
                Assert.Equal(new[] { "Iron ingot 4", "Gold 2000" }, GuildWorld.Field<RectTransform[]>(league, "_rewardParents")
                    .Where(p => p.gameObject.activeSelf).Select(p => p.GetComponentInChildren<QLItemIcon>().Item).Select(i => i.Name + " " + i.Amount));
                // From league 4 up to 3.
                Assert.True(GameMaster.World.PvpLeaguePromotionInfo.IsPromoted);
                // A streak of 6: past the tier of 5, short of the tier of 10.
                Assert.Equal(3, GameMaster.World.Winstreak.CurrentTier);
                // League 3 has two reward rows, which the rewards tab is expected to match.
                Assert.Equal(2, GameMaster.World.PvpRewards.GetLeagueRewards(3).Count);
                // The rewards tab: a row per reward of his league, his place (2nd) framed in the second.
                league.OnClickRewardsButton();
                // The slots are read straight after the click, so the tab fills them in the same
                // call.
                var rewards = league.GetComponentsInChildren<QLLeagueRankingRewardSlot>();
                // The rank labels are "#1" and "#2-10"; the hero's 2nd place falls in the second
                // range.
                Assert.Equal(new[] { "#1", "#2-10" }, rewards.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_rankLabel").text));
                // Only the row holding the hero's place has its frame active.
                Assert.Equal(new[] { false, true }, rewards.Select(r => GuildWorld.Field<GameObject>(r, "_playerRankFrame").activeSelf));
                // Above them, the reward of a promotion to league 2: its gold and gems.
                Assert.Equal(new[] { "Gold 8000", "Gems 80" }, league.GetComponentInChildren<QLLeaguePromotionRewardBehaviour>()
                    .GetComponentsInChildren<QLItemIcon>().Select(i => i.Item.Name + " " + i.Item.Amount));

                // The history button fetches the battles and opens the history: a row per battle, newest first.
                PopupManager.Instance.CloseAllPopups();
                // The popups are closed first, so the wait below sees only the history popup
                // becoming visible.
                league.OnClickPvpHistoryButton();
                GameSession.WaitFor("the battle history popup", () => PopupManager.Instance.IsPopupVisible(PopupType.PvpBattleHistory));
                // Single requires exactly one active history popup.
                var history = Object.FindObjectsOfType<QLPvpBattleHistoryPopup>().Single(p => p.gameObject.activeInHierarchy);
                // The rows come from the created behaviours of the popup's grid, in display order.
                var rows = GuildWorld.Field<QLLoopGrid>(history, "_grid").GetCreatedBehaviours().Cast<QLPvpBattleHistorySlot>().ToList();
                // Each name label holds the opponent's name and level on two lines, joined by a
                // newline.
                Assert.Equal(new[] { "Aska\nLevel: 41", "Tomm\nLevel: 18", "Vel\nLevel: 22" },
                    rows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text));
                // Lost, a draw, won.
                Assert.Equal(new[] { false, false, true }, rows.Select(r => GuildWorld.Field<GameObject>(r, "_won").activeSelf));
                // With _won and _lost both inactive, the middle battle is the draw.
                Assert.Equal(new[] { true, false, false }, rows.Select(r => GuildWorld.Field<GameObject>(r, "_lost").activeSelf));
            }
        }

        [Fact]
        public void TheLeaguePreviewsRewardsButtonShowsARowPerRewardOfTheLeagueWithItsRanksAndItems()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                // Only exceptions are gathered, and only for the navigation below; the handler is
                // removed before the asserts.
                var thrown = new List<string>();
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
                Application.logMessageReceived += log;
                // The hero's league's tile on the all leagues' page opens its preview, whose rewards button opens the popup.
                var league = GuildWorld.ShowScreen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League);
                // The screen's requests must finish before its popups are closed, or a late answer
                // could reopen them.
                GameSession.WaitFor("the league's answers", () => !GameMaster.Network.IsRequestInProgress());
                // Closes the promotion popup the league screen may open, so it does not cover the
                // all-leagues page.
                PopupManager.Instance.CloseAllPopups();
                league.OnClickAllLeagues();
                // The tile is chosen by its private _leagueNumber matching the hero's league.
                league.GetComponentsInChildren<QLLeagueSlotBehaviour>()
                    .Single(s => GuildWorld.Field<int>(s, "_leagueNumber") == GameMaster.Hero.Stats.LeagueNumber).OnClickShowLeaguePanel();
                // The preview must be the current screen, with no transition and no request in
                // progress, before its button is used.
                GameSession.WaitFor("the league preview", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.LeaguePreview
                    && !GameMaster.Switcher.DuringTransition() && !GameMaster.Network.IsRequestInProgress());
                Object.FindObjectsOfType<QLLeaguePreviewPanelBehaviour>().Single(p => p.gameObject.activeInHierarchy).OnClickRewardsButton();
                GameSession.WaitFor("the league rewards popup", () => PopupManager.Instance.IsPopupVisible(PopupType.PvpLeagueRewards));
                var popup = Object.FindObjectsOfType<QLLeagueRewardPopupBehaviour>().Single(p => p.gameObject.activeInHierarchy);
                // One more frame runs with the handler attached, so exceptions thrown while the
                // popup lays out are caught.
                EngineLoop.RunFrame();
                Application.logMessageReceived -= log;

                Assert.Empty(thrown);
                // A row per reward of league 3: its ranks and its gold, gems and items, none framed
                // (the popup marks no rank of the hero's).
                var rows = popup.GetComponentsInChildren<QLLeagueRankingRewardSlot>();
                // The popup has one row per reward entry of league 3 in the model.
                Assert.Equal(GameMaster.World.PvpRewards.GetLeagueRewards(3).Count, rows.Length);
                Assert.Equal(new[] { "#1", "#2-10" }, rows.Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_rankLabel").text));
                // Each row's icons are joined in display order: gold, gems, then items.
                Assert.Equal(new[] { "Gold 5000, Gems 50, Iron ingot 10", "Gold 2000, Iron ingot 4" },
                    rows.Select(r => string.Join(", ", r.GetComponentsInChildren<QLItemIcon>().Select(i => i.Item.Name + " " + i.Item.Amount))));
                Assert.All(rows, r => Assert.False(GuildWorld.Field<GameObject>(r, "_playerRankFrame").activeSelf));
                // Every rank label uses the first color of its row's _rankColors.
                Assert.All(rows, r => Assert.Equal(GuildWorld.Field<Color[]>(r, "_rankColors")[0], GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_rankLabel").color));
            }
        }

        [Fact]
        public void AnArenaUnderMaintenanceRefusesTheRequestAndTheGameShowsTheMaintenanceScreen()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // Send returns the request, so its error can be read after the server's answer.
                var request = session.Send(new PvpGetWinstreakRewardRequest(2));

                // The server's maintenance refusal is surfaced as the ArenaMaintenance error type.
                Assert.Equal(Tornelia.Stone.Network.HTTPRequest.ErrorType.ArenaMaintenance, request.Error());
                // The switch to the maintenance screen happens asynchronously after the refusal.
                GameSession.WaitFor("the arena maintenance screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ArenaMaintenance);
                // The reward number is still sent as "2", even though the request is refused.
                Assert.Equal("2", GuildWorld.Sent(session, "pvp/getwinstreakreward/", "reward_no"));
            }
        }

        [Fact]
        public void AHeroWithoutALeagueSeesTheUnrankedRankingAndHisEnemies()
        {
            using (var session = GuildWorld.Start(GuildWorld.Newcomer))
            {
                var league = GuildWorld.ShowScreen<QLLeaguePanelBehaviour>(SceneSwitcher.GameplayScreen.League);
                // The null-conditional covers the time before the unranked league exists; 12 is
                // the hero's unranked position.
                GameSession.WaitFor("the unranked ranking", () => GameMaster.World.Leagues.GetHeroLeague()?.UnrankedHeroPosition == 12);

                var unranked = GameMaster.World.Leagues.GetHeroLeague();
                Assert.True(unranked.IsUnranked);
                // Position 1 of the unranked ranking is hero 905, and the only enemy is 907.
                Assert.Equal(905, unranked.GetUnrankedRankingPosition(1).HeroId);
                Assert.Equal(907, unranked.GetUnrankedEnemies().Single().HeroId);
                // The ranking request is sent with init set to "1".
                Assert.Equal("1", GuildWorld.Sent(session, "pvp/getunrankedranking/", "init"));
                // The enemies came with the ranking: they are not asked for again.
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "pvp/getunrankedenemies/");
                // The rewards of a promotion out of the unranked league: their icons and names.
                var unrankedRewards = GuildWorld.Field<QLUnrankedRewardTabBeaviour>(league, "_unrankedRewardsTabBehaviour");
                // The icons read item name and amount, in display order.
                Assert.Equal(new[] { "Iron ingot 2", "Gold 300" }, unrankedRewards.GetComponentsInChildren<QLItemIcon>().Select(i => i.Item.Name + " " + i.Item.Amount));
                // The name labels show the names in upper case; only labels active in the
                // hierarchy are compared.
                Assert.Equal(new[] { "IRON INGOT", "GOLD" }, GuildWorld.Field<List<TMPro.TextMeshProUGUI>>(unrankedRewards, "_itemNameLabels")
                    .Where(l => l.gameObject.activeInHierarchy).Select(l => l.text));

                // The challenge button opens the unranked challenge: a slot per enemy, with his avatar and his
                // health, attack, defence and magic.
                GuildWorld.Field<QLLeagueUnrankedRanking>(league, "_unrankedTabBehaviour").OnClickChallenge();
                // Both the screen switch and its transition must finish before the challenge slot
                // is looked up.
                GameSession.WaitFor("the unranked challenge", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.UnrankedChallenge
                    && !GameMaster.Switcher.DuringTransition());
                // Exactly one active enemy slot must exist, for hero 907.
                var slot = Object.FindObjectsOfType<QLLeagueUnrankedSlotBehaviour>().Single(s => s.gameObject.activeInHierarchy);
                Assert.Equal(907, GuildWorld.AvatarOf(slot));
                // The true argument lets GetComponentInChildren find the details even while they
                // are inactive.
                var stats = GuildWorld.Field<TMPro.TextMeshProUGUI[]>(slot.GetComponentInChildren<LeagueSlotDetailsBehaviour>(true), "_stats");
                // Each stat text keeps a size tag before the number; the part after "</size> " is
                // compared, with thousands separated by a space.
                Assert.Equal(new[] { "4 800", "1 250", "980", "1 100" }, stats.Select(s => s.text.Split("</size> ")[1]));
                // and his gear.
                Assert.Equal(new uint[] { 2001, 2003 }, GuildWorld.Field<List<RectTransform>>(slot, "_itemIconParents")
                    .Where(p => p.gameObject.activeSelf).Select(p => p.GetComponentInChildren<QLItemIcon>().Item.TemplateID));
            }
        }
    }
}

using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    /// <summary>
    /// The championship's details screen: its quests' slots (as its grid sets them up from the
    /// group) and its ranking page.
    /// </summary>
    public class QuestsGroupPopupsTests
    {
        /// <summary>The group's details screen, shown as the game opens it.</summary>
        private static QLQuestsGroupDetailsPanelRoot ShowDetails(QuestsGroup group)
        {
            GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
            GameMaster.Switcher.ShowQuestsGroupDetailsPanel(group);
            GameSession.WaitFor("the group's details", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel
                && !GameMaster.Switcher.DuringTransition());
            return Object.FindObjectsOfType<QLQuestsGroupDetailsPanelRoot>().First(p => p.gameObject.activeInHierarchy);
        }

        // A quest hunting a mob with no stage of its own: "go" opens the list of the stages where
        // the mob stands; the details button opens the quest criteria.
        [Fact]
        public void AQuestSlotShowsWhereItsMobStandsAndItsCriteria()
        {
            using (PopupsWorld.Start())
            {
                var details = ShowDetails(GameMaster.World.QuestsGroups.Get(42));
                GameSession.WaitFor("the group's quest slot", () => details.GetComponentInChildren<QLQuestsGroupDetailsSlot>() != null);
                var slot = details.GetComponentInChildren<QLQuestsGroupDetailsSlot>();

                slot.GoToQuestPlace();

                var find = PopupsWorld.Shown<FindThemAllPopupBehaviour>(PopupType.FindThemAll);
                Assert.NotNull(find);
                Assert.Equal(55, PopupsWorld.Get<FindThemAllParams>(find, "_parameters").TargetMobID);
                Assert.Equal("Grey Wolf", PopupsWorld.Text(find, "_mobName"));
                Assert.Equal(2, PopupsWorld.Get<QLLoopGrid>(find, "_slotsLoopGrid").ItemsCount());

                slot.ShowDetailsPopup();

                var criteria = PopupsWorld.Shown<QLQuestCriteriumInfoPopupBehaviour>(PopupType.QuestCriterium);
                Assert.NotNull(criteria);
            }
        }

        // The quest criteria popup is drawn over the screen at the depth the popup manager gives
        // it, as every popup is.
        [Fact]
        public void TheCriteriaPopupIsLayeredOverTheScreen()
        {
            using (PopupsWorld.Start())
            {
                PopupManager.Instance.ShowPopup(PopupType.QuestCriterium);

                var canvas = PopupsWorld.Shown<QLQuestCriteriumInfoPopupBehaviour>(PopupType.QuestCriterium).GetComponent<Canvas>();
                Assert.True(canvas.overrideSorting);
                Assert.True(canvas.sortingOrder >= 6000);
                PopupManager.Instance.CloseAllPopups();
            }
        }

        // The ranking page's rewards button lists the championship's tiers with the points each
        // needs on the ladder the server sent.
        [Fact]
        public void TheRankingPageShowsTheChampionshipsRewardTiers()
        {
            using (var session = PopupsWorld.Start())
            {
                var group = GameMaster.World.QuestsGroups.Get(42);
                var panel = ShowDetails(group).GetComponentInChildren<QLQuestsGroupRankingPanel>();
                GameSession.WaitFor("the group's ranking", () => session.Server.Requests.Any(r => r.Path == "rankings/getleagueranking/")
                    && group.GetRanking() != null);

                panel.ShowRewards();

                var rewards = PopupsWorld.Shown<QLChampionshipsRankingRewardsPopupBehaviour>(PopupType.ChampionshipsRewards);
                Assert.NotNull(rewards);
                Assert.Equal("QE", session.Server.Requests.Last(r => r.Path == "rankings/getleagueranking/").Fields["type"]);
                var slots = rewards.GetComponentsInChildren<QLChampionshipsRewardsRankingSlotBehaviour>();
                Assert.Equal(new[] { "Champion", "Contender" }, slots.Select(s => PopupsWorld.Text(s, "_tierName")));
                // The points of the last place of each tier: first 900, tenth none.
                Assert.Equal(new[] { "900", "0" }, slots.Select(s => PopupsWorld.Text(s, "_requiredScore")));
            }
        }
    }
}

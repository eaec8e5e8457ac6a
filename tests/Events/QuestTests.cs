using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class QuestTests
    {
        // The slots of the quests' page (the screen's other page holds the daily tasks).
        internal static List<QLQuestSlotBehaviour> QuestSlots(QLQuestPanelBehaviour panel)
        {
            var page = panel.GetComponentsInChildren<QLQuestPage>().Single(p => p.GetQuestType() == QuestType.Quest);
            return ((QLLoopGrid)EventsWorld.Get(page, "_grid")).GetCreatedBehaviours().Cast<QLQuestSlotBehaviour>().ToList();
        }

        [Fact]
        public void QuestsScreenListsQuestsAndCollectsADoneOne()
        {
            using (var session = EventsWorld.Start())
            {
                GameplaySettings.LastQuestType.Set(QuestType.Quest);
                var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                GameSession.WaitFor("the quests' slots", () => QuestSlots(panel).Count == 4);
                var slots = QuestSlots(panel);

                // The done quest first, then by progress.
                Assert.Equal(new uint[] { 1, 703, 702, 704 }, slots.Select(s => s.GetQuestID()));
                var gold = GameMaster.Hero.Stats.Money.Basic;
                slots[0].CollectReward();
                GameSession.WaitFor("the quests/collect/ request", () => session.Server.Requests.Any(r => r.Path == "quests/collect/"));

                Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "quests/collect/").Fields["questID"]);
                Assert.Equal(gold + 300, GameMaster.Hero.Stats.Money.Basic);
                Assert.Equal(new uint[] { 702, 703, 704 }, GameMaster.Quests.GetQuestsByType(QuestType.Quest).Select(q => q.ID).OrderBy(i => i));
            }
        }

        // A quest's details show its requirement's difficulty in stars: one for a Normal quest,
        // two for a Hard one and three for a Hell one.
        [Fact]
        public void QuestDetailsLightAStarForEachDifficulty()
        {
            using (EventsWorld.Start())
            {
                GameplaySettings.LastQuestType.Set(QuestType.Quest);
                var slots = QuestSlots(EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests));
                var lit = new List<int>();
                foreach (var id in new uint[] { 704, 702, 703 })
                {
                    slots.Single(s => s.GetQuestID() == id).Selected();
                    QLQuestDetailsPopup details = null;
                    GameSession.WaitFor("the quest's details", () => (details = EventsWorld.Find<QLQuestDetailsPopup>()) != null);
                    lit.Add(details.GetComponentInChildren<QLQuestCriterium>()._stars.Count(star => star.activeSelf));
                    details.HidePopup();
                    GameSession.WaitFor("the quest's details to close", () => EventsWorld.Find<QLQuestDetailsPopup>() == null);
                }

                Assert.Equal(new[] { 1, 2, 3 }, lit);
            }
        }

        // Starts a world with one more quest (no progress yet), opens its details from the quests'
        // page and hands them on; the quest is collected afterwards, so that the next start's list
        // has it no more.
        static void WithTheDetailsOfANewQuest(uint id, string quest, System.Action<QLQuestDetailsPopup> check)
        {
            var data = GameSession.DataWith("Events/data", "client/init", init =>
            {
                init["static_quests_list"].AsArray().Add(JsonNode.Parse(quest));
                init["hero_quests"].AsArray().Add(JsonNode.Parse($"[{id}, 0, 0, 0]"));
            });
            using (EventsWorld.Start(data))
            {
                try
                {
                    GameplaySettings.LastQuestType.Set(QuestType.Quest);
                    var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                    GameSession.WaitFor("the quest's slot", () => QuestSlots(panel).Any(s => s.GetQuestID() == id));
                    QuestSlots(panel).Single(s => s.GetQuestID() == id).Selected();
                    QLQuestDetailsPopup details = null;
                    GameSession.WaitFor("the quest's details", () => (details = EventsWorld.Find<QLQuestDetailsPopup>()) != null);
                    check(details);
                }
                finally
                {
                    GameMaster.Quests.CollectQuest(id);
                    PopupManager.Instance.CloseAllPopups();
                }
            }
        }

        // A quest naming a location the world doesn't hold, and no stage: its details show the
        // place's name and the difficulty's star.
        [Fact]
        public void QuestDetailsOfALocationNotInTheWorldShowThePlace()
        {
            WithTheDetailsOfANewQuest(706, "[706, \"Crypt\", \"quest\", \"\", 6, \"Win a fight\", 0, 1, \"battle\", 0, 0, \"normal\", 10, null, 20, 0, 0, \"cemetery\"]", details =>
            {
                var criterium = details.GetComponentInChildren<QLQuestCriterium>();
                Assert.Equal(Lexicon.GetPlace(Place.Battle), criterium._placeLabel.text);
                Assert.Equal(1, criterium._stars.Count(star => star.activeSelf));
            });
        }

        // A quest naming the forest but no stage of it: its criterion's "go" opens the forest's
        // list of stages, not the alert of a locked stage.
        [Fact]
        public void AQuestOfALocationWithoutAStageGoesToItsStageList()
        {
            WithTheDetailsOfANewQuest(705, "[705, \"Patrol\", \"quest\", \"\", 5, \"Win a fight\", 0, 1, \"battle\", 1, 0, \"normal\", 10, null, 20, 0, 0, \"forest\"]", details =>
            {
                details.GetComponentInChildren<QLQuestCriterium>().GoToQuest();
                QLStageListBehaviour list = null;
                GameSession.WaitFor("the forest's stages", () => (list = EventsWorld.Find<QLStageListBehaviour>()) != null);
                Assert.Equal(Tornelia.Questland.Battle.BattleLocationType.Forest, list.GetLocationType());
                // Five frames after it wakes, a stage list hands its reward particles to its popup.
                for (var i = 0; i < 5; i++)
                    UnityEngine.EngineLoop.RunFrame();
            });
        }

        // A day of three tiers of daily points shows a reward slot a tier; the reached first one
        // is claimed from its slot: its request is sent and the claim-rewards popup opens.
        [Fact]
        public void DailyPointsShowThreeTiersAndClaimTheFirst()
        {
            using (var session = EventsWorld.Start())
            {
                GameplaySettings.LastQuestType.Set(QuestType.DailyTask);
                var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                var slots = panel.GetComponentsInChildren<QLQuestPointRewardSlot>();
                Assert.Equal(new[] { "x150", "x200", "x10" }, slots.Select(s =>
                    ((TMPro.TextMeshProUGUI)EventsWorld.Get(s, s.transform.Find("_goldContainer").gameObject.activeSelf ? "_goldAmount" : "_premiumAmount")).text));

                ((UnityEngine.UI.Button)EventsWorld.Get(slots[0], "_goldButton")).onClick.Invoke();
                GameSession.WaitFor("the claim rewards popup", () => PopupManager.Instance.GetCurrentPopup() is QLClaimRewardsPopup);

                Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "quests/collectdailytasksreward/").Fields["rewardNO"]);
                Assert.IsType<QLClaimRewardsPopup>(PopupManager.Instance.GetCurrentPopup());
            }
        }

        // A new day's list of four tiers comes while the daily tasks show three: the page holds one
        // reward slot a tier, the fourth under its own place.
        [Fact]
        public void DailyPointsOfANewDayWithAFourthTierGetOneSlotATier()
        {
            var data = GameSession.DataWith("Events/data", "client/openscreen", answer => answer["static_dailypoints_rewards"] = JsonNode.Parse(
                "[{\"no\": 1, \"req_points\": 40, \"gold\": 150}, {\"no\": 2, \"req_points\": 80, \"gold\": 200}, {\"no\": 3, \"req_points\": 120, \"premium\": 10}, {\"no\": 4, \"req_points\": 160, \"gold\": 300}]"));
            using (var session = EventsWorld.Start(data))
            {
                try
                {
                    GameplaySettings.LastQuestType.Set(QuestType.DailyTask);
                    var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                    Assert.Equal(3, panel.GetComponentsInChildren<QLQuestPointRewardSlot>().Length);

                    session.Send(new ClientOpenScreenRequest(SceneSwitcher.GameplayScreen.Quests));
                    GameSession.WaitFor("the fourth tier's slot", () => panel.GetComponentsInChildren<QLQuestPointRewardSlot>().Length == 4);

                    Assert.Equal(4, panel.GetComponentsInChildren<QLQuestPointRewardSlot>(true).Length);
                    Assert.Equal("x300", ((TMPro.TextMeshProUGUI)EventsWorld.Get(panel.GetComponentsInChildren<QLQuestPointRewardSlot>()[3], "_goldAmount")).text);
                }
                finally
                {
                    // The fourth tier was that day's only: the next start's list has three.
                    GameMaster.World.DailyPoints.Clean();
                }
            }
        }

        // A timed group that ended ten seconds ago and whose claim window ends two seconds on: its slot
        // on the group's details, once the window runs out, tells the quests' pages that it ended.
        [Fact]
        public void AQuestsGroupsSlotTellsWhenItsClaimWindowEnds()
        {
            var now = (long)Timer.Timestamp();
            var data = GameSession.DataWith("Events/data", "client/init", init =>
            {
                var group = init["static_quest_groups"]["41"].AsArray();
                group[2] = new JsonArray();
                group[5] = now - 1000;
                group[6] = now - 10;
                group[7] = now + 2;
            });
            using (EventsWorld.Start(data))
            {
                var ended = false;
                GameEventsManager.GameEventDelegate onEnded = e => ended = true;
                GameMaster.Events.AddDelegate(GameEventType.QuestEventEnded, onEnded);
                try
                {
                    GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
                    GameMaster.Switcher.ShowQuestsGroupDetailsPanel(GameMaster.World.QuestsGroups.Get(41));
                    GameSession.WaitFor("the group's slot", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel
                        && !GameMaster.Switcher.DuringTransition() && EventsWorld.Find<QLQuestsGroupSlot>() != null);
                    GameSession.WaitFor("the end of the claim window", () => ended, 10);
                }
                finally
                {
                    GameMaster.Events.RemoveDelegate(GameEventType.QuestEventEnded, onEnded);
                    EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                }
            }
        }

        // A quests group: its progress (quests still open under their limits, points) and the
        // milestone the points reach, claimed through the group's own milestone.
        [Fact]
        public void QuestsGroupMilestoneReachedIsClaimed()
        {
            using (var session = EventsWorld.Start())
            {
                var group = GameMaster.World.QuestsGroups.GetAllAvailable().Single();
                Assert.Equal("Harvest", group.Name);
                Assert.Equal(2, GameMaster.World.QuestsGroups.GetQuestCount());
                Assert.Equal(120, group.GetCurrentScore());
                var reachable = group.GetMilestoneToClaim();
                Assert.Equal(new long[] { 100 }, reachable.Select(m => m.RequiredPoints));

                var claimed = false;
                reachable[0].ClaimReward(() => claimed = true, null);
                GameSession.WaitFor("the milestone's claim", () => claimed);

                var sent = session.Server.Requests.Single(r => r.Path == "questgroups/milestonecollect/");
                Assert.Equal("41", sent.Fields["quest_group_id"]);
                Assert.Equal("1", sent.Fields["milestone_id"]);
                Assert.True(group.Milestones[0].IsClaimed());
                Assert.False(group.CanAnyMilestoneBeClaimed());
            }
        }
    }
}

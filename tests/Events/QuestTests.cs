using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class QuestTests
    {
        // The quests screen as its layout holds it: one page of quests with a grid of quest slots,
        // and the question marks of the four tabs.
        internal static void QuestsLayout(QLQuestPanelBehaviour panel)
        {
            var page = Prefabs.Create(typeof(QLQuestPage));
            page.transform.SetParent(panel.transform, false);
            page.SetActive(true);
            var questPage = page.GetComponent<QLQuestPage>();
            EventsWorld.Set(questPage, "_type", QuestType.Quest);
            var slot = Prefabs.Create(typeof(QLQuestSlotBehaviour)).GetComponent<QLQuestSlotBehaviour>();
            // The claim button holds the tutorial's element: the button that the tutorial highlights.
            var claim = (QLButtonLoader)EventsWorld.Get(slot, "_buttonCollect");
            var element = claim.gameObject.AddComponent<TutorialElementBehaviour>();
            element.Type = TutorialElementType.QuestSlotClaimButton;
            element.ButtonWidget = claim.GetComponent<RectTransform>();
            EventsWorld.Set(slot, "_claimButtonTutorialElement", element);
            EventsWorld.Set(questPage, "_slotPrefab", slot.gameObject);
            EventsWorld.Set(panel, "_panels", new List<QLQuestPageBase> { questPage });
            var marks = new List<GameObject>();
            for (var i = 0; i < 4; i++) marks.Add(new GameObject("qmark" + i));
            EventsWorld.Set(panel, "_qmarksOfQuests", marks);
        }

        [Fact]
        public void QuestsScreenListsQuestsAndCollectsADoneOne()
        {
            using (var session = EventsWorld.Start())
            {
                GameplaySettings.LastQuestType.Set(QuestType.Quest);
                var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests, QuestsLayout);
                GameSession.RunUntil(() => panel.GetComponentsInChildren<QLQuestSlotBehaviour>().Length == 3, 2);
                var grid = (QLLoopGrid)EventsWorld.Get(panel.GetComponentInChildren<QLQuestPage>(), "_grid");
                var slots = grid.GetCreatedBehaviours().Cast<QLQuestSlotBehaviour>().ToList();

                // The done quest first, then by progress.
                Assert.Equal(new uint[] { 1, 703, 702 }, slots.Select(s => s.GetQuestID()));
                var gold = GameMaster.Hero.Stats.Money.Basic;
                slots[0].CollectReward();
                GameSession.RunUntil(() => session.Server.Requests.Any(r => r.Path == "quests/collect/"), 3);

                Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "quests/collect/").Fields["questID"]);
                Assert.Equal(gold + 300, GameMaster.Hero.Stats.Money.Basic);
                Assert.Equal(new uint[] { 702, 703 }, GameMaster.Quests.GetQuestsByType(QuestType.Quest).Select(q => q.ID).OrderBy(i => i));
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
                GameSession.RunUntil(() => claimed, 3);

                var sent = session.Server.Requests.Single(r => r.Path == "questgroups/milestonecollect/");
                Assert.Equal("41", sent.Fields["quest_group_id"]);
                Assert.Equal("1", sent.Fields["milestone_id"]);
                Assert.True(group.Milestones[0].IsClaimed());
                Assert.False(group.CanAnyMilestoneBeClaimed());
            }
        }
    }
}

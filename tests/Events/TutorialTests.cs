using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class TutorialTests
    {
        // The first tutorial resumes after the hero's saved step (the item upgraded) on the
        // quests screen: the quest claimed there carries the step it completes, and the step
        // waiting for the level-up popup ends when the popup opens and is saved to the server.
        [Fact]
        public void TutorialStepsAdvanceOnTheirActionsAndAreSaved()
        {
            // A device of this version whose hero is made.
            GameplaySettings.HeroCreated.Set(true);
            GameplaySettings.TutorialVersion.Set(4);
            using (var session = EventsWorld.Start())
            {
                GameplaySettings.LastQuestType.Set(QuestType.Quest);
                var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests, QuestTests.QuestsLayout);
                var tutorials = QLTutorialManager.Instance;
                try
                {
                    Assert.True(tutorials.StartTutorial(TutorialType.Initial));
                    var tutorial = (Tutorial)EventsWorld.Get(tutorials, "_tutorial");
                    var claimStep = tutorial.GetCurrentStep();
                    Assert.Equal(TutorialElementType.QuestSlotClaimButton, claimStep.ElementType);

                    // The player taps the highlighted claim button of the done quest.
                    var grid = (QLLoopGrid)EventsWorld.Get(panel.GetComponentInChildren<QLQuestPage>(), "_grid");
                    grid.GetCreatedBehaviours().Cast<QLQuestSlotBehaviour>().First(s => s.GetQuestID() == 701).CollectReward();
                    claimStep.OnStepEnded();
                    Assert.Equal(PopupType.LevelUp, tutorial.GetCurrentStep().WaitForPopup);

                    EventsWorld.ShowPopup<QLLevelUpPopupBehaviour>(PopupType.LevelUp, "UUILevelUpPopup");
                    GameSession.RunUntil(() => session.Server.Requests.Any(r => r.Path == "user/settutorialstep/"), 3);

                    var collect = session.Server.Requests.Single(r => r.Path == "quests/collect/");
                    Assert.Equal("41", collect.Fields["tutorial_step"]);
                    var saved = session.Server.Requests.Single(r => r.Path == "user/settutorialstep/");
                    Assert.Equal("41", saved.Fields["step"]);
                    Assert.Equal(PopupType.LevelUp, tutorial.GetCurrentStep().WaitForPopup);
                    Assert.Equal(GameEventType.PopupClosed, tutorial.GetCurrentStep().EndingEvent);
                }
                finally
                {
                    QLTutorialManager.BreakTutorial();
                    PopupManager.Instance.CloseAllPopups();
                }
            }
        }
    }
}

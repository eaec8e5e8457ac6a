using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Events.Tests
{
    public class TutorialTests
    {
        private static bool PlayerTaps(System.Action tap)
        {
            tap();
            return false;
        }

        // The player's tap on a button: the press and the release on a button loader's button, a
        // click on another.
        private static void Tap(GameObject on)
        {
            var data = new PointerEventData(EventSystem.current);
            var button = on.GetComponentInChildren<QLButton>();
            if (button == null)
            {
                ExecuteEvents.Execute<IPointerClickHandler>(on.GetComponentInChildren<UnityEngine.UI.Button>().gameObject, data, (h, d) => h.OnPointerClick((PointerEventData)d));
                return;
            }
            ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(button.gameObject, data, ExecuteEvents.pointerUpHandler);
        }

        // The player's tap on the button of the highlighted copy, once the tutorial shows it.
        private static void TapHighlightedCopy(object highlighter)
        {
            GameObject copy = null;
            GameSession.WaitFor("the highlighted copy", () => (copy = (GameObject)EventsWorld.Get(highlighter, "_pulledObject")) != null);
            Tap(copy);
        }

        // The player's tap on the area the tutorial holds up over an element shown where it stands:
        // the highlighter's tap area laid over it.
        private static void TapHighlightedArea(object highlighter, TutorialElementType type)
        {
            Component element = null;
            GameSession.WaitFor("the highlighted " + type, () => (element = EventsWorld.Get(highlighter, "_cachedWidget") as Component)?.GetComponent<TutorialElementBehaviour>()?.Type == type);
            Tap(element.GetComponentsInChildren<EmptyGraphic>().Last().gameObject);
        }

        // A brand-new player's first launch: no hero on the device, the region picked on the
        // loading screen, which opens the first tutorial on the city. Tapping only the highlighted
        // copies and what the dialogues ask, he goes to the barber shop, confirms his look, names
        // his hero (the name checked, the hero made and loaded), is back on the city, whose bottom
        // menu's quest button leads to the quests, where the tutorial holds up the first quest.
        [Fact]
        public void ABrandNewPlayersTutorialGoesFromTheCityThroughTheBarberShopToTheQuests()
        {
            var platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            try
            {
                using (var session = new GameSession("Events/data/brandnew"))
                {
                    GameplaySettings.ResetServerInfo();
                    NetworkManager.Reload();
                    System.Func<QLRegionSlotBehaviour> region = () => Object.FindObjectsOfType<QLRegionSlotBehaviour>().FirstOrDefault(s => s.isActiveAndEnabled
                        && s.transform.Find("_regionName").GetComponent<TMPro.TMP_Text>().text == Lexicon.GetRegion(Tornelia.Stone.Network.RegionType.Europe));
                    GameSession.WaitFor("the region's slot", () => region() != null);
                    region().Selected();
                    Object.FindObjectOfType<QLLoadingPanelBehaviour>().ConfirmRegionSelection();
                    var tutorials = QLTutorialManager.Instance;
                    try
                    {
                        // The fade ends the first step on the city; Tara speaks.
                        Tutorial tutorial = null;
                        GameSession.WaitFor("the tutorial's first step", () => (tutorial = (Tutorial)EventsWorld.Get(tutorials, "_tutorial")) != null && tutorial.StepIndex == 1, 60);
                        Assert.Equal(SceneSwitcher.GameplayScreen.City, GameMaster.Switcher.CurrentScreen);
                        var dialogue = (QLNPCDialogue)EventsWorld.Get(tutorials, "_npcDialog");
                        var highlighter = EventsWorld.Get(tutorials, "_widgetHighlighter");
                        System.Action<int> talk = step => GameSession.WaitFor("the dialogue of step " + step + " to end", () => tutorial.StepIndex > step || PlayerTaps(dialogue.TestDialog));
                        talk(1);

                        // The barber shop button's copy opens the barber shop, where Holger speaks; the
                        // player confirms the look he is given, Holger speaks again and the name panel opens.
                        TapHighlightedCopy(highlighter);
                        GameSession.WaitFor("the barber shop's step", () => tutorial.StepIndex == 4);
                        var shop = EventsWorld.Find<QLBarberShopPanelBehaviour>();
                        talk(4);
                        Tap(((Component)EventsWorld.Get(shop, "_createHeroButton")).gameObject);
                        talk(6);
                        var name = (TMPro.TMP_InputField)EventsWorld.Get(shop, "_nameInput");
                        GameSession.WaitFor("the name input focused", () => name.isFocused);

                        // He types his name and confirms it: checked, his hero made and loaded, back on the city.
                        name.text = "Bram";
                        Tap(((Component)EventsWorld.Get(shop, "_confirmButton")).gameObject);
                        GameSession.WaitFor("the hero made, back on the city", () => tutorial.StepIndex == 9 && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.City);
                        Assert.Equal("BRAM", session.Server.Requests.Single(r => r.Path == "user/checkname/").Fields["name"]);
                        var created = session.Server.Requests.Single(r => r.Path == "user/createuser/").Fields;
                        Assert.Equal("BRAM", created["name"]);
                        Assert.Contains(created["body_hair"], new[] { "1", "2" });
                        Assert.Equal(("BRAM", 504u), (GameMaster.Hero.Stats.Name, GameMaster.Hero.ID));

                        // Holger speaks, the menus show, and the bottom menu's quest button's copy opens the quests.
                        talk(9);
                        Assert.True(QLInterfaceLoader.BottomMenuEnabled);
                        TapHighlightedCopy(highlighter);
                        GameSession.WaitFor("the quests' step", () => tutorial.StepIndex == 11 && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Quests);
                        talk(11);
                        var slot = QuestTests.QuestSlots(EventsWorld.Find<QLQuestPanelBehaviour>()).Single(s => s.GetQuestID() == 1);
                        GameSession.WaitFor("the first quest held up", () => EventsWorld.Get(highlighter, "_cachedWidget") == (object)slot.transform);
                        Assert.Equal(TutorialElementType.QuestSlot, tutorial.GetCurrentStep().ElementType);
                        Assert.False(NetworkManager.IsReloading);
                    }
                    finally
                    {
                        QLTutorialManager.BreakTutorial();
                        PopupManager.Instance.CloseAllPopups();
                    }
                }
            }
            finally
            {
                Application.platform = platform;
            }
        }

        // A new player (his hero made and saved) resumes on the quests screen, where the tutorial
        // holds up the first quest's slot; his tap on it opens the quest's details and the
        // tutorial goes on to their go button. Tapping only the highlighted copies, as the player
        // does: the go button opens the battle map and the quest's stage details, whose fight
        // button starts the stage's battle, on an Android device without a reload.
        [Fact]
        public void NewPlayersTutorialHighlightsTheFirstQuestWhoseTapOpensItsDetails()
        {
            var platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            try
            {
                GameplaySettings.HeroCreated.Set(true);
                GameplaySettings.TutorialVersion.Set(4);
                GameplaySettings.TestDots.Set(false);
                using (var session = EventsWorld.Start("Events/data/newplayer"))
                {
                    GameplaySettings.LastQuestType.Set(QuestType.Quest);
                    var panel = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                    var tutorials = QLTutorialManager.Instance;
                    try
                    {
                        Assert.True(tutorials.StartTutorial(TutorialType.Initial));
                        var tutorial = (Tutorial)EventsWorld.Get(tutorials, "_tutorial");
                        Assert.Equal(TutorialElementType.QuestSlot, tutorial.GetCurrentStep().ElementType);
                        var slot = QuestTests.QuestSlots(panel).Single(s => s.GetQuestID() == 1);
                        var highlighter = EventsWorld.Get(tutorials, "_widgetHighlighter");
                        GameSession.WaitFor("the first quest held up", () => EventsWorld.Get(highlighter, "_cachedWidget") == (object)slot.transform);
                        Assert.Same(slot.transform, EventsWorld.Get(highlighter, "_cachedWidget"));

                        slot.Selected();
                        GameSession.WaitFor("the details' go button step", () => tutorial.GetCurrentStep().ElementType == TutorialElementType.QuestDetailsGoButton);

                        Assert.NotNull(EventsWorld.Find<QLQuestDetailsPopup>());
                        Assert.Equal(TutorialElementType.QuestDetailsGoButton, tutorial.GetCurrentStep().ElementType);

                        // The go button's copy goes to the quest's place: the battle map, and the stage's details.
                        TapHighlightedCopy(highlighter);
                        GameSession.WaitFor("the stage details' fight button step", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BattleMap
                            && tutorial.GetCurrentStep().ElementType == TutorialElementType.StageDetailsFightButton);
                        var details = EventsWorld.Find<QLStageSlotBigBehaviour>();
                        Assert.Equal(1, details.GetStageNumber());

                        // The fight button's copy schedules the stage's battle, whose screen asks the server to begin it.
                        TapHighlightedCopy(highlighter);
                        var scheduled = GameMaster.Hero.Activity.ScheduledBattle;
                        Assert.Equal((1, 1, BattleDifficulty.Normal), (scheduled.LocationID, scheduled.StageNumber, scheduled.Difficulty));
                        GameSession.WaitFor("the battle screen's battle/battlebegin/ request", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle
                            && session.Server.Requests.Any(r => r.Path == "battle/battlebegin/"));
                        Assert.False(NetworkManager.IsReloading);
                    }
                    finally
                    {
                        QLTutorialManager.BreakTutorial();
                        PopupManager.Instance.CloseAllPopups();
                    }
                }
            }
            finally
            {
                Application.platform = platform;
            }
        }

        // The first tutorial resumes after the hero's saved step (the first battle won) on the
        // quests screen: the quest claimed there carries the step it completes and is saved; the
        // claim-rewards popup shows the reward (its graphics named by the asset list) until the
        // player closes it; on an Android device (which reloads the game on any exception) Tara's
        // picture plays its skeleton, her dialogue ends on the player's taps, its step is saved and
        // the next step starts.
        [Fact]
        public void TutorialDialogueEndsOnTapsIsSavedAndTheNextStepStarts()
        {
            // An Android device of this version whose hero is made.
            var platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            try
            {
                GameplaySettings.HeroCreated.Set(true);
                GameplaySettings.TutorialVersion.Set(4);
                using (var session = EventsWorld.Start())
                {
                    GameplaySettings.LastQuestType.Set(QuestType.Quest);
                    EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                    var tutorials = QLTutorialManager.Instance;
                    try
                    {
                        Assert.True(tutorials.StartTutorial(TutorialType.Initial));
                        var tutorial = (Tutorial)EventsWorld.Get(tutorials, "_tutorial");
                        var claimStep = tutorial.GetCurrentStep();
                        Assert.Equal(TutorialElementType.QuestSlotClaimButton, claimStep.ElementType);

                        // The player taps the claim button of the done quest that the highlighter holds up.
                        TapHighlightedCopy(EventsWorld.Get(tutorials, "_widgetHighlighter"));
                        Assert.NotSame(claimStep, tutorial.GetCurrentStep());
                        QLClaimRewardsPopup rewards = null;
                        GameSession.WaitFor("the claim rewards popup", () => (rewards = EventsWorld.Find<QLClaimRewardsPopup>()) != null
                            && tutorial.GetCurrentStep().WaitForPopup == PopupType.ClaimRewards);
                        Assert.NotNull(rewards);
                        Assert.Equal("35", session.Server.Requests.Single(r => r.Path == "quests/collect/").Fields["tutorial_step"]);

                        // The player taps through the rewards; the popup's hide animation ends it.
                        GameSession.RunUntil(() => !rewards.gameObject.activeInHierarchy || (bool)EventsWorld.Get(rewards, "_isClosing")
                            || PlayerTaps(rewards.NextReward), 2);
                        if (rewards.gameObject.activeInHierarchy)
                            rewards.FinishAndClose();
                        GameSession.WaitFor("Tara's dialogue", () => tutorial.GetCurrentStep().Dialogs != null
                            && Object.FindObjectsOfType<QLNPCBehaviour>().Any(n => n.gameObject.activeInHierarchy));
                        var dialogueStep = tutorial.GetCurrentStep();
                        Assert.Equal(NPCType.Tara, dialogueStep.Dialogs.Single().Type);

                        // The player taps the dialogue on to its end.
                        var dialogue = (QLNPCDialogue)EventsWorld.Get(tutorials, "_npcDialog");
                        GameSession.WaitFor("the dialogue to end", () => tutorial.GetCurrentStep() != dialogueStep || PlayerTaps(dialogue.TestDialog));
                        GameSession.WaitFor("the two user/settutorialstep/ requests", () => session.Server.Requests.Count(r => r.Path == "user/settutorialstep/") == 2);

                        Assert.Equal(new[] { "35", "35" }, session.Server.Requests.Where(r => r.Path == "user/settutorialstep/").Select(r => r.Fields["step"]));
                        Assert.Equal(TutorialElementType.QuestSlot, tutorial.GetCurrentStep().ElementType);
                        Assert.Equal(dialogueStep, tutorial.GetStep(tutorial.StepIndex - 1));
                        Assert.False(NetworkManager.IsReloading);
                    }
                    finally
                    {
                        QLTutorialManager.BreakTutorial();
                        PopupManager.Instance.CloseAllPopups();
                    }
                }
            }
            finally
            {
                Application.platform = platform;
            }
        }

        // The first tutorial resumed after its last free chest (tests/Events/data/tutorialend), on an
        // Android device, the player tapping only what it holds up and what its dialogues ask: the
        // hero screen's gear tab, the icon of item 804 on its gear page, the equip button, the stats,
        // the off-hand slot, the upgrade, the second quest's claim with its level-up, the campaign
        // button; its end is saved completed.
        [Fact]
        public void TheFirstTutorialResumedAtTheLastChest_EquipsAndUpgradesOnTheHeroScreen_AndEndsSaved()
        {
            var platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            try
            {
                GameplaySettings.HeroCreated.Set(true);
                GameplaySettings.TutorialVersion.Set(4);
                using (var session = EventsWorld.Start("Events/data/tutorialend"))
                {
                    var tutorials = QLTutorialManager.Instance;
                    var highlighter = EventsWorld.Get(tutorials, "_widgetHighlighter");
                    var dialogue = (QLNPCDialogue)EventsWorld.Get(tutorials, "_npcDialog");
                    try
                    {
                        Assert.True(tutorials.StartTutorial(TutorialType.Initial));
                        var tutorial = (Tutorial)EventsWorld.Get(tutorials, "_tutorial");
                        void Copy(TutorialElementType type)
                        {
                            GameSession.WaitFor("the highlighted " + type, () => tutorial.GetCurrentStep()?.ElementType == type
                                && (EventsWorld.Get(highlighter, "_cachedWidget") as Component)?.GetComponent<TutorialElementBehaviour>()?.Type == type);
                            TapHighlightedCopy(highlighter);
                        }
                        void Talk()
                        {
                            GameSession.WaitFor("the dialogue", () => tutorial.GetCurrentStep()?.Dialogs != null && tutorials.IsNPCVisible());
                            var step = tutorial.GetCurrentStep();
                            GameSession.WaitFor("the dialogue to end", () => tutorial.GetCurrentStep() != step || PlayerTaps(dialogue.TestDialog));
                        }
                        void Beside(TutorialElementType type)
                        {
                            GameSession.WaitFor("the highlighted " + type, () => (EventsWorld.Get(highlighter, "_cachedWidget") as Component)?.GetComponent<TutorialElementBehaviour>()?.Type == type);
                            Tap(((System.Collections.Generic.List<UnityEngine.UI.Button>)EventsWorld.Get(highlighter, "_bgButtons"))[0].gameObject);
                        }

                        Copy(TutorialElementType.BottomMenuHeroButton);
                        Talk();
                        Assert.Equal(SceneSwitcher.GameplayScreen.MainHero, GameMaster.Switcher.CurrentScreen);
                        Copy(TutorialElementType.HeroScreenGearTabButton);
                        TapHighlightedArea(highlighter, TutorialElementType.ItemIconButton);
                        Copy(TutorialElementType.ItemDetailsPopupEquipButton);
                        Beside(TutorialElementType.MainHeroStatsArea);
                        Assert.Equal("9804", session.Server.Requests.Single(r => r.Path == "item/puton/").Fields["itemID"]);
                        TapHighlightedArea(highlighter, TutorialElementType.HeroScreenEquippedOffhandButton);
                        Copy(TutorialElementType.ItemDetailsPopupUpgradeButton);
                        Beside(TutorialElementType.ItemUpgradeCostArea);
                        Copy(TutorialElementType.ItemUpgradePopupUpgradeButton);
                        // The upgrade animation's end, an event of its art, once the server has answered.
                        GameSession.WaitFor("the upgrade popup's close step", () => tutorial.GetCurrentStep()?.ElementType == TutorialElementType.ItemUpgradePopupCloseButton);
                        EventsWorld.Find<QLItemUpgradePopupBehaviour>().gameObject.SendMessage("AnimationEnd", null, SendMessageOptions.DontRequireReceiver);
                        Copy(TutorialElementType.ItemUpgradePopupCloseButton);
                        Assert.Equal(2, GameMaster.Hero.Gear.GetItem(9804).Level);
                        Copy(TutorialElementType.BottomMenuQuestButton);
                        Copy(TutorialElementType.QuestSlotClaimButton);

                        // The level-up popup's claim, then the player taps through the rewards.
                        QLLevelUpPopupBehaviour levelUp = null;
                        GameSession.WaitFor("the level-up popup", () => (levelUp = EventsWorld.Find<QLLevelUpPopupBehaviour>()) != null && levelUp.gameObject.activeInHierarchy);
                        Tap(((Component)EventsWorld.Get(levelUp, "_buttonClaim")).gameObject);
                        GameSession.WaitFor("the claim rewards step", () => tutorial.GetCurrentStep()?.WaitForPopup == PopupType.ClaimRewards);
                        var rewards = EventsWorld.Find<QLClaimRewardsPopup>();
                        GameSession.RunUntil(() => !rewards.gameObject.activeInHierarchy || (bool)EventsWorld.Get(rewards, "_isClosing") || PlayerTaps(rewards.NextReward), 2);
                        if (rewards.gameObject.activeInHierarchy)
                            rewards.FinishAndClose();
                        Copy(TutorialElementType.BottomMenuCampaginButton);
                        Talk();

                        Assert.Equal(SceneSwitcher.GameplayScreen.BattleMap, GameMaster.Switcher.CurrentScreen);
                        GameSession.WaitFor("the tutorial's end saved", () => session.Server.Requests.Any(r => r.Path == "user/settutorialstep/" && r.Fields["step"] == "1024"));
                        Assert.True(QLTutorialManager.IsTutorialCompleted(TutorialType.Initial));
                        Assert.Equal("575", session.Server.Requests.Single(r => r.Path == "quests/collect/").Fields["questID"]);
                        Assert.False(NetworkManager.IsReloading);
                    }
                    finally
                    {
                        QLTutorialManager.BreakTutorial();
                        PopupManager.Instance.CloseAllPopups();
                    }
                }
            }
            finally
            {
                Application.platform = platform;
            }
        }
    }
}

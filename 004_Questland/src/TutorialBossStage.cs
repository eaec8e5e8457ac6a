/*
 * Defines a one-step boss stage tutorial. On the battle map it highlights the stage details
 * rewards area with user data 3 and ends when the highlight is closed.
 */
using System.Collections.Generic;
using Questland;

public class TutorialBossStage : Tutorial
{
	public enum SaveableStep
	{
		SaveAll = 0
	}

	public TutorialBossStage()
	{
		Type = TutorialType.BossStage;
		_steps = new List<TutorialStep>
		{
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
				ElementType = TutorialElementType.StageDetailsRewardsArea,
				ElementUserData = 3,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_BOSS_STAGE_TIP_1),
				SaveAs = (int)SaveableStep.SaveAll
			}
		};
	}
}

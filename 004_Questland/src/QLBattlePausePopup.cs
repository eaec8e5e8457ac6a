/*
 * Shows the in-battle pause popup: a stage label ("<stage> <location rank>-<stage number>"), the
 * location name, a wave progress strip, star-requirement texts and music/sound toggles, all read
 * from GameMaster.World.CurrentBattleInfo when Show runs. For boss, power-trial, dungeon, demon
 * and survival screens, Show only writes the screen name and skips the rest of the setup.
 * Surrender goes through the static ExitBattle, which other code can call with its own popup type.
 * ExitBattle shows a confirmation popup and only ends the battle when the player confirms.
 * Continue simply hides the popup.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using TMPro;
using Questland;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;
using System;

public class QLBattlePausePopup : GenericPopupBehaviour
{
	[SerializeField] private TextMeshProUGUI _stageNumbers;
	[SerializeField] private TextMeshProUGUI _locationNme;
	[SerializeField] private TextMeshProUGUI _labelPauseInfo;
	[SerializeField] private TextMeshProUGUI _popupTitle;
	[SerializeField] private ToggleButton _musicCheckbox;
	[SerializeField] private ToggleButton _soundCheckbox;
	[SerializeField] private QLButtonLoader _buttonContinue;
	[SerializeField] private QLButtonLoader _buttonSurrender;
	[SerializeField] private TextMeshProUGUI _starRequirementsText;

	[SerializeField] private TextMeshProUGUI _starReqText1;
	[SerializeField] private TextMeshProUGUI _starReqText2;
	[SerializeField] private TextMeshProUGUI _starReqText3;

	/// <summary>
	/// One progress marker per defender wave; markers past the wave count are hidden, so the list
	/// must hold at least as many entries as the longest battle has waves.
	/// </summary>
	[SerializeField] private List<QLBattleStageProgress> _stageList;

	protected override void Awake()
	{
		ListenToEvents(GameEventType.LocalizationChanged);
		base.Awake();
	}

	protected override void UpdateLocalization()
	{
		_labelPauseInfo.text = Lexicon.Get(LexiconTags.T_GAME_PAUSED);
		_buttonContinue.UpdateContent(Lexicon.Get(LexiconTags.B_CONTINUE));
		_buttonSurrender.UpdateContent(Lexicon.Get(LexiconTags.B_SURRENDER));

		// Star-requirement and title labels may be absent from a prefab variant, so each is
		// checked before writing.
		if (_starRequirementsText != null)
		{
			_starRequirementsText.text = Lexicon.GetByTextTag("T_STARS_REQUIREMENTS");
		}

		if (_popupTitle != null)
		{
			_popupTitle.text = Lexicon.Get(LexiconTags.T_GAME_PAUSED);
		}

		base.UpdateLocalization();
	}

	public override TweenBase Show(object parameter)
	{
		// Both labels are cleared first so that none of the early returns below leaves text from
		// an earlier showing.
		_stageNumbers.text = string.Empty;
		_locationNme.text = string.Empty;

		if (CheckIfTowerOrBossBattle())
		{
			// The enum name is split at camel-case boundaries and upper-cased, so BossBattle
			// becomes "BOSS BATTLE".
			_stageNumbers.text = StringFormatter.SplitCamelCase(GameMaster.Switcher.CurrentScreen.ToString()).ToUpper();
			return base.Show(parameter);
		}


		BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
		if (battleInfo == null)
		{
			return base.Show(parameter);
		}

		BattleLocation battleLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(battleInfo.Config.LocationType);
		if (battleLocation == null)
		{
			return base.Show(parameter);
		}

		SetSoundsWidgets();
		SetStarRequirements();
		// The parameter is unboxed straight to int as the current wave index, so callers must pass
		// a boxed int here.
		SetupStageProgress((int)parameter);

		var locationNumber = GetLocationNumber(battleLocation.ID);
		// Example: a location ranked second by OrderBy with stage number 5 gives "<stage> 2-5".
		_stageNumbers.text = Lexicon.Get(LexiconTags.T_STAGE) + " " + locationNumber + "-" + battleInfo.Config.StageNumber;
		_locationNme.text = battleLocation.Name.ToUpper();


		return base.Show(parameter);
	}

	/// <summary>
	/// Marks each wave marker by index. Example: 3 waves, current index 1, boss on the last wave
	/// and 5 markers gives finished, current, boss, then two hidden.
	/// </summary>
	private void SetupStageProgress(int currentWaveIndex)
	{
		var waveCount = GameMaster.World.CurrentBattleInfo.DefenderWavesCount;
		for (int i = 0; i < _stageList.Count; ++i)
		{
			if (i >= waveCount)
			{
				_stageList[i].gameObject.SetActive(false);
				continue;
			}

			var battleStage = GameMaster.World.CurrentBattleInfo.GetStage();

			// The boss check runs before the finished and current checks, so the last wave shows
			// the boss marker even when it is the current one.
			if (i == waveCount - 1 && battleStage != null && battleStage.IsBoss((BattleDifficulty)GameMaster.World.CurrentBattleInfo.Config.Difficulty))
			{				
				_stageList[i].SetBoss();
				continue;
			}

            if (i < currentWaveIndex)
			{
				_stageList[i].SetFinished();
                continue;
			}

			if (i == currentWaveIndex)
			{
				_stageList[i].SetCurrent();
				continue;
			}

            _stageList[i].SetNotFinished();
		}
	}

	private bool CheckIfTowerOrBossBattle()
	{
		var battleScreen = GameMaster.Switcher.CurrentScreen;
		return battleScreen == SceneSwitcher.GameplayScreen.BossBattle || battleScreen == SceneSwitcher.GameplayScreen.PowerTrialBattle || 
			battleScreen == SceneSwitcher.GameplayScreen.DailyDungeonBattle || battleScreen == SceneSwitcher.GameplayScreen.DailyDemonBattle ||
			battleScreen == SceneSwitcher.GameplayScreen.SurvivalBattle;
	}

	/// <summary>
	/// Returns the 1-based position of the location after sorting all locations by OrderBy, or 0
	/// when the list is null or the id is not found; the list returned by GetAll is sorted in
	/// place.
	/// </summary>
	public int GetLocationNumber(int battleLocationId)
	{
		List<BattleLocation> battleLocations = GameMaster.World.BattleLocations.GetAll();
		if (battleLocations == null)
		{
			Log.Message(MessageType.Error, "Battle Locations are null");
			return 0;
		}


		battleLocations.Sort(Comparison);

		for (int i = 0, count = battleLocations.Count; i < count; ++i)
		{
			if (battleLocations[i].ID == battleLocationId)
			{
				return i + 1;
			}
		}

		return 0;
	}

	/// <summary>
	/// Sorts ascending by OrderBy: returns 1 when the first location's OrderBy is larger and -1
	/// otherwise.
	/// </summary>
	private static int Comparison(BattleLocation battleLocation, BattleLocation location)
	{
		return battleLocation.OrderBy > location.OrderBy ? 1 : -1;
	}

	public void OnSurrenderClick()
	{
		ExitBattle(PopupType);
	}

	/// <summary>
	/// With no current battle it ends the battle immediately without asking; otherwise the exit
	/// waits for the confirmation popup.
	/// </summary>
	public static void ExitBattle(PopupType popupType)
	{
		var battleInfo = GameMaster.World.CurrentBattleInfo;
		if (battleInfo == null)
		{
			GameMaster.Events.Rise(GameEventType.BattleEnded);
			GameMaster.Switcher.ExitBattle(BattleModeType.None, BattleLocationType.Unknown);
			return;
		}

		Action confirmAction = () =>
		{
			// Hides the popup that started the surrender before raising BattleEnded and exiting
			// with the battle's mode, location and difficulty.
			PopupManager.Instance.HidePopup(popupType);
			GameMaster.Events.Rise(GameEventType.BattleEnded);
			GameMaster.Switcher.ExitBattle(battleInfo.Config.Mode, battleInfo.Config.LocationType, (BattleDifficulty)battleInfo.Config.Difficulty);
		};

		var parameters = new Dictionary<string, object>
			{
				{ "confirmAction", confirmAction },
				{ "cancelAction", null },
				{ "textToShow", (battleInfo.Config.Mode == BattleModeType.EventBoss ? Lexicon.GetByTextTag("I_CONFIRM_EVENT_BOSS_BATTLE_SURRENDER") : Lexicon.Get(LexiconTags.I_CONFIRM_BATTLE_SURRENDER))},
            };


		PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, parameters);
	}

	public void OnContinueClick()
	{
		PopupManager.Instance.HidePopup(PopupType);
	}

	public void ToggleMusic()
	{
		// Flips between muted and full volume: any level above 0 becomes 0, and 0 becomes 1, so an
		// earlier partial level is not restored.
		CrossRegionSettings.MusicVolume.Set(CrossRegionSettings.MusicVolume.Get() > 0
			? 0
			: 1);
		SetSoundsWidgets();
	}

	public void ToggleSounds()
	{
		CrossRegionSettings.SoundVolume.Set(CrossRegionSettings.SoundVolume.Get() > 0
			? 0
			: 1);
		SetSoundsWidgets();
	}

	/// <summary>
	/// A checkbox is toggled on when its volume is above 0.
	/// </summary>
	private void SetSoundsWidgets()
	{
		_musicCheckbox.Toggle(CrossRegionSettings.MusicVolume.Get() > 0);
		_soundCheckbox.Toggle(CrossRegionSettings.SoundVolume.Get() > 0);
	}

	private void SetStarRequirements()
	{
		var battleInfo = GameMaster.World.CurrentBattleInfo;
		if (battleInfo == null)
		{
			return;
		}

        var battleStage = GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(battleInfo.Config.LocationType, battleInfo.Config.StageNumber);
        if (battleStage == null || _starReqText1 == null)
        {
            return;
        }

        _starReqText1.text = Lexicon.GetByTextTag("T_WIN_A_FIGHT");
		// The shown turn count is one less than the value GetRequiredTurnsForStars returns; for
		// example, a stored 6 for two stars displays 5.
		_starReqText2.text = Lexicon.GetByTextTag("I_WIN_IN_X_TURNS", battleStage.GetRequiredTurnsForStars((BattleDifficulty)battleInfo.Config.Difficulty, 2) - 1);
		_starReqText3.text = Lexicon.GetByTextTag("I_WIN_IN_X_TURNS", battleStage.GetRequiredTurnsForStars((BattleDifficulty)battleInfo.Config.Difficulty, 3) - 1);
	}

}

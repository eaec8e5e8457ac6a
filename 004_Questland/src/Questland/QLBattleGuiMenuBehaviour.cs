/*
 * Drives the battle menu button and its title. The title reads B_BATTLE_MENU in campaign battles
 * and B_QUIT otherwise. Clicking the button either leaves a boss battle at once, or pauses battle
 * time and opens the pause popup with the current wave number, which is tracked from
 * BattleMoveToNextEnemy events. The button stays disabled while the popup is open and is
 * re-enabled when it closes, which also resumes time. It is also disabled when the battle ends,
 * and on enable while the initial tutorial is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Tornelia.Questland;
using Tornelia.Stone.Extensions;
using Tornelia.Questland.Battle;

namespace Questland
{
	public class QLBattleGuiMenuBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _menuTitle;

		[SerializeField]
		private Button _menuButton;

		private int _currentWave;

		protected override void Awake()
		{
			ListenToEvents(new GameEventType[3]
			{
				GameEventType.BattleEnded,
				GameEventType.LocalizationChanged,
				GameEventType.BattleMoveToNextEnemy
			});
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
			_menuTitle.text = Lexicon.GetByTextTag((currentBattleInfo == null || currentBattleInfo.Config.Mode != BattleModeType.Campaign) ? "B_QUIT" : "B_BATTLE_MENU");
			base.UpdateLocalization();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.BattleEnded:
				_menuButton.interactable = false;
				break;
			case GameEventType.BattleMoveToNextEnemy:
				// The wave number comes in as the event parameter and is later handed to the pause
				// popup.
				_currentWave = (int)gameEvent.Parameter;
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			_menuButton.interactable = !QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial);
			base.OnEnable();
		}

		public void OpenMenu()
		{
			// Clicks are ignored while the pause popup is already visible, so time is not paused
			// twice.
			if (!PopupManager.Instance.IsPopupVisible(PopupType.PauseBattle))
			{
				// Boss battles skip the popup and exit directly without raising BattleTimePaused.
				if (GameMaster.World.CurrentBattleInfo.IsBoss())
				{
					QLBattlePausePopup.ExitBattle(PopupType.None);
					return;
				}
				// The button stays disabled until OnPauseClosed re-enables it.
				_menuButton.interactable = false;
				GameMaster.Events.Rise(GameEventType.BattleTimePaused);
				PopupManager.Instance.ShowPopup(PopupType.PauseBattle, _currentWave, null, OnPauseClosed);
			}
		}

		private void OnPauseClosed()
		{
			// Time is resumed in both branches. Re-enabling is skipped when the button is null or
			// already destroyed by the time the popup closes.
			if (_menuButton == null || _menuButton.Destroyed())
			{
				GameMaster.Events.Rise(GameEventType.BattleTimeResumed);
			}
			else
			{
				GameMaster.Events.Rise(GameEventType.BattleTimeResumed);
				_menuButton.interactable = true;
			}
		}
	}
}

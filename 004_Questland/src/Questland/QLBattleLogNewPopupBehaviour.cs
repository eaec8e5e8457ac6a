/*
 * Builds the detailed battle log by replaying the current battle offline when the popup is shown.
 * Attack hits and passive activations from the replay are forwarded through listener classes into
 * a BattleLogNewLogic. That logic object then adds a win/lose slot and spawns the log entries over
 * time in a coroutine. A help overlay fades in on request and hides instantly.
 */
using UnityEngine;
using Tornelia.Questland;
using TMPro;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using System;

namespace Questland
{
	public class QLBattleLogNewPopupBehaviour : GenericPopupBehaviour
	{
		// Logs
		[SerializeField] private Transform _logContainer;
		[SerializeField] private GameObject _progressTemplate;
		[SerializeField] private GameObject _heroCompareTemplate;
		[SerializeField] private GameObject _winLoseTemplate;
		[SerializeField] private GameObject _waveTemplate;
		[SerializeField] private GameObject _slotTemplate;
		[SerializeField] private GameObject _turnTemplate;

		// Help
		[SerializeField] private CanvasGroup _helpCanvas;
		[SerializeField] private TextMeshProUGUI _textHelpContent;
		/// <summary>
		/// Holds the help fade; while it plays, both ShowHelp and HideHelp ignore clicks.
		/// </summary>
		private TweenBase _helpAnimation;

		private BattleLogNewLogic _logNewLogic;

		public override TweenBase Show(object parameter)
		{
			SetupLog();
			SetupHelp();
			return base.Show(parameter);
		}

		private void SetupLog()
		{
			var battleInfo = GameMaster.World.CurrentBattleInfo;
			if (battleInfo == null)
			{
				Log.Message(MessageType.Warning, "Last battle info is null");
				return;
			}

			// The battle info is flagged as a replay before the reset and re-run.
			battleInfo.IsReplay = true;

			var logEnabled = BattleFlow.LogEnabled;
			// Global battle logging is turned off for the replay and the previous value is
			// restored afterwards.
			BattleFlow.LogEnabled = false;

			battleInfo.Reset();
			var battleFlow = new BattleFlow(battleInfo);

			var attackListener = new AttackListener(battleInfo, (innerBattleInfo, attack) => ShowLog(innerBattleInfo, attack));
			var actionController = new AttackListenerController(battleFlow, attackListener);

			var passiveListener = new PassiveListener((innerBattleInfo, innerWarrior, innerPassive, activation) => UpdatePassives(innerBattleInfo, innerWarrior, innerPassive, activation));
			var passivesController = new PassiveNotificationController(battleFlow, passiveListener);

			// The log logic must exist before Replay, because the listener callbacks write into
			// _logNewLogic.
			_logNewLogic = new BattleLogNewLogic(battleInfo, _winLoseTemplate, _progressTemplate, _heroCompareTemplate, _waveTemplate, _turnTemplate, _slotTemplate, 
				_logContainer);

			battleFlow.Replay();
			passivesController.Clear();
			// Once Replay returns, both controllers are cleared so the throwaway flow stops
			// feeding these listeners.
			actionController.Clear();

			BattleFlow.LogEnabled = logEnabled;

			_logNewLogic.CreateWinSlot(battleInfo);
			// Entries gathered during the replay are added to the container over time by this
			// coroutine, not all at once.
			StartCoroutine(_logNewLogic.SpawnInTime());
		}

		/// <summary>
		/// Forwards only attack hits, each paired with the battle info given at construction;
		/// attack-performing events are ignored.
		/// </summary>
		private class AttackListener : IAttackView
		{
			private readonly Action<BattleInfo, IAttackModel> _attackDelegate;
			private readonly BattleInfo _battleInfo;

			public AttackListener(BattleInfo battleInfo, Action<BattleInfo, IAttackModel> attackDelegate)
			{
				_battleInfo = battleInfo;
				_attackDelegate = attackDelegate;
			}

			public void Clear()
			{
			}

			public void HandleAttackPerforming(object sender, AttackEventArgs e)
			{
			}

			public void HandleAttackHit(object sender, AttackEventArgs e)
			{
				if (e == null || _attackDelegate == null)
				{
					return;
				}

				_attackDelegate(_battleInfo, e.Attack);
			}
		}
		private void ShowLog(BattleInfo battleInfo, IAttackModel attack)
		{
			_logNewLogic.AddLog(battleInfo, attack);
		}

		private class PassiveListener : IPassivesNotificationView
		{
			private readonly Action<BattleInfo, IWarriorModel, IPassiveEffectModel, bool> _passiveDelegate;

			public PassiveListener(Action<BattleInfo, IWarriorModel, IPassiveEffectModel, bool> passiveDelegate)
			{
				_passiveDelegate = passiveDelegate;
			}

			public void Clear()
			{
				// Replaces every subscriber with an empty delegate rather than null.
				OnEffectFinished = delegate { };
			}

			public event EventHandler<PassiveEventArgs> OnEffectFinished;

			public void HandlePassiveActivated(object sender, PassiveEventArgs args)
			{
				if (args == null || _passiveDelegate == null)
				{
					return;
				}
				// The passive is reported with activation true and the battle info taken from the
				// event's flow, then OnEffectFinished fires at once with the same args.
				_passiveDelegate(args.Flow.BattleInfo(), args.Warrior, args.Passive, true);

				if (OnEffectFinished != null)
				{
					OnEffectFinished(this, args);
				}
			}

			public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
			{
				if (args == null || _passiveDelegate == null)
				{
					return;
				}
				_passiveDelegate(args.Flow.BattleInfo(), args.Warrior, args.Passive, false);
				if (OnEffectFinished != null)
				{
					OnEffectFinished(this, args);
				}
			}
		}

		void UpdatePassives(BattleInfo battleInfo, IWarriorModel warrior, IPassiveEffectModel passive, bool activation)
		{
			_logNewLogic.UpdatePassives(battleInfo, warrior, passive, activation);
		}


		private void SetupHelp()
		{
			_textHelpContent.text = Lexicon.GetByTextTag("T_BATTLE_LOG_HELP_CONTENT");
		}
		// Events
		#region Events
		public void OnClickHide()
		{
			PopupManager.Instance.HidePopup(PopupType);
		}

		public void ShowHelp()
		{
			if (_helpAnimation != null && _helpAnimation.IsPlaying())
			{
				return;
			}

			_helpCanvas.gameObject.SetActive(true);
			// Fades the overlay from 0 to 1 alpha over 0.3 s on unscaled time, so it still runs if
			// the game's time scale is 0; the overlay becomes interactable only when the fade
			// finishes.
			_helpAnimation = new TweenCanvasGroupAlpha(_helpCanvas, 0f, 1f)
			{
				Time = 0.3f,
				UnscaledTime = true,
				OnFinish = () =>
				{
					_helpCanvas.interactable = true;
					_helpAnimation.Stop();
				}
			};

			_helpAnimation.Play();
		}

		public void HideHelp()
		{
			if (_helpAnimation != null && _helpAnimation.IsPlaying())
			{
				return;
			}
			// Hiding has no fade: interactivity is turned off and the object is deactivated at
			// once.
			_helpCanvas.interactable = false;
			_helpCanvas.gameObject.SetActive(false);
		}
		#endregion
	}
}

/*
 * Shows whether the battle runs in manual or full-auto mode and lets the player switch between
 * them. At battle start the mode text comes from the event parameter. AutoAttackChange toggles the
 * stored gameplay setting, updates the text and raises a change event for other listeners.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLBattleGuiAttackModeBehaviour : QLBattleGuiBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _mode;

		[SerializeField]
		private TextMeshProUGUI _attack;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.BattleBegin, GameEventType.BattleEnded, GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void OnDisable()
		{
			if (enabled)
			{
				Tornelia.Stone.TweensManager.RemoveAllAnimationsByCreator(this);
			}

			base.OnDisable();
		}

		protected override void UpdateLocalization()
		{
			_attack.text = Lexicon.Get(LexiconTags.T_ATTACK);
		}

		private void SetModeText(bool isAutoAttack)
		{
			_mode.text = Lexicon.GetByTextTag(isAutoAttack ? "B_BATTLE_FULL_AUTO" : "B_BATTLE_MANUAL");
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleBegin:
				{
					Show();
					BattleBeginEventParam battleBeginParam = gameEvent.Parameter as BattleBeginEventParam;
					// A missing or wrongly typed parameter is treated as auto attack.
					SetModeText(battleBeginParam == null || battleBeginParam.IsAutoAttack);
					break;
				}

				case GameEventType.BattleEnded:
				{
					gameObject.Deactivate();
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		private Tornelia.Stone.Utils.Setting<BattleAttackMode> AttackMode()
		{
			return GameplaySettings.AutoBattle;
		}

		/// <summary>
		/// Only Manual and FullAuto are swapped; any other stored mode is left as it is and the
		/// text then shows manual. The event carries true when the mode after the switch is full
		/// auto.
		/// </summary>
		public void AutoAttackChange()
		{
			switch (AttackMode().Get())
			{
				case BattleAttackMode.Manual:
					AttackMode().Set(BattleAttackMode.FullAuto);
					break;
				case BattleAttackMode.FullAuto:
					AttackMode().Set(BattleAttackMode.Manual);
					break;
			}

			SetModeText(AttackMode().Get() == BattleAttackMode.FullAuto);
			GameMaster.Events.Rise(GameEventType.BattleAutoAttackChanged, AttackMode().Get() == BattleAttackMode.FullAuto);
		}

		/// <summary>
		/// While the initial tutorial is active, the panel stays fully transparent instead of
		/// fading in.
		/// </summary>
		private void Show()
		{
			if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
			{
				_canvasGroup.alpha = 0f;
				return;
			}
			new TweenCanvasGroupAlpha(_canvasGroup, 0f, 1f)
			{
				Time = 0.3f,
				UnscaledTime = true,
				Creator = this
			}.Play();
		}
	}
}

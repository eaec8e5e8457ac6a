/*
 * Shows a countdown of the rounds left in a battle with a turn limit. BattleBegin seeds the count
 * with the battle's turn limit, and each attack hit recomputes it from the attack's turn. When the
 * count changes to a value from 1 up to _startShowingRoundsLeft, the number is written and the
 * "show" trigger fires. The label switches between the plural and singular text tags by the count
 * when localization is updated. The object deactivates when the battle ends, or when it begins
 * without battle info.
 */
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using System;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLBattleGuiRoundsLeftBehaviour : QLBattleGuiBehaviour, IAttackView
	{
		/// <summary>
		/// The countdown appears only when the rounds left are at or below this value.
		/// </summary>
		[SerializeField]
		private int _startShowingRoundsLeft = 3;

		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private TextMeshProUGUI _label;

		[SerializeField]
		private TextMeshProUGUI _rounds;

		[SerializeField]
		private string _singularRoundsTranlation;

		[SerializeField]
		private string _pluralRoundsTranlation;

		private const string SHOW_TRIGGER = "show";

		private int _roundLeft;

		protected override void Awake()
		{
			ListenToEvents(new GameEventType[3]
			{
				GameEventType.BattleBegin,
				GameEventType.BattleEnded,
				GameEventType.LocalizationChanged
			});
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			// Counts above 1 use the plural tag; 1, 0 and negative counts use the singular tag. An
			// empty tag leaves the current label text.
			string labelTag = ((_roundLeft > 1) ? _pluralRoundsTranlation : _singularRoundsTranlation);
			if (!string.IsNullOrEmpty(labelTag))
			{
				_label.text = Lexicon.GetByTextTag(labelTag);
			}
			base.UpdateLocalization();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.BattleBegin:
			{
				BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
				if (currentBattleInfo == null)
				{
					base.gameObject.Deactivate();
					return;
				}
				// Seeding with the limit means a hit on turn 0 changes nothing. With a limit of
				// 10, turn 0 gives 10, which equals the stored count.
				_roundLeft = currentBattleInfo.Config.TurnsLimit;
				break;
			}
			case GameEventType.BattleEnded:
				base.gameObject.Deactivate();
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		private void SetCurrentRound(int round)
		{
			BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
			if (currentBattleInfo == null)
			{
				return;
			}
			// Example: with a limit of 10, turn 8 gives 2, which is within the default 3, so "2"
			// is shown. Turn 10 gives 0, which is stored but not shown.
			int roundsLeft = currentBattleInfo.Config.TurnsLimit - round;
			if (roundsLeft != _roundLeft)
			{
				_roundLeft = roundsLeft;
				if (_roundLeft <= _startShowingRoundsLeft && _roundLeft > 0)
				{
					_rounds.text = _roundLeft.ToString();
					_animator.SetTrigger("show");
				}
			}
		}

		public void Clear()
		{
		}

		public void HandleAttackPerforming(object sender, AttackEventArgs e)
		{
		}

		public void HandleAttackHit(object sender, AttackEventArgs e)
		{
			if (e != null && e.Attack != null)
			{
				SetCurrentRound(e.Attack.Turn);
			}
		}
	}
}

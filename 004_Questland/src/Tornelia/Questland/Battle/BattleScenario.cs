/*
 * Plays back the attack list recorded in BattleInfo one attack at a time, in step with animation
 * callbacks. PerformAttack stores the attack's execution as a one-shot continuation
 * (_attackAction), sets the pause flag and hands control to the passive-effect queue.
 * HandleNextPassiveEffect plays one queued passive change per call, and when the queue is empty
 * ResumeNextAttack runs the stored continuation or a NextAttack that was deferred while paused.
 * HandleAttackHit, HandleAttackFinished and HandleDefenseFinished report animation progress; after
 * the last defender finishes, or when the attack has no defenders, NextAttack moves to the next
 * attack. When the attacks run out, NextAttack decides between loss, the next defender wave, win
 * or a player decision. Repeated reports for the same warrior and attack are ignored through
 * per-kind lists of handled pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tornelia.Questland.MVC;
using Questland;
using Tornelia.Stone;

namespace Tornelia.Questland.Battle
{
	class BattleScenario
	{
		private readonly Action<BattleResultType> _onBattleFinished;
		private readonly Action<IAttackModel> _onPerformAttack;
		private readonly Action _onPlayerDecision;
		private readonly Action _onDefendersWaveDefeated;
		private readonly PassiveActionDelegate _onPassiveActivated;
		private readonly PassiveActionDelegate _onPassiveDeactivated;
		private readonly IBattleFlowModel _flow;
		/// <summary>
		/// Index into BattleInfo's attacks; only NextAttack advances it and Reset sets it back to
		/// 0.
		/// </summary>
		private int _currentAttackIndex;
		/// <summary>
		/// While set, NextAttack only raises _executeNextAttack, and the next ResumeNextAttack runs
		/// it.
		/// </summary>
		private bool _nextAttackPaused;
		private bool _executeNextAttack;
		/// <summary>
		/// One-shot continuation: ResumeNextAttack clears it before calling it, so a continuation
		/// stored during that call is kept for the next resume.
		/// </summary>
		private Action _attackAction;
		/// <summary>
		/// Set from the attack's defender count in HandleAttackHit; HandleDefenseFinished counts it
		/// down and advances at 0.
		/// </summary>
		private int _defendersCount;
		/// <summary>
		/// ID of the delayed job that logs a battle freeze outside production; it is removed when
		/// the attack closure runs.
		/// </summary>
		private uint _lastAttackJobID;
		/// <summary>
		/// Each list holds (warrior ID, attack ID) pairs already handled for one kind of callback;
		/// Reset clears them.
		/// </summary>
		private readonly List<HandledAttackInfo> _handledAttackHit = new List<HandledAttackInfo>();
		private readonly List<HandledAttackInfo> _handledAttackFinished = new List<HandledAttackInfo>();
		private readonly List<HandledAttackInfo> _handledAttackDefended = new List<HandledAttackInfo>();
		private readonly List<HandledAttackInfo> _handledBattleBonuses = new List<HandledAttackInfo>();
		/// <summary>
		/// Queue of participants whose passive changes are still to be played, head first.
		/// </summary>
		private readonly List<HandledPassiveInfo> _passivesToHandle = new List<HandledPassiveInfo>();

		/// <summary>
		/// Missing arguments are logged but still stored; the two passive delegates are not
		/// checked.
		/// </summary>
		public BattleScenario(BattleInfo battleInfo, IBattleFlowModel flowModel, Action<BattleResultType> onBattleFinished, Action<IAttackModel> onPerformAttack, Action onPlayerDecision, Action onDefendersWaveDefeated,
			PassiveActionDelegate onPassiveActivated, PassiveActionDelegate onPassiveDeactivated)
		{
			if (battleInfo == null)
			{
				GLog.Error("creating BattleScenario without BattleInfo");
			}
			if (flowModel == null)
			{
				GLog.Error("creating BattleScenario without IBattleFlowModel");
			}
			if (onBattleFinished == null)
			{
				GLog.Error("creating BattleScenario without onBattleFinished delegate");
			}
			if (onPerformAttack == null)
			{
				GLog.Error("creating BattleScenario without onPerformAttack delegate");
			}
			if (onPlayerDecision == null)
			{
				GLog.Error("creating BattleScenario without onPlayerDecision delegate");
			}
			if (onDefendersWaveDefeated == null)
			{
				GLog.Error("creating BattleScenario without onDefendersWaveDefeated delegate");
			}

			BattleInfo = battleInfo;
			_flow = flowModel;
			_onBattleFinished = onBattleFinished;
			_onPerformAttack = onPerformAttack;
			_onPlayerDecision = onPlayerDecision;
			_onDefendersWaveDefeated = onDefendersWaveDefeated;
			_onPassiveActivated = onPassiveActivated;
			_onPassiveDeactivated = onPassiveDeactivated;
		}

		public BattleInfo BattleInfo { get; private set; }
		public int CurrentDefenderWaveIndex { get; private set; }
		public int CurrentAttackerWaveIndex { get; private set; }
		public int Turns { get; private set; }
		public bool HasAttacks => BattleInfo.GetAttack(_currentAttackIndex) != null;
		public int CurrentAttackIndex => _currentAttackIndex;

		public void StartBattle(Action onFinished)
		{
			// First wave starts at round 1, wave index 0, with warriors from both sides.
			StartWave(1,0, false, onFinished);
		}

		public void StartWave(int round, int wave, bool defendersOnly, Action onFinished)
		{
			// onFinished runs through ResumeNextAttack once the passive queue built below has
			// drained.
			_attackAction = onFinished;

			_passivesToHandle.Clear();
			var warriors = defendersOnly ? _flow.BattleInfo().GetAllDefenders() : _flow.BattleInfo().GetAllWarriors();
			for (var i = 0; i < warriors.Count; i++)
			{
				var warrior = warriors[i];
				if (warrior.PassivesActive.Length == 0)
					continue;

				var passivesToControl = new List<IPassiveEffectModel>(warrior.PassivesActive);
				var participant = new Attack.ParticipantInfo() { ID = warrior.InitialStats.ID };
				var waveID = BattleInfo.GetWaveForWarrior(participant.ID);
				var isAttacker = BattleInfo.IsAttacker(participant.ID);

				// && binds tighter than ||, so a warrior is skipped when it is an attacker outside
				// CurrentAttackerWaveIndex or a defender outside CurrentDefenderWaveIndex; a
				// defender in wave 1 while index 0 is current is skipped.
				if (isAttacker && waveID != CurrentAttackerWaveIndex || (!isAttacker && waveID != CurrentDefenderWaveIndex))
					continue;

				participant.PassivesActivated.AddRange(passivesToControl);
				_passivesToHandle.Add(new HandledPassiveInfo { Participant = participant, Round = round, Wave = wave });
			}

			HandleNextPassiveEffect();
		}

		/// <summary>
		/// Does nothing unless TestDots is on; adds a dump of the battle moves when the battle
		/// panel is current, and shows an alert outside production.
		/// </summary>
		public static void LogBattleFreeze(string possibleReason, IAttackModel attack)
		{
			if (!GameplaySettings.TestDots.Get())
				return;

			var builder = new StringBuilder();
			if (attack != null)
				builder.AppendLine(attack.ToString());
			if (GameMaster.World.CurrentBattleInfo != null && GameMaster.Switcher.GetCurrentPanel() is QLBattleBehaviour)
			{
				BattlePlayerLog.GenerateBattleInfoMoves(GameMaster.World.CurrentBattleInfo);
				builder.AppendLine("\nDURING BATTLE:\n" + BattlePlayerLog.GetBattleInfoDebug(GameMaster.World.CurrentBattleInfo));
			}

			GLog.Error($"Battle freeze: {possibleReason}", builder.ToString());
			if (!GameplaySettings.IsProd())
				AlertManager.Instance.ShowUntranslatedAlert("battle freeze, bug already reported");
		}

		public void PerformAttack()
		{
			if (BattleInfo == null || _flow == null) return;

			// With no attack at the current index, the battle ends with BattleInfo's stored
			// result.
			if (!HasAttacks)
			{
				_onBattleFinished(BattleInfo.Result);
				return;
			}

			var attack = BattleInfo.GetAttack(_currentAttackIndex);
			// If the attack or its attacker cannot be found, it returns without scheduling
			// anything.
			if (attack == null) return;

			var attacker = BattleInfo.GetAttacker(attack);
			if (attacker == null) return;

			Turns = attack.Turn;

			// battle freeze tracking
			if (GameMaster.IsInstanceCreated() && GameMaster.Jobs != null && !GameplaySettings.IsProd())
			{
				// Re-arms a 5-second freeze logger for each attack; the attack closure removes it
				// when it runs.
				GameMaster.Jobs.RemoveDelayedJob(ref _lastAttackJobID);
				_lastAttackJobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(5, () =>
				{
					LogBattleFreeze("active skill", attack);
				}));
				
				// Clears the pause and runs any continuation or deferred NextAttack that is still
				// pending, before the new closure is stored below.
				ResumeNextAttack();
			}

			//pause battle scenario during battle animation
			_attackAction = () =>
			{
				if (GameMaster.IsInstanceCreated() &&GameMaster.Jobs != null)
					GameMaster.Jobs.RemoveDelayedJob(ref _lastAttackJobID);

				// broadcast attack for external usage
				_onPerformAttack(attack);

				attacker.Attack(_flow, attack);

				var attackerStats = attack.GetAttacker();
				var attackerAfterStats = attackerStats?.StatsAfterAttack;
				var attackerDots = attackerAfterStats?.BattleDots;
				if (attackerDots != null)
				{
					BattleInfo.Dots.UpdateDots(attackerDots);
				}
			};

			//pause battle scenario during battle animation
			PauseNextAttack();

			// handle passives
			HandleNextPassiveEffect();
		}

		public void ResetTurns()
		{
			var attackCount = BattleInfo.GetAttacksCount();
			// Turns takes the turn of the last recorded attack and stays unchanged when there is
			// none.
			var attack = BattleInfo.GetAttack(attackCount - 1);
			if (attack != null)
			{
				Turns = attack.Turn;
			}
		}

		public void HandleAttackHit(IWarriorModel warrior, IAttackModel attack, Action onSuccess)
		{
			if (warrior == null || attack == null || _flow == null)
				return;

			// AddAttackAction returns true only for a new pair, so a repeated hit report for this
			// warrior and attack returns here.
			var alreadyHandled = AddAttackAction(_handledAttackHit, warrior.InitialStats.ID, attack.ID);
			if (!alreadyHandled)
				return;

			var defenders = BattleInfo.GetDefenders(attack);
			if (defenders == null)
				return;

			// Number of HandleDefenseFinished reports needed before advancing; with 3 defenders,
			// the third report calls NextAttack.
			_defendersCount = defenders.Count;

			//pause battle scenario during battle animation
			PauseNextAttack();

			for (var i = 0; i < defenders.Count; i++)
			{
				defenders[i].Defense(_flow, attack);
			}

			var attacker = BattleInfo.GetAttacker(attack);
			if (attacker != null)
				attacker.PerformedAttackHit(_flow, attack);

			onSuccess?.Invoke();

			ResumeNextAttack();
		}

		public void HandleBattleBonusSelected(IAttackModel attack, Action onSuccess)
		{
			if (attack == null)
				return;

			// onSuccess runs at most once per attacker and attack pair.
			var alreadyHandled = AddAttackAction(_handledBattleBonuses, attack.GetAttacker().ID, attack.ID);
			if (!alreadyHandled)
				return;

			onSuccess?.Invoke();
		}

		/// <summary>
		/// Replaces the queue with participants of this attack who are in the current waves and
		/// whose passives changed; warrior.UpdatePassives runs first. Processing starts only when
		/// HandleNextPassiveEffect is called.
		/// </summary>
		public void CollectPassives(IAttackModel attack)
		{
			_passivesToHandle.Clear();

			if (attack == null) return;

			var participants = attack.GetAllParticipants();
			if (participants == null || participants.Count <= 0) return;

			for (var i = 0; i < participants.Count; i++)
			{
				var participant = participants[i];
				if (participant == null)
					continue;

				var warrior = BattleInfo.GetWarrior(participant.ID);
				if (warrior == null)
					continue;

				var waveID = BattleInfo.GetWaveForWarrior(participant.ID);
				var isAttacker = BattleInfo.IsAttacker(participant.ID);
				if (isAttacker && waveID != CurrentAttackerWaveIndex || (!isAttacker && waveID != CurrentDefenderWaveIndex))
					continue;

				warrior.UpdatePassives(participant);

				if (participant.PassivesActivated.Count > 0 || participant.PassivesDeactivated.Count > 0)
				{
					_passivesToHandle.Add(new HandledPassiveInfo { Participant = participant, Round = attack.Turn, Wave = attack.Wave });
				}
			}
		}

		/// <summary>
		/// Plays one effect per call from the head entry, deactivations before activations; the
		/// head's ID sets record what was played, so the next call moves on. A head with
		/// deactivated [5] and activated [7, 9] takes three calls to play, and a fourth removes it
		/// and continues with the next entry.
		/// </summary>
		public void HandleNextPassiveEffect()
		{
			if (_passivesToHandle.Count == 0)
			{
				_passivesToHandle.Clear();
				ResumeNextAttack();
				return;
			}

			var passivesToHead = _passivesToHandle[0];
			if (passivesToHead == null)
			{
				ResumeNextAttack();
				return;
			}

			var passives = passivesToHead.Participant.PassivesDeactivated;
			for (var l = 0; l < passives.Count; l++)
			{
				var passive = passives[l];
				var passiveID = passive.Stats.ID;
				// HashSet.Add returns false when the ID is already present, which marks the effect
				// as played.
				var alreadyHandled = !passivesToHead.HandledDeactivatedEffects.Add(passiveID);
				if (alreadyHandled)
					continue;

				PerformPassiveDeactivated(passivesToHead, passive);
				return;
			}

			passives = passivesToHead.Participant.PassivesActivated;
			for (var l = 0; l < passives.Count; l++)
			{
				var passive = passives[l];
				var passiveID = passive.Stats.ID;
				var alreadyHandled = !passivesToHead.HandledActivatedEffects.Add(passiveID);
				if (alreadyHandled)
					continue;

				PerformPassiveActivated(passivesToHead, passive);
				return;
			}

			// With the flag set, the participant's lists keep their effects after the entry is
			// removed.
			if (!GameMaster.Flags.SkipPassiveEffectsClearing)
			{
				passivesToHead.Participant.PassivesActivated.Clear();
				passivesToHead.Participant.PassivesDeactivated.Clear();
			}
			
			_passivesToHandle.RemoveAt(0);
			// Recursion moves to the next entry; an empty queue ends in ResumeNextAttack.
			HandleNextPassiveEffect();
		}

		private void PerformPassiveDeactivated(HandledPassiveInfo info, IPassiveEffectModel effect)
		{
			// The effect is already marked as played, so a missing warrior just moves on to the
			// next effect.
			var warrior = _flow.BattleInfo().GetWarrior(info.Participant.ID);
			if (warrior == null)
			{
				HandleNextPassiveEffect();
				return;
			}
			
			warrior.DeactivatePassive(_flow, effect, info.Round, info.Wave);

			// broadcast passive for external usage
			_onPassiveDeactivated(BattleInfo.GetAttack(_currentAttackIndex), warrior, effect, info.Round, info.Wave);
		}

		private void PerformPassiveActivated(HandledPassiveInfo info, IPassiveEffectModel effect)
		{
			var warrior = _flow.BattleInfo().GetWarrior(info.Participant.ID);
			if (warrior == null)
			{
				HandleNextPassiveEffect();
				return;
			}
			
			warrior.ActivatePassive(_flow, effect, info.Round, info.Wave);

			// broadcast passive for external usage
			_onPassiveActivated(BattleInfo.GetAttack(_currentAttackIndex), warrior, effect, info.Round, info.Wave);
		}

		private void PauseNextAttack()
		{
			_nextAttackPaused = true;
		}

		/// <summary>
		/// A stored continuation takes priority; if a NextAttack was also deferred, it stays
		/// flagged for a later resume.
		/// </summary>
		private void ResumeNextAttack()
		{
			_nextAttackPaused = false;

			if (_attackAction != null)
			{
				var action = _attackAction;
				_attackAction = null;
				action();
			}
			else if (_executeNextAttack)
			{
				_executeNextAttack = false;
				NextAttack();
			}
		}

		public void HandleAttackFinished(IWarriorModel warrior, IAttackModel attack)
		{
			if (warrior == null || attack == null)
				return;

			if (!AddAttackAction(_handledAttackFinished, warrior.InitialStats.ID, attack.ID))
				return;

			// An attack with no defenders gets no defense reports, so NextAttack becomes the
			// continuation and runs after the passive queue drains.
			if (attack.DefendersCount == 0)
			{
				//pause battle scenario during battle animation
				_attackAction = NextAttack;

				//pass turn to passive for spell back for example
				HandleNextPassiveEffect();
			}
		}

		public void HandleDefenseFinished(IWarriorModel warrior, IAttackModel attack)
		{
			if (warrior == null || attack == null)
				return;

			if (!AddAttackAction(_handledAttackDefended, warrior.InitialStats.ID, attack.ID))
				return;

			// Each warrior counts once per attack, because repeated reports return above.
			_defendersCount--;

			if (_defendersCount == 0)
			{
				NextAttack();
			}
		}

		/// <summary>
		/// Leaves the passive queue, the pending continuation, the pause flags and Turns as they
		/// are.
		/// </summary>
		public void Reset()
		{
			_currentAttackIndex = 0;
			_defendersCount = 0;
			CurrentDefenderWaveIndex = 0;
			CurrentAttackerWaveIndex = 0;
			_handledAttackHit.Clear();
			_handledAttackFinished.Clear();
			_handledAttackDefended.Clear();
			_handledBattleBonuses.Clear();
		}

		private void NextAttack()
		{
			if (_nextAttackPaused)
			{
				_executeNextAttack = true;
				return;
			}
			if (_flow == null)
				return;

			// Advances first; if another recorded attack exists, it is played and the
			// end-of-attacks checks are skipped.
			_currentAttackIndex++;
			var attack = BattleInfo.GetAttack(_currentAttackIndex);
			if (attack != null)
			{
				PerformAttack();
				return;
			}

			// Attackers are checked first, so if both sides are dead the result is Lost.
			if (!AttackersAlive())
			{
				_onBattleFinished(BattleResultType.Lost);
				return;
			}

			if (!DefendersAlive())
			{
				// The index moves before the check; with 2 defender waves, clearing wave 0 reports
				// a wave defeated, and clearing wave 1 finds wave 2 empty and gives Win.
				CurrentDefenderWaveIndex++;
				var defenders = BattleInfo.GetDefendersInWave(CurrentDefenderWaveIndex);
				if (defenders != null && defenders.Length > 0)
				{
					// next wave of defenders
					_onDefendersWaveDefeated();
				}
				else
				{
					// all wawes defeated
					_onBattleFinished(BattleResultType.Win);
				}
			}
			else
			{
				// Both sides are alive and no recorded attacks remain, so control passes to the
				// player.
				_onPlayerDecision();
			}
		}

		/// <summary>
		/// Checks only the current attacker wave; an empty wave counts as not alive.
		/// </summary>
		private bool AttackersAlive()
		{
			if (BattleInfo == null) return false;

			var attackers = BattleInfo.GetAttackersInWave(CurrentAttackerWaveIndex);
			if (attackers == null) return false;

			for (int i = 0; i < attackers.Length; ++i)
			{
				if (attackers[i].IsAlive)
				{
					return true;
				}
			}
			return false;
		}

		private bool DefendersAlive()
		{
			if (BattleInfo == null) return false;

			var defenders = BattleInfo.GetDefendersInWave(CurrentDefenderWaveIndex);
			if (defenders == null) return false;

			for (int i = 0; i < defenders.Length; ++i)
			{
				if (defenders[i].IsAlive)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Linear scan; records the pair and returns true when it is new, and returns false for a
		/// duplicate.
		/// </summary>
		private static bool AddAttackAction(IList<HandledAttackInfo> handled, int warriorID, int attackID)
		{
			for (int i = 0; i < handled.Count; ++i)
			{
				var info = handled[i];
				if (info.WarriorID == warriorID && info.AttackID == attackID)
				{
					return false;
				}
			}
			handled.Add(new HandledAttackInfo() { WarriorID = warriorID, AttackID = attackID });
			return true;
		}

		private class HandledAttackInfo
		{
			public int WarriorID;
			public int AttackID;
		}

		/// <summary>
		/// Round and Wave are passed on to ActivatePassive and DeactivatePassive for each effect
		/// played.
		/// </summary>
		private class HandledPassiveInfo
		{
			public Attack.ParticipantInfo Participant;
			public int Round;
			public int Wave;
			public readonly HashSet<int> HandledActivatedEffects = new HashSet<int>();
			public readonly HashSet<int> HandledDeactivatedEffects = new HashSet<int>();
		}
	}
}

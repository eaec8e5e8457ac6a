/*
 * Runs one battle by building a BattleScenario from BattleInfo, with callbacks into this class,
 * and a simulator from the config's raw JSON. Player moves and automatic moves are encoded as
 * "dots-target-skill" strings, executed by the simulator, and its JSON result is appended to
 * BattleInfo as attacks for the scenario to perform. View code reports animation progress back
 * through the Handle methods, which forward it to the scenario; a bonus attack also sends the
 * selected bonus to the simulator once its hit lands. In the editor, a logic log file is cleared
 * per battle and appended by LogBattleLogic.
 */
using Tornelia.Questland.MVC;
using Tornelia.Stone.Utils;
using Tornelia.Stone;
using Questland;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BattleSimulator2 = Tornelia.Questland.Battle2.BattleSimulator;

namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// Wraps the battle simulator (part 001's, under either GameplaySettings.TestDots setting) and a
	/// BattleScenario. It turns player input, auto play and replay into attacks, and raises view
	/// events for them.
	/// </summary>
	public class BattleFlow : IBattleFlowModel, IModel
	{
		public static bool LogEnabled = true;

		public event EventHandler<AttackEventArgs> OnAttackPerforming;

		public event EventHandler<AttackEventArgs> OnAttackHit;

		public event EventHandler<PassiveEventArgs> OnPassiveActivated;

		public event EventHandler<PassiveEventArgs> OnPassiveDeactivated;

		public event EventHandler<SpellEventArgs> OnSkillUsed;

		public delegate void PlayerDecisionDelegate();

		public delegate void BattleFinishedDelegate(BattleResultType result);

		public delegate void DefendersWaveDefeatedDelegate();

		/// <summary>
		/// These events start with empty handlers, so they are invoked without a null check; Clear
		/// nulls only the five EventHandler events, which leaves subscribers to these three
		/// attached.
		/// </summary>
		public event PlayerDecisionDelegate OnPlayerDecision = () => { };
		public event BattleFinishedDelegate OnBattleFinished = (result) => { };
		public event DefendersWaveDefeatedDelegate OnDefendersWaveDefeated = () => { };

		/// <summary>
		/// The one simulator: GetSimulator1 and GetSimulator2 both return it.
		/// </summary>
		private readonly object _battleSimulator;

		internal BattleScenario Scenario { get; private set; }

		private BattleSimulator2.BattleSimulator GetSimulator1()
		{
			return this._battleSimulator as BattleSimulator2.BattleSimulator;
		}

		public BattleSimulator2.BattleSimulator GetSimulator2()
		{
			return this._battleSimulator as BattleSimulator2.BattleSimulator;
		}

		public BattleFlow(BattleInfo battleInfo)
		{
			// Deleting the old file means LogBattleLogic starts each battle's log from empty.
			if (GameplaySettings.IsEditor())
			{
				string file = GetBattleLogFile();
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}

			// A missing BattleInfo is logged, and construction continues with a default config
			// instead of failing.
			if (battleInfo == null)
			{
				GLog.Error("trying to create BattleFlow without BattleInfo");
				battleInfo = new BattleInfo(new BattleInfo.BattleConfig());
			}

			// The scenario must exist before the simulator branches below, because they write the
			// simulator output into Scenario.BattleInfo.
			Scenario = new BattleScenario(
				battleInfo,
				this,
				BattleFinished,
				PerormingAttack,
				PlayerDecision,
				DefendersInCurrentWaveDefeated,
				NotifyPassiveActivated,
				NotifyPassiveDeactivated);

			// Both settings run the same simulator, whose log the battle info reads alike; TestDots
			// only chooses whether its opening log is read now or with the first move.
			_battleSimulator = GameplaySettings.TestDots.Get()
				? (object)new BattleSimulator2.BattleSimulator(JsonHelper.Deserialize<Dictionary<string, object>>(battleInfo.Config.RawData))
				: new BattleSimulator2.BattleSimulator(JsonHelper.Deserialize<Dictionary<string, object>>(battleInfo.Config.RawData));

			// In the other branch the simulator makes the opening move itself, through the
			// overload that takes no move string, but only when raw data exists and FirstTeam is
			// not 1; in a replay that result is not added to BattleInfo.
			if (GameplaySettings.TestDots.Get())
			{
				Scenario.BattleInfo.AddAttacks(GetSimulator2().GetBattleSimJson(true));
			}
			else if (!string.IsNullOrEmpty(battleInfo.Config.RawData) && battleInfo.Config.FirstTeam != 1)
			{
				bool complete = GetSimulator1().ExecuteSingleMove();
				if (!Scenario.BattleInfo.IsReplay)
				{
					Scenario.BattleInfo.AddAttacks(GetSimulator1().GetBattleSimJson(complete));
				}
			}
		}

		public BattleInfo BattleInfo()
		{
			return Scenario.BattleInfo;
		}

		public int CurrentWave { get { return Scenario.CurrentDefenderWaveIndex; } }

		public int Turns { get { return Scenario.Turns; } }

		public bool HasAttacks { get { return Scenario.HasAttacks; } }

		public void StartBattle()
		{
			Scenario.StartBattle(PlayerDecision);
		}

		public void ShowWavePassives()
		{
			Scenario.StartWave(Turns, CurrentWave, true, PlayerDecision);
		}

		public void PlayerTurnAI()
		{
			// Passing attack ID -1 and a null target gives target index -1, so with 0 dots the
			// move string is "0--1--1".
			PlayerDecision(-1, null, 0);
		}

		public void PlayerTurnManual(int attackID, IWarriorModel target, int dots)
		{
			PlayerDecision(attackID, target, dots);
		}

		/// <summary>
		/// Holds the ID of the pending 5-second freeze-log job; each passive notification replaces
		/// it, and HandlePassiveAnimationFinished cancels it.
		/// </summary>
		private uint _lastPassiveJobID = 0;

		public void Simulate()
		{
			// Because of the pre-decrement, at most 511 moves are simulated before the loop stops,
			// even if no result has been reached.
			int timeout = 512;
			while (Scenario.BattleInfo.Result == BattleResultType.UnknownYet && --timeout > 0)
			{
				string simulationInfo;
				if (GameplaySettings.TestDots.Get())
				{
					// Each move is "0--1--1", the same string that PlayerTurnAI sends on the dots
					// branch.
					string move = GenerateMove(0, -1, -1);
					bool complete = GetSimulator2().ExecuteSingleMove(move);
					simulationInfo = GetSimulator2().GetBattleSimJson(complete);
				}
				else
				{
					bool complete = GetSimulator1().ExecuteSingleMove(GenerateMove(0, -1, -1));
					simulationInfo = GetSimulator1().GetBattleSimJson(complete);
				}
				Scenario.BattleInfo.AddAttacks(simulationInfo);
			}
			// Turns are reset whether the loop ended by a result or by the timeout.
			Scenario.ResetTurns();
		}

		public void Replay()
		{
			if (HasAttacks)
			{
				// Passing PerformAttack as the decision callback plays the recorded attacks
				// without asking the player; with no recorded attacks, nothing happens.
				Scenario.StartBattle(Scenario.PerformAttack);
			}
		}

		public void Initialize()
		{
			// Each attacker and defender is handed this flow so that it can report back through
			// the Handle methods.
			List<IWarriorModel> allAttackers = Scenario.BattleInfo.GetAllAttackers();
			List<IWarriorModel> allDefenders = Scenario.BattleInfo.GetAllDefenders();
			for (int i = 0; i < allAttackers.Count; ++i)
			{
				allAttackers[i].Initialize(this);
			}
			for (int i = 0; i < allDefenders.Count; ++i)
			{
				allDefenders[i].Initialize(this);
			}
		}

		private void PerormingAttack(IAttackModel attack)
		{
			if (OnAttackPerforming != null)
			{
				OnAttackPerforming(this, new AttackEventArgs(this, attack));
			}
		}

		private void PlayerDecision()
		{
			OnPlayerDecision();
		}

		private void BattleFinished(BattleResultType result)
		{
			OnBattleFinished(result);
		}

		private void DefendersInCurrentWaveDefeated()
		{
			OnDefendersWaveDefeated();
		}

		private void NotifyPassiveActivated(IAttackModel attack, IWarriorModel warrior, IPassiveEffectModel passive, int round, int wave)
		{
			// Outside production, a delayed job logs a freeze and forces the passive-finished
			// handling if the view never reports it within 5 seconds; removing the previous job
			// first keeps only one job pending.
			if (GameMaster.IsInstanceCreated() && GameMaster.Jobs != null && !GameplaySettings.IsProd())
			{
				GameMaster.Jobs.RemoveDelayedJob(ref _lastPassiveJobID);
				_lastPassiveJobID = GameMaster.Jobs.AddJob(
					Job.CreateDelayedSec(5, () =>
					{
						BattleScenario.LogBattleFreeze("passive skill activation", attack);
						HandlePassiveAnimationFinished(warrior, passive);
					}));
			}

			if (OnPassiveActivated != null)
			{
				OnPassiveActivated(this, new PassiveEventArgs(this, warrior, passive, round, wave));
			}
		}

		private void NotifyPassiveDeactivated(IAttackModel attack, IWarriorModel warrior, IPassiveEffectModel passive, int round, int wave)
		{
			if (GameMaster.IsInstanceCreated() && GameMaster.Jobs != null && !GameplaySettings.IsProd())
			{
				GameMaster.Jobs.RemoveDelayedJob(ref _lastPassiveJobID);
				_lastPassiveJobID = GameMaster.Jobs.AddJob(
					Job.CreateDelayedSec(5, () =>
					{
						BattleScenario.LogBattleFreeze("passive skill deactivation", attack);
						HandlePassiveAnimationFinished(warrior, passive);
					}));
			}

			if (OnPassiveDeactivated != null)
			{
				OnPassiveDeactivated(this, new PassiveEventArgs(this, warrior, passive, round, wave));
			}
		}

		public void HandleAttackHit(IWarriorModel warrior, IAttackModel attack)
		{
			if (Scenario == null)
			{
				return;
			}
			// The callback runs when the scenario has processed the hit; for a bonus attack it
			// first sends the selected bonus number, so selecting index 1 sends 2 as the move's
			// middle field.
			Scenario.HandleAttackHit(warrior, attack, () =>
			{
				if (attack != null && attack.Type == AttackType.Bonus)
				{
					string simulationInfo;
					if (GameplaySettings.TestDots.Get())
					{
						string move = string.Format("{0}-{1}-{2}", 0xFFFF0000u, attack.GetSelectedBonusNumber(), 0);
						bool complete = GetSimulator2().ExecuteSingleMove(move);
						simulationInfo = GetSimulator2().GetBattleSimJson(complete);
					}
					else
					{
						bool complete = GetSimulator1().ExecuteSingleMove(string.Format("{0}-{1}-{2}", 0xFFFF0000u, attack.GetSelectedBonusNumber(), 0));
						simulationInfo = GetSimulator1().GetBattleSimJson(complete);
					}
					// An empty simulator result is skipped here, whereas PlayerDecision adds its
					// result unconditionally.
					if (!string.IsNullOrEmpty(simulationInfo))
					{
						Scenario.BattleInfo.AddAttacks(simulationInfo);
					}
				}
				if (OnAttackHit != null)
				{
					OnAttackHit(this, new AttackEventArgs(this, attack));
				}
			});
		}

		public void HandleAttackFinished(IWarriorModel warrior, IAttackModel attack)
		{
			if (Scenario == null)
			{
				return;
			}
			Scenario.HandleAttackFinished(warrior, attack);
		}

		public void HandleDefenseFinished(IWarriorModel warrior, IAttackModel attack)
		{
			if (Scenario == null)
			{
				return;
			}
			Scenario.HandleDefenseFinished(warrior, attack);
		}

		public void HandlePassiveAnimationFinished(IWarriorModel warrior, IPassiveEffectModel passive)
		{
			if (Scenario == null)
			{
				return;
			}
			// Cancelling the pending freeze job stops it from firing after the animation has
			// really ended; then the scenario moves on to the next passive.
			if (GameMaster.IsInstanceCreated() && GameMaster.Jobs != null)
			{
				GameMaster.Jobs.RemoveDelayedJob(ref _lastPassiveJobID);
			}
			Scenario.HandleNextPassiveEffect();
		}

		public void HandleSkillUsed(SpellEventArgs args)
		{
			if (OnSkillUsed != null)
			{
				// Subscribers receive a null sender; all data travels in args.
				OnSkillUsed(null, args);
			}
		}

		public void Clear()
		{
			OnAttackPerforming = null;
			OnAttackHit = null;
			OnPassiveActivated = null;
			OnPassiveDeactivated = null;
			OnSkillUsed = null;
			if (Scenario != null)
			{
				Scenario.Reset();
			}
		}

		private void PlayerDecision(int attackID, IWarriorModel target, int dots)
		{
			// Queued attacks are played before any new move is sent, so the simulator is asked
			// only when the queue is empty.
			if (HasAttacks)
			{
				Scenario.PerformAttack();
			}
			else
			{
				// The target is sent by board position, and a null target gives -1.
				int targetIndex = target != null ? target.InitialStats.Position : -1;
				string simulationInfo;
				if (GameplaySettings.TestDots.Get())
				{
					string move = GenerateMove(dots, targetIndex, attackID);

					LogBattleLogic(string.Format("action send to battle logic:\nmove={3}\ndots=\n{0}\ntarget={1}\nattack_id={2}", BattleDots.DotsHumanReadable(dots), targetIndex, attackID, move));
					bool complete = GetSimulator2().ExecuteSingleMove(move);
					simulationInfo = GetSimulator2().GetBattleSimJson(complete);
				}
				else
				{
					// Without dots the hero's chosen skill goes to the simulator as its colour and
					// spirits, "sim:colour-spirits-target"; no chosen skill leaves the move to its AI.
					var skill = GetSimulator1().GetAllFightersFromCurrentWave(false, 1)[0].GetAllActiveSkills().Find(s => s.Id == attackID);
					// The skill is looked up among the active skills of the first fighter returned
					// for the current wave; an ID with no match, such as -1, falls back to
					// GenerateMove, so 0 dots and target 2 give "0-2--1".
					bool complete = GetSimulator1().ExecuteSingleMove(skill != null ? string.Format("sim:{0}-{1}-{2}", skill.Color, skill.RequiredSpirits, targetIndex) : GenerateMove(dots, targetIndex, attackID));
					simulationInfo = GetSimulator1().GetBattleSimJson(complete);
				}
				Scenario.BattleInfo.AddAttacks(simulationInfo);
				// After the new attacks are added, PerformAttack starts playing the first of them.
				Scenario.PerformAttack();
			}
		}

		private static string GenerateMove(int dots, int target, int skill)
		{
			// For example, (0, 2, 7) gives "0-2-7"; negative values keep their minus sign, as in
			// "0--1--1".
			return string.Format("{0}-{1}-{2}", dots, target, skill);
		}

		private static string GetBattleLogFile()
		{
			// The path resolves to persistentDataPath/battles/logic.txt.
			return Path.Combine(Path.Combine(Application.persistentDataPath, "battles"), "logic.txt");
		}

		public static void LogBattleLogic(string message)
		{
			// Every message goes to GLog, but only the editor also writes it to the file.
			GLog.Info(message);
			if (!GameplaySettings.IsEditor())
			{
				return;
			}

			string file = GetBattleLogFile();
			if (File.Exists(file))
			{
				File.AppendAllText(file, message + "\n\n");
			}
			else
			{
				// The first write creates the directory if it is missing and writes the message
				// without a separator; each later message is appended followed by a blank line.
				var dir = Path.GetDirectoryName(file);
				if (dir != null && !Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				File.WriteAllText(file, message);
			}
		}
	}
}

/*
 * Holds the state of one battle: the config with attacker and defender waves, rewards and a
 * parser, plus the ordered list of attacks that the parser fills in. AddAttacks(string) decodes
 * JSON into a dictionary and hands it, together with this BattleInfo, to Config.ParserDelegate,
 * which records attacks through AddAttack; each new attack is first offered to the previous one
 * via Combine. Warrior lookups go by InitialStats.ID across all waves. A separate array of moves
 * is read in order through a cursor with SetMoves, GetNextMove and ResetMoves. Dots is built
 * lazily from the first attack's attacker dots.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Items;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using Questland;
using Reward = Tornelia.Questland.Items.Reward;

namespace Tornelia.Questland.Battle
{
	public class BattleInfo
	{
		public class BattleConfig
		{
			public int CrossRandSeed;
			public int TurnsLimit;
			public BattleLocationType LocationType;
			public int Difficulty;
			public int StageNumber;
			public BattleResultType Result;
			public BattleModeType Mode;
			public IWarriorModel[][] AttackerWaves;
			public IWarriorModel[][] DefenderWaves;
			public Reward[] Rewards;
			/// <summary>
			/// AddAttacks(Dictionary) calls this with the decoded data and this BattleInfo; when it
			/// is null, AddAttacks only logs an error.
			/// </summary>
			public Action<Dictionary<string, object>, BattleInfo> ParserDelegate;
			public string RawData;
			public BattleReplay Replay;
			public int TurnsSelectBonus;
			public int TurnsDamageIncrement;

			/// <summary>
			/// Defaults to 1 unless the creator sets another team.
			/// </summary>
			public int FirstTeam = 1;
			/// <summary>
			/// In a real-time PvP battle, the team the player plays (the server's team number).
			/// </summary>
			public int MyTeamID;
		}

		/// <summary>
		/// One recorded step, handed out in order by GetNextMove.
		/// </summary>
		public class Move
		{
			public int AttackType;
			public IWarriorModel Warrior;
			public int DotsMerged;
		}

		public readonly BattleConfig Config;
		/// <summary>
		/// Read by GetEquippedGear, except when the TestDots setting is on and IsRecreating is
		/// false.
		/// </summary>
		public readonly Dictionary<GearItem.EquipSlot, GearItem> Gear = new Dictionary<GearItem.EquipSlot, GearItem>();
		/// <summary>
		/// While true, GetEquippedGear reads the Gear dictionary even with TestDots on.
		/// </summary>
		public bool IsRecreating;
		public int Wave;
		public int Turn;
		private readonly List<IAttackModel> _attacks = new List<IAttackModel>();
		private BattleDots _dots;
		/// <summary>
		/// Cursor into _battleMoves: GetNextMove advances it and ResetMoves sets it to 0, while
		/// SetMoves leaves it where it is.
		/// </summary>
		private int _moveIndex;
		private Move[] _battleMoves;

		/// <summary>
		/// A null config is logged and replaced with a default one, so the instance stays usable;
		/// the attack ID counter is reset on every construction.
		/// </summary>
		public BattleInfo(BattleConfig config)
		{
			if (config == null)
			{
				GLog.Error("trying to create BattleInfo without BattleConfig");
				config = new BattleConfig();
			}

			Attack.ResetAttackID();

			Config = config;
			
			// Null wave arrays become empty, so the wave counts are 0 and the per-wave getters
			// return empty arrays.
			if (Config.AttackerWaves == null)
			{
				Config.AttackerWaves = new IWarriorModel[0][];
			}
			if (Config.DefenderWaves == null)
			{
				Config.DefenderWaves = new IWarriorModel[0][];
			}
			if (Config.Rewards == null)
			{
				Config.Rewards = new Reward[0];
			}
			// Result is copied once here; a later change to Config.Result shows only after
			// UpdateResult.
			Result = config.Result;
		}

		public BattleResultType Result { get; private set; }
		public bool IsReplay { get; set; }

		/// <summary>
		/// Built on first read; if no attack exists yet, it is built with null dots and stays
		/// cached after attacks arrive.
		/// </summary>
		public BattleDots Dots
		{
			get
			{
				if (_dots == null)
				{
					var first = GetAttack(0);
					var attackerDots = first != null ? first.GetAttacker().StatsAfterAttack.BattleDots : null;
					_dots = new BattleDots(attackerDots);
				}

				return _dots;
			}
		}

		public GearItem GetEquippedGear(GearItem.EquipSlot slot)
		{
			// With TestDots on and not recreating, gear comes from the live hero, with pet slots
			// read separately.
			if (GameplaySettings.TestDots.Get() && !IsRecreating)
			{
				return GearItem.IsPet(slot)
					? GameMaster.Hero.Gear.GetPetFromSlot(slot)
					: GameMaster.Hero.Gear.GetEquippedItemAtSlot(slot);
			}

			Gear.TryGetValue(slot, out GearItem result);
			return result;
		}

		public void ResetMoves()
		{
			_moveIndex = 0;
		}

		public void SetMoves(Move[] moves)
		{
			_battleMoves = moves;
		}

		public Move GetNextMove()
		{
			// With 3 moves this returns moves 0, 1 and 2, then null on every later call until
			// ResetMoves.
			return _battleMoves == null || _moveIndex >= _battleMoves.Length ? null : _battleMoves[_moveIndex++];
		}

		public int GetTotalMovesCount()
		{
			return _battleMoves != null ? _battleMoves.Length : 0;
		}

		public void UpdateResult()
		{
			Result = Config.Result;
		}

		/// <summary>
		/// Only instances of the concrete Warrior class are cleared and reset, along with their
		/// spells; other IWarriorModel implementations are skipped.
		/// </summary>
		public void Reset()
		{
			var warriors = GetAllWarriors();
			for (int i = 0, count = warriors.Count; i < count; i++)
			{
				var warrior = warriors[i] as Warrior;
				if (warrior != null)
				{
					warrior.Clear();
					warrior.Reset();

					var spells = warrior.GetAllSpells();
					for (int j = 0, count2 = spells.Length; j < count2; j++)
					{
						var spell = spells[j];
						spell.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Null is ignored. If the last stored attack accepts the new one through Combine, nothing
		/// is added and the count stays the same.
		/// </summary>
		public void AddAttack(IAttackModel attack)
		{
			if (attack == null)
				return;

			var prevAttack = _attacks.Count > 0 ? _attacks[_attacks.Count - 1] : null;
			if (prevAttack == null || !prevAttack.Combine(attack))
			{
				_attacks.Add(attack);
			}
		}

		public void AddAttacks(string serializedData)
		{
			// In a replay, incoming logic data is dropped before it is logged or parsed.
			if (IsReplay)
				return;

			BattleFlow.LogBattleLogic($"action from battle logic: \n{serializedData}");
			var data = JsonHelper.Deserialize<Dictionary<string, object>>(serializedData, true);
			AddAttacks(data);
		}

		public void AddAttacks(Dictionary<string, object> data)
		{
			if (Config.ParserDelegate == null)
			{
				GLog.Error("missing battle parser");
				return;
			}

			Config.ParserDelegate.Invoke(data, this);
		}

		/// <summary>
		/// Maps the attack's attacker ID to the warrior object held in the waves; returns null if
		/// no wave holds that ID.
		/// </summary>
		public IWarriorModel GetAttacker(IAttackModel attack)
		{
			return attack == null ? null : GetWarrior(attack.GetAttacker().ID);
		}

		/// <summary>
		/// Defenders whose IDs match no wave warrior are dropped, so the result can be shorter than
		/// the attack's defender list.
		/// </summary>
		public List<IWarriorModel> GetDefenders(IAttackModel attack)
		{
			if (attack == null)
				return null;

			var defenders = attack.GetAllDefenders();
			if (defenders == null)
				return null;

			var warriorsDefenders = new List<IWarriorModel>();

			for (int i = 0; i < defenders.Count; i++)
			{
				var ID = defenders[i].ID;
				var warrior = GetWarrior(ID);
				if (warrior != null)
				{
					warriorsDefenders.Add(warrior);
				}
			}

			return warriorsDefenders;
		}

		public IAttackModel GetAttack(int index)
		{
			// Any out-of-range index, negative or past the end, gives null;
			// BattleScenario.HasAttacks relies on this.
			return index >= 0 && index < _attacks.Count ? _attacks[index] : null;
		}

		public int GetAttacksCount()
		{
			return _attacks != null ? _attacks.Count : 0;
		}

		public IWarriorModel[] GetAttackersInWave(int waveIndex)
		{
			// For example, with 2 waves an index of 2 or -1 returns a new empty array.
			if (Config.AttackerWaves == null || waveIndex < 0 || waveIndex >= Config.AttackerWaves.Length)
			{
				return new IWarriorModel[0];
			}

			return Config.AttackerWaves[waveIndex];
		}

		public IWarriorModel[] GetDefendersInWave(int waveIndex)
		{
			if (Config.DefenderWaves == null || waveIndex < 0 || waveIndex >= Config.DefenderWaves.Length)
			{
				return new IWarriorModel[0];
			}

			return Config.DefenderWaves[waveIndex];
		}

		public int AttackerWavesCount
		{
			get { return Config.AttackerWaves != null ? Config.AttackerWaves.Length : 0; }
		}

		public int DefenderWavesCount
		{
			get { return Config.DefenderWaves != null ? Config.DefenderWaves.Length : 0; }
		}

		public List<IWarriorModel> GetAllAttackers()
		{
			var attackers = new List<IWarriorModel>();

			if (Config.AttackerWaves == null) return attackers;

			var waveCount = AttackerWavesCount;
			for (int i = 0; i < waveCount; ++i)
			{
				var wave = GetAttackersInWave(i);
				if (wave != null)
				{
					attackers.AddRange(wave);
				}
			}

			return attackers;
		}

		/// <summary>
		/// Returns the first warrior of the first non-empty wave; for waves [[], [A, B]] it returns
		/// A.
		/// </summary>
		public IWarriorModel GetFirstAttacker()
		{
			if (Config.AttackerWaves == null) return null;

			var waveCount = AttackerWavesCount;
			for (int i = 0; i < waveCount; ++i)
			{
				var wave = GetAttackersInWave(i);
				if (wave != null && wave.Length > 0)
				{
					return wave[0];
				}
			}
			return null;
		}

		public List<IWarriorModel> GetAllDefenders()
		{
			var defenders = new List<IWarriorModel>();

			if (Config.DefenderWaves == null) return defenders;

			var waveCount = DefenderWavesCount;
			for (int i = 0; i < waveCount; ++i)
			{
				var wave = GetDefendersInWave(i);
				if (wave != null)
				{
					defenders.AddRange(wave);
				}
			}

			return defenders;
		}

		/// <summary>
		/// Searches defender waves before attacker waves and returns the wave index of the first
		/// match, or -1 if no wave holds the ID.
		/// </summary>
		public int GetWaveForWarrior(int warriorID)
		{
			if (Config.DefenderWaves != null)
			{
				var waves = DefenderWavesCount;
				for (int i = 0; i < waves; ++i)
				{
					var defenderWave = Config.DefenderWaves[i];
					for (int j = 0; j < defenderWave.Length; j++)
					{
						if (defenderWave[j].InitialStats.ID == warriorID)
							return i;
					}
				}
			}

			if (Config.AttackerWaves != null)
			{
				var waves = AttackerWavesCount;
				for (int i = 0; i < waves; ++i)
				{
					var attacker = Config.AttackerWaves[i];
					for (int j = 0; j < attacker.Length; j++)
					{
						if (attacker[j].InitialStats.ID == warriorID)
							return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Rebuilds the full attacker list on every call.
		/// </summary>
		public bool IsAttacker(int warriorID)
		{
			var attackers = GetAllAttackers();
			if (attackers == null)
				return false;

			for (int i = 0; i < attackers.Count; i++)
			{
				if (attackers[i].InitialStats.ID == warriorID)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Searches attackers before defenders, so if an ID appeared on both sides the attacker
		/// would be returned.
		/// </summary>
		public IWarriorModel GetWarrior(int id)
		{
			if (Config.AttackerWaves == null || Config.DefenderWaves == null)
			{
				return null;
			}

			var waveCount = AttackerWavesCount;
			for (int i = 0; i < waveCount; ++i)
			{
				var waveAttackers = Config.AttackerWaves[i];
				for (int j = 0; j < waveAttackers.Length; ++j)
				{
					if (waveAttackers[j].InitialStats.ID == id)
					{
						return waveAttackers[j];
					}
				}
			}

			waveCount = DefenderWavesCount;
			for (int i = 0; i < waveCount; ++i)
			{
				var waveAttackers = Config.DefenderWaves[i];
				for (int j = 0; j < waveAttackers.Length; ++j)
				{
					if (waveAttackers[j].InitialStats.ID == id)
					{
						return waveAttackers[j];
					}
				}
			}

			return null;
		}

		public Reward[] GetRewards()
		{
			// Returns the config's array itself, not a copy.
			return Config.Rewards;
		}

		/// <summary>
		/// Attackers come first, then defenders; the passive lookups below return the first match
		/// in this order.
		/// </summary>
		public List<IWarriorModel> GetAllWarriors()
		{
			var warriors = new List<IWarriorModel>();
			warriors.AddRange(GetAllAttackers());
			warriors.AddRange(GetAllDefenders());
			return warriors;
		}

		public IPassiveEffectModel GetPassiveEffect(int passiveEffectID)
		{
			var warriors = GetAllWarriors();
			for (int i = 0; i < warriors.Count; i++)
			{
				var passive = warriors[i].GetPassiveEffect(passiveEffectID);
				if (passive != null)
					return passive;
			}
			return null;
		}

		public IWarriorModel GetWarriorWithPassiveID(int passiveEffectID)
		{
			var warriors = GetAllWarriors();

			for (int i = 0; i < warriors.Count; i++)
			{
				var passive = warriors[i].GetPassiveEffect(passiveEffectID);
				if (passive != null)
					return warriors[i];
			}

			return null;
		}
	}
}

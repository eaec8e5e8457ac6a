/*
 * Records one battle attack: its type, turn, wave and animation asset, the attacker's result, the
 * list of defenders' results, and a set of bonuses from which one may be selected. IDs come from a
 * static counter shared by every instance, and ResetAttackID restarts numbering so that the next
 * attack gets 1. Combine folds another attack's defenders into this one only when both describe
 * the same hit by the same attacker, and it adds the other attacker's leech and heal to this
 * one's. The nested info classes hold each participant's state after the hit.
 */
using Tornelia.Questland.MVC;
using Tornelia.Stone.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tornelia.Questland.Battle
{
	public class Attack : IAttackModel
	{

		public int ID { get; private set; }

		public AttackType Type { get; private set; }

		public int Turn { get; private set; }

		public int Wave { get; private set; }

		public IPassiveEffectModel[] Bonuses { get; private set; }

		public int AnimationAssetID { get; private set; }

		private AttackerInfo Attacker { get; set; }
		private List<DefenderInfo> Defenders { get; set; }

		/// <summary>
		/// A value of -1 means no bonus is selected, so GetSelectedBonus returns null and
		/// GetSelectedBonusNumber returns 0.
		/// </summary>
		private int _selectedBonusIndex = -1;

		private static int _currentID = 0;

		public Attack(AttackType attackType, AttackerInfo attacker, IEnumerable<DefenderInfo> defenders, int turn, int wave, int animAssetID = 0)
		{
			Type = attackType;
			ID = GenerateUniqueID();
			Turn = turn;
			Wave = wave;
			Attacker = attacker;
			// Defenders is never null after construction, because a null defenders argument leaves
			// an empty list.
			Defenders = new List<DefenderInfo>();
			if (defenders != null)
			{
				Defenders.AddRange(defenders);
			}
			AnimationAssetID = animAssetID;
		}


		private static int GenerateUniqueID()
		{
			// The counter is pre-incremented, so the first ID after a reset is 1, not 0.
			return ++_currentID;
		}

		public static void ResetAttackID()
		{
			_currentID = 0;
		}

		public void SetBonusesToChoose(List<IPassiveEffectModel> bonuses)
		{
			// A null list becomes an empty array, and a non-null list is copied, so later edits to
			// the caller's list do not reach Bonuses.
			Bonuses = bonuses == null ? new IPassiveEffectModel[0] : bonuses.ToArray();
		}

		public void SelectBonus(int index)
		{
			_selectedBonusIndex = index;
		}

		public IPassiveEffectModel GetSelectedBonus()
		{
			// An unset bonus array or an out-of-range index yields null rather than throwing; with
			// 3 bonuses, index 3 returns null.
			return Bonuses != null && _selectedBonusIndex >= 0 && _selectedBonusIndex < Bonuses.Length ? Bonuses[_selectedBonusIndex] : null;
		}

		public int GetSelectedBonusNumber()
		{
			// Returns a one-based number: index 0 gives 1, and the unselected -1 gives 0.
			return _selectedBonusIndex + 1;
		}

		public int DefendersCount
		{
			get { return Defenders != null ? Defenders.Count : 0; }
		}

		public bool IsAttacker(Warrior warrior)
		{
			if (Attacker == null || warrior == null)
			{
				return false;
			}
			// Warriors are matched by InitialStats.ID, not by reference.
			return Attacker.ID == warrior.InitialStats.ID;
		}

		public bool IsDefender(Warrior warrior)
		{
			if (Defenders == null || warrior == null)
			{
				return false;
			}
			for (int i = 0; i < Defenders.Count; ++i)
			{
				if (Defenders[i].ID == warrior.InitialStats.ID)
				{
					return true;
				}
			}
			return false;
		}

		public AttackerInfo GetAttacker()
		{
			return Attacker;
		}

		public DefenderInfo GetDefender(int warriorID)
		{
			if (Defenders == null)
			{
				return null;
			}
			for (int i = 0; i < Defenders.Count; ++i)
			{
				if (Defenders[i].ID == warriorID)
				{
					return Defenders[i];
				}
			}
			return null;
		}

		public List<DefenderInfo> GetAllDefenders()
		{
			// Returns the internal list itself, so a caller's changes to it alter this attack, and
			// Combine adds to it as well.
			return Defenders;
		}

		public List<ParticipantInfo> GetAllParticipants()
		{
			// The attacker comes first, followed by the defenders in stored order.
			List<ParticipantInfo> participants = new List<ParticipantInfo>();
			if (Attacker != null)
			{
				participants.Add(Attacker);
			}
			if (Defenders != null)
			{
				for (int i = 0; i < Defenders.Count; ++i)
				{
					participants.Add(Defenders[i]);
				}
			}
			return participants;
		}

		public bool Combine(IAttackModel attack)
		{
			if (attack == null || Attacker == null)
			{
				return false;
			}
			AttackerInfo newAttacker = attack.GetAttacker();
			// Every listed field must match; two hits that differ only in HitCounter or
			// HPAfterAttack stay separate attacks.
			if ((Type != attack.Type)
				|| (Attacker.ID != newAttacker.ID)
				|| (Turn != attack.Turn)
				|| (Wave != attack.Wave)
				|| (Attacker.UsedAttackID != newAttacker.UsedAttackID)
				|| (Attacker.HPAfterAttack != newAttacker.HPAfterAttack)
				|| (Attacker.HitCounter != newAttacker.HitCounter)
				|| (AnimationAssetID != attack.AnimationAssetID))
			{
				return false;
			}
			List<DefenderInfo> attackDefenders = attack.GetAllDefenders();
			if (attackDefenders == null)
			{
				return false;
			}
			// The whole merge is refused if any incoming defender ID is already present, so a
			// target never appears twice.
			if (attackDefenders.Any(next =>	Defenders.Any(current => current.ID == next.ID)))
			{
				return false;
			}
			Defenders.AddRange(attackDefenders);
			// slightly different formula for calculating leech & heal when doing many hits
			Attacker.Leach += newAttacker.Leach;
			Attacker.Heal += newAttacker.Heal;
			return true;
		}

		public override string ToString()
		{
			AttackerInfo attacker = GetAttacker();
			List<DefenderInfo> defenders = GetAllDefenders();
			// The attacker and the defenders are serialized separately after the attack itself,
			// with the text "null" written when either is absent.
			return string.Format(
				"attack:\n{0}\nattacker:\n{1}\ndefenders:\n{2}",
				JsonHelper.Serialize(this),
				attacker != null ? JsonHelper.Serialize(attacker) : "null",
				defenders != null ? JsonHelper.Serialize(defenders) : "null");
		}

		/// <summary>
		/// Holds a warrior's ID and state after the attack; the passive lists are readonly fields,
		/// so the list objects are fixed but their contents can change.
		/// </summary>
		public class ParticipantInfo
		{
			public int ID = 0;
			public long HPAfterAttack = 0;
			public Warrior.Stats StatsAfterAttack = null;
			public readonly List<IPassiveEffectModel> PassivesActivated = new List<IPassiveEffectModel>();
			public readonly List<IPassiveEffectModel> PassivesDeactivated = new List<IPassiveEffectModel>();
		}

		public class AttackerInfo : ParticipantInfo
		{
			public int UsedAttackID = 0;
			public int? DotsMerged = null;
			public long Leach = 0;
			public long Heal = 0;
			public int HitCounter = 0;
			public int TargetType = 0;
		}

		public class DefenderInfo : ParticipantInfo
		{
			public long DamageInitial = 0;
			public bool IsCritical = false;
			public DefenseType Defense = DefenseType.Normal;
			public long DamageAcquired = 0;
			public int Stun = 0;
		}
	}
}

/*
 * Defines a fighter's model in the battle MVC. Read-only properties expose its starting stats and
 * its live values such as HP, shield, wait times and points. Events let views react to its
 * changes. The action methods each take the battle flow together with the attack or passive
 * concerned, and the query methods look up its spells, passives and bonuses.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// One fighter of a battle: its starting stats, its live values taken from the attacks played,
	/// and the events its views listen to.
	/// </summary>
	public interface IWarriorModel : IModel
	{
		Warrior.Stats InitialStats { get; }
		long HPCurrent { get; }
		long Shield { get; }
		long ShieldMax { get; }
		int WaitTimeLeft { get; }
		int WaitTimeLeft2 { get; }
		int ActionPoints { get; }
		int BonusPoints { get; }
		int Lives { get; }
		long Damage { get; }
		int Level { get; }
		int AttacksPerformed { get; }
		int DotPowerUpColor { get; }
		int DotPowerUpValue { get; }
		IPassiveEffectModel[] PassivesActive { get; }
		IPassiveEffectModel[] Bonuses { get; }
		bool IsPlayer { get; }
		bool IsAlive { get; }
		/// <summary>
		/// This is the only writable member. It is typed as object, so readers must cast it back to
		/// whatever the setter stored.
		/// </summary>
		object CustomData { get; set; }

		event EventHandler<WarriorEventArgs> OnInit;
		event EventHandler<WarriorEventArgs> OnAttacked;
		event EventHandler<WarriorEventArgs> OnPerformedAttackHit;
		event EventHandler<WarriorEventArgs> OnDefense;
		event EventHandler<PassiveEventArgs> OnPassiveActivated;
		event EventHandler<PassiveEventArgs> OnPassiveDeactivated;

		void Reset();
		/// <summary>
		/// These three match the EventHandler&lt;WarriorEventArgs&gt; signature, so they can be
		/// subscribed directly to another object's events of that type.
		/// </summary>
		void HandleAttackHit(object sender, WarriorEventArgs e);
		void HandleAttackFinished(object sender, WarriorEventArgs e);
		void HandleDefenseFinished(object sender, WarriorEventArgs e);

		void Initialize(IBattleFlowModel flow);
		void Attack(IBattleFlowModel flow, IAttackModel attack);
		void PerformedAttackHit(IBattleFlowModel flow, IAttackModel attack);
		void Defense(IBattleFlowModel flow, IAttackModel attack);
		void UpdatePassives(Attack.ParticipantInfo participant);
		void ActivatePassive(IBattleFlowModel flow, IPassiveEffectModel passive, int round, int wave);
		void DeactivatePassive(IBattleFlowModel flow, IPassiveEffectModel passive, int round, int wave);

		ISpellModel GetSpell(int spellID);
		ISpellModel[] GetAllSpells();
		bool CanUseSpell(int spellID);
		bool CanUseBonus(IPassiveEffectModel bonus);
		int GetPassiveDuration(PassiveEffectType type);
		/// <summary>
		/// This overload looks the passive up by id instead of by type.
		/// </summary>
		int GetPassiveDuration(int id);
		List<IPassiveEffectModel> GetAllPassiveEffects();
		IPassiveEffectModel GetPassiveEffect(int passiveEffectID);
		IPassiveEffectModel GetBonus(PassiveEffectType type);
	}
}

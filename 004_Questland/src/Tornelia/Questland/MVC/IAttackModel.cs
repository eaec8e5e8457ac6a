using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// One attack of a battle's log: its attacker, its defenders with their state after the hit,
	/// and for a bonus turn the bonuses offered.
	/// </summary>
	public interface IAttackModel
	{
		int ID { get; }
		AttackType Type { get; }
		int Turn { get; }
		int Wave { get; }
		IPassiveEffectModel[] Bonuses { get; }
		int AnimationAssetID { get; }
		int DefendersCount { get; }

		void SetBonusesToChoose(List<IPassiveEffectModel> bonuses);
		void SelectBonus(int index);
		IPassiveEffectModel GetSelectedBonus();
		int GetSelectedBonusNumber();

		bool IsAttacker(Warrior warrior);
		bool IsDefender(Warrior warrior);
		Attack.AttackerInfo GetAttacker();
		Attack.DefenderInfo GetDefender(int warriorID);
		List<Attack.DefenderInfo> GetAllDefenders();
		List<Attack.ParticipantInfo> GetAllParticipants();
		bool Combine(IAttackModel attack);
	}
}

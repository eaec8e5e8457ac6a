using System;
using Tornelia.Questland.Battle;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// A battle being played: the events its views listen to and the calls by which the views
	/// report that an animation has reached its hit or its end.
	/// </summary>
	public interface IBattleFlowModel : IModel
	{
		event EventHandler<AttackEventArgs> OnAttackPerforming;
		event EventHandler<AttackEventArgs> OnAttackHit;
		event EventHandler<PassiveEventArgs> OnPassiveActivated;
		event EventHandler<PassiveEventArgs> OnPassiveDeactivated;
		event EventHandler<SpellEventArgs> OnSkillUsed;

		BattleInfo BattleInfo();

		void HandleAttackHit(IWarriorModel warrior, IAttackModel attack);
		void HandleAttackFinished(IWarriorModel warrior, IAttackModel attack);
		void HandleDefenseFinished(IWarriorModel warrior, IAttackModel attack);
		void HandlePassiveAnimationFinished(IWarriorModel warrior, IPassiveEffectModel passive);
		void HandleSkillUsed(SpellEventArgs args);
	}
}

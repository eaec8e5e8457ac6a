using System;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Animates a warrior as it is told of its state and reports the moments of its animation: the
	/// hit lands, the attack is over, the defence is over.
	/// </summary>
	public interface IWarriorActionView : IWarriorListenerView
	{
		event EventHandler<WarriorEventArgs> OnAttackHit;
		event EventHandler<WarriorEventArgs> OnAttackFinished;
		event EventHandler<WarriorEventArgs> OnDefenseFinished;
	}
}

using System;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Animates a warrior and reports the moments of its animation: the hit lands, the attack is
	/// over, the defence is over.
	/// </summary>
	public interface IWarriorActionView : IView
	{
		event EventHandler<WarriorEventArgs> OnAttackHit;
		event EventHandler<WarriorEventArgs> OnAttackFinished;
		event EventHandler<WarriorEventArgs> OnDefenseFinished;
	}
}

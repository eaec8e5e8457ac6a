namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Shows a warrior's state as it changes: set up, attacking, its attack hitting, defending.
	/// </summary>
	public interface IWarriorListenerView : IView
	{
		void HandleInit(object sender, WarriorEventArgs e);
		void HandleAttack(object sender, WarriorEventArgs e);
		void HandlePerformedAttackHit(object sender, WarriorEventArgs e);
		void HandleDefense(object sender, WarriorEventArgs e);
	}
}

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Told by the battle flow when an attack starts and when it hits.
	/// </summary>
	public interface IAttackView : IView
	{
		void HandleAttackPerforming(object sender, AttackEventArgs e);
		void HandleAttackHit(object sender, AttackEventArgs e);
	}
}

namespace Questland
{
	/// <summary>
	/// The group of animations an enemy plays from: standing, hitting, being hit, dying.
	/// </summary>
	public enum EnemyAnimationType
	{
		Idle = 0,
		Attacking,
		GettingHit,
		Dying
	}
}

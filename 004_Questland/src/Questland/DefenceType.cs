namespace Questland
{
	/// <summary>
	/// How a defender answered an attack in the battle log: no defence, a block, a counter attack,
	/// damage reflected back, or a weakened attack.
	/// </summary>
	public enum DefenceType
	{
		None,
		Block,
		CounterAttack,
		Reflected,
		WeakenAttack
	}
}

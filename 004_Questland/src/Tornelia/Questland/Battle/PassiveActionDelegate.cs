using Tornelia.Questland.MVC;

namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// Reports a passive effect switched on or off for a warrior, with the attack being played and
	/// the round and wave it belongs to.
	/// </summary>
	public delegate void PassiveActionDelegate(IAttackModel attack, IWarriorModel warrior, IPassiveEffectModel passive, int round, int wave);
}

using Tornelia.Questland.MVC;

namespace Questland
{
	/// <summary>
	/// What the enemy description popup is opened with from a boss screen: the boss as a battle
	/// warrior and how the popup behaves.
	/// </summary>
	public class TalenSkillDescriptionParam
	{
		public IWarriorModel Warrior;
		/// <summary>
		/// Hide the popup when the touch is released.
		/// </summary>
		public bool HideOnPointerUp;
		/// <summary>
		/// Always place the popup at its top position instead of following the touch.
		/// </summary>
		public bool UseOnlyTopPosition;
	}
}

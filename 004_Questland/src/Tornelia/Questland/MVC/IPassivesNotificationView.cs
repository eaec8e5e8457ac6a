using System;

namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Shows every passive switching on and off during a battle and reports through
	/// OnEffectFinished when its animation is over, so the flow plays the next one.
	/// </summary>
	public interface IPassivesNotificationView : IView
	{
		event EventHandler<PassiveEventArgs> OnEffectFinished;

		void HandlePassiveActivated(object sender, PassiveEventArgs args);
		void HandlePassiveDeactivated(object sender, PassiveEventArgs args);
	}
}

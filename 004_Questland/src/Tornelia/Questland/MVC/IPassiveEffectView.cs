namespace Tornelia.Questland.MVC
{
	/// <summary>
	/// Shows one warrior's passive effects switching on and off.
	/// </summary>
	public interface IPassiveEffectView : IView
	{
		void HandlePassiveActivated(object sender, PassiveEventArgs args);
		void HandlePassiveDeactivated(object sender, PassiveEventArgs args);
	}
}

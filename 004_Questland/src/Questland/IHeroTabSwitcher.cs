/*
 * Switches the hero panel to a tab, animating by default and optionally scrolling to the bottom.
 */
namespace Questland
{
	public interface IHeroTabSwitcher
	{
		void SwitchToTab( QLMainHeroPanelBehaviour.HeroPanelTabs tab, bool animate = true, bool scrollToBottom = false );
	}
}

/*
 * Hosts the bank tab menu, opening it on the tab index stored in static TabToSet and then
 * resetting that to 0, and opens privacy and terms links.
 */
namespace Questland
{
	using UnityEngine;

	public class QLBankPanelNew : GenericPanel
	{
		public static int TabToSet = 0;
		[SerializeField]
		private TabMenuBehaviour _tabMenu;

		public override Rect BackButtonRect()
		{
			return new Rect(-1000*100, 1000*10, 0, 0);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			_tabMenu.SetCurrentTab(TabToSet);
			TabToSet = 0;
		}

		public void ShowPrivacyPolicy()
		{ 
			Application.OpenURL(Lexicon.GetPrivacyPolicyURL());
		}

		public void ShowTermsOfService()
		{ 
			Application.OpenURL(Lexicon.GetTermsOfServiceURL());
		}
	}
}

/*
 * Opens the jungle spin popup on click and reports whether ad spins remain below the configured
 * limit.
 */
using UnityEngine;

namespace Questland
{
	public class QLWatchAdSpinButtonBehaviour : MonoBehaviour
	{
		public static bool ShouldBeVisible
		{
			get
			{
				return GameplaySettings.WatchAdSpinEnabled && GameMaster.World.Config.WatchAdsSpinLimit > GameMaster.Hero.Stats.SpinWatchAdsTaken;
			}
		}

		public void OnClicked()
		{
			PopupManager.Instance.ShowPopup(PopupType.JungleSpin);
		}
	}
}

/*
 * Holds a multiplier label, its switch and an orb-setup flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLItemIconElementMultiplier : MonoBehaviour
	{
		public bool IsOrbSetup;
		public SwitchBehaviour IsEnabled;
		public TextMeshProUGUI Multiplier;
	}
}

/*
 * Holds the sort option, title label and button for one dropdown entry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
	public class QLDropDownSort : MonoBehaviour
	{
		#region Public Fields

		public InventorySort Sort;
		public TextMeshProUGUI Title;
		public Button Button;

		#endregion
	}
}

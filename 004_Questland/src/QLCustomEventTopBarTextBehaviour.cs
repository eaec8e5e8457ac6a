/*
 * Shows one event title from the tab's server data in the attached label, picked by a serialized
 * zero-based index; a null tab clears the label.
 */
using TMPro;
using UnityEngine;
using Tornelia.Stone;

[RequireComponent(typeof(TextMeshProUGUI))]
public class QLCustomEventTopBarTextBehaviour : Questland.ExtendedMonoBehaviour
{
	[SerializeField] public int _TextIndexFromZero;
	[SerializeField] public TextMeshProUGUI _Text;

	public void SetupText(Questland.EventTab eventTab)
	{
		if(eventTab == null)
		{
			_Text.text = string.Empty;
			GLog.Warning("The sub event panel is not serialized in event assetbundle, search for type: QLCustomEventTopBarTextBehaviour");
			return;
		}
		// An empty title list returns early and leaves the label's current text in place.
		if(eventTab.Data.EventTitle.Count == 0)
		{
			return;
		}
		if(_TextIndexFromZero <= eventTab.Data.EventTitle.Count - 1)
		{
			_Text.text = eventTab.Data.EventTitle[_TextIndexFromZero];
		}
		else
		{
			GLog.Warning("Empty field on server", "There is no event top name in administration panel");
		}
	}
}

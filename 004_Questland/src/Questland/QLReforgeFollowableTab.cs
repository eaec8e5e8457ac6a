using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// A section header of the reforge list (equipped, collection I, collection II) that sticks to
	/// the top of its section while the section is on screen.
	/// </summary>
	public class QLReforgeFollowableTab : QLFollowable
	{
		[SerializeField] private RectTransform _sectionAnchor;
		[SerializeField] private TextMeshProUGUI _label;

		/// <summary>Follows its section's anchor, or nothing while the section is empty.</summary>
		public void SetActiveTransformToFollow(bool active)
		{
			SetTransformToFollow(active ? _sectionAnchor : null);
		}

		/// <summary>Moves to its section again after the list was laid out anew.</summary>
		public void RefreshPosition()
		{
			Follow();
		}

		/// <summary>Shows the text of the lexicon tag.</summary>
		public void SetText(string textTag)
		{
			if (_label != null)
				_label.text = Lexicon.GetByTextTag(textTag);
		}
	}
}

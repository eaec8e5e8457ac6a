/*
 * Shows the star row that matches an item's quality. Every star group is hidden first, then the
 * group at the quality's color index is shown. After that, each grid is given the requested
 * alignment and repositioned. An index outside the list logs a warning and returns, leaving all
 * stars hidden and the grids untouched.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Questland
{
	public class QLItemQualityStarsBehaviour : MonoBehaviour
	{
		[SerializeField] private QLGrid[] _grids;
		[SerializeField] private List<QualityStars> _qualityStars = new List<QualityStars>();

		public void SetQuality(GearItem.ItemQuality quality, QLGrid.ChildAlign pivot)
		{
			for (int i = 0; i < _qualityStars.Count; i++)
			{
				_qualityStars[i].Show(false);
			}

			int qualityIndex = GearItem.GetQualityColorIndex(quality);

			if (qualityIndex < 0 || qualityIndex >= _qualityStars.Count)
			{
				Log.Message(MessageType.Warning, "missing stars for quality: ", quality);
				return;
			}

			_qualityStars[qualityIndex].Show(true);

			for (int i = 0; i < _grids.Length; i++)
			{
				_grids[i].Align = pivot;
				_grids[i].Reposition();
			}
		}

		[System.Serializable]
		private class QualityStars
		{
			[SerializeField] public List<GameObject> Stars;

			public void Show(bool show)
			{
				if (Stars == null)
				{
					return;
				}

				for (int j = 0; j < Stars.Count; j++)
				{
					Stars[j].SetActive(show);
				}
			}
		}
	}
}

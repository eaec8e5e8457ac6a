/*
 * Shows the icon for a loot item's quality on the victory screen and holds an animator to enable
 * next. SetQuality hides every icon and then shows the one at the index mapped to the quality.
 * Common to Epic map to 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland;
using System.Collections.Generic;

namespace Questland
{
	public class VictoryLootBehaviour : ExtendedMonoBehaviour
	{
		private Animator		_nextLootAnimator;

        public GameObject[]     _hiddenIcons = null;

        /// <summary>
        /// Qualities not in this map log a warning and leave every icon hidden.
        /// </summary>
        private static Dictionary<GearItem.ItemQuality, int> _qualityIndex = new Dictionary<GearItem.ItemQuality, int>()
		{
			{ GearItem.ItemQuality.Common, 0 },
			{ GearItem.ItemQuality.Uncommon, 1 },
			{ GearItem.ItemQuality.Rare, 2 },
			{ GearItem.ItemQuality.Epic, 3 }
		};

		public void SetQuality(GearItem.ItemQuality quality)
		{
            foreach (var item in _hiddenIcons)
            {
                item.SetActive(false);
            }

		    if (!_qualityIndex.ContainsKey(quality))
		    {
		        Log.Message(MessageType.Warning, "cannot find quality in victory loot: " + quality);
		        return;
		    }

		    int index = _qualityIndex[quality];
		    // With only three icons, Epic's index 3 is out of range and no icon shows.
		    if (index >= _hiddenIcons.Length) return;

			_hiddenIcons[index].SetActive(true);
		}

		public void SetNextAnimator(Animator anim)
		{
			_nextLootAnimator = anim;
		}

		/// <summary>
		/// Enables the stored animator once and clears it, so later calls do nothing until
		/// SetNextAnimator is called again.
		/// </summary>
		private void StartNextAnimatior()
		{
			if (_nextLootAnimator != null)
			{
				_nextLootAnimator.enabled = true;
				_nextLootAnimator = null;
			}
		}
	}
}

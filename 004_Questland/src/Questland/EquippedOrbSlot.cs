/*
 * Shows the one orb sprite in _orbSprites that matches a gear item's quality and hides the rest.
 */
namespace Questland
{
	using System.Collections.Generic;
	using UnityEngine;

	public class EquippedOrbSlot : MonoBehaviour
	{
		[SerializeField]
		private List<GameObject> _orbSprites;

		/// <summary>
		/// Maps each quality to the position of its sprite in _orbSprites, so the list must run
		/// from Unknown at 0 to RelicPlus at 9; any other quality gives -1.
		/// </summary>
		private static int QualityOrderIndex(GearItem.ItemQuality quality)
		{
			switch (quality)
			{
				case GearItem.ItemQuality.Unknown:
					return 0;
				case GearItem.ItemQuality.Uncommon:
					return 1;
				case GearItem.ItemQuality.Rare:
					return 2;
				case GearItem.ItemQuality.Epic:
					return 3;
				case GearItem.ItemQuality.Legendary:
					return 4;
				case GearItem.ItemQuality.LegendaryPlus:
					return 5;
				case GearItem.ItemQuality.Artifact:
					return 6;
				case GearItem.ItemQuality.ArtifactPlus:
					return 7;
				case GearItem.ItemQuality.Relic:
					return 8;
				case GearItem.ItemQuality.RelicPlus:
					return 9;
				default:
					return -1;
			}
		}

		public void SetSlot(GearItem.ItemQuality quality)
		{
			var index = QualityOrderIndex(quality);

			// Only the sprite at the matching position stays on; Epic, for example, gives 3 and
			// shows the fourth entry. SetActive is called only when a sprite's state actually
			// changes.
			for (var i = 0; i < _orbSprites.Count; i++)
			{
				var orbSprite = _orbSprites[i];
				var shouldBeActive = i == index;
				if (orbSprite.activeSelf != shouldBeActive)
				{
					orbSprite.SetActive(shouldBeActive);
				}
			}

			// With -1 every sprite has already been hidden by the time the warning is logged.
			if (index < 0)
			{
				Log.Message(MessageType.Warning, "Missing item quality in orb slot: ", quality);
			}
		}
	}
}

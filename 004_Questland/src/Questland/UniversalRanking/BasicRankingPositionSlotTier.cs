/*
 * Shows a tier's name, cup sprite and chest sprite from its cosmetics; each of the three views is
 * optional and checked for null before use.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Questland.UniversalRanking
{
	public class BasicRankingPositionSlotTier : ExtendedMonoBehaviour
	{
		[SerializeField, CanBeNull]
		private TextMeshProUGUI _nameText;

		[SerializeField, CanBeNull]
		private SpriteLoader _cupSpriteLoader;

		[SerializeField, CanBeNull]
		private SpriteLoader _chestSpriteLoader;

		public void Setup(IRanking ranking, ITier tier)
		{
			if (tier == null)
			{
				// A null tier and a tier without cosmetics end in the same reset: the name becomes
				// ? and both images are cleared.
				Clear();

				return;
			}

			var cosmetics = tier.Cosmetics;

			if (cosmetics == null)
				ClearCosmetics();
			else
				SetupCosmetics(cosmetics);
		}

		void Clear()
		{
			ClearCosmetics();
		}

		void ClearCosmetics()
		{
			if (_nameText != null)
				_nameText.text = "?";

			if (_cupSpriteLoader != null)
				_cupSpriteLoader.ClearImage();

			if (_chestSpriteLoader != null)
				_chestSpriteLoader.ClearImage();
		}

		void SetupCosmetics([NotNull] ITierCosmetics cosmetics)
		{
			if (_nameText != null)
				_nameText.text = cosmetics.Name;

			// Sprites load by the graphics IDs carried in the cosmetics.
			if (_cupSpriteLoader != null)
				_cupSpriteLoader.LoadSprite(cosmetics.CupGraphicsID);

			if (_chestSpriteLoader != null)
				_chestSpriteLoader.LoadSprite(cosmetics.ChestGraphicsID);
		}
	}
}

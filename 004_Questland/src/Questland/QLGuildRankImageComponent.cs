/*
 * Shows the texture ResourceLoader returns for a guild rank on the RawImage, hiding the image
 * object when no texture comes back.
 */
namespace Questland
{
	using Tornelia.Stone.Extensions;
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(RawImage))]
	public class QLGuildRankImageComponent : MonoBehaviour
	{
		[SerializeField] RawImage _image;

		public void Set(GuildRankType rankType)
		{
			SetImageComponent(ResourceLoader.GetGuildRankImage(rankType));
		}

		void SetImageComponent(Texture texture)
		{
			_image.texture = texture;

			_image.gameObject.ChangeActive(texture != null);
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// One layer of a guild banner: a picture whose name tells its draw order and colour slot.
	/// </summary>
	public class GuildBannerPartBehaviour : MonoBehaviour
	{
		[SerializeField] private Image _image;

		private string _name;

		public int SortingOrder { get; private set; }

		public string GraphicName => _name;

		public void Show(Sprite sprite, string graphicName)
		{
			_name = graphicName;
			SortingOrder = Guild.GetBannerPartSortingOrder(graphicName);
			if (_image != null)
			{
				_image.sprite = sprite;
			}

			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>Tints the layer with its colour slot of the banner colours (white without one).</summary>
		public void SetColor(Color[] colors)
		{
			if (_image != null)
			{
				_image.color = Guild.GetBannerLayerColor(_name, colors);
			}
		}
	}
}

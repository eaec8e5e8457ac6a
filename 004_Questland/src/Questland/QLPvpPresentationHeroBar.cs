using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// One side's bar of the duel presentation: the hero's name, level and power, and the picture of
	/// the hero's body when it was drawn to a texture (the picture is hidden otherwise).
	/// </summary>
	public class QLPvpPresentationHeroBar : MonoBehaviour
	{
		[SerializeField] private TMP_Text _name;
		[SerializeField] private TMP_Text _level;
		[SerializeField] private TMP_Text _power;
		[SerializeField] private RawImage _heroImage;

		public void Setup(HeroProfile profile, RenderTexture heroTexture)
		{
			if (profile != null)
			{
				if (_name != null)
					_name.text = profile.Name;
				if (_level != null)
					_level.text = profile.Level.ToString();
				if (_power != null)
					_power.text = profile.HeroPower.ToString();
			}

			if (_heroImage != null)
			{
				_heroImage.texture = heroTexture;
				_heroImage.gameObject.SetActive(heroTexture != null);
			}
		}
	}
}

/*
 * Copies a target Image's alpha and/or fill amount onto this object's Image on each Update, also
 * in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[RequireComponent(typeof(Image)), ExecuteInEditMode]
	public class ImageWatcher : MonoBehaviour
	{
		[SerializeField]
		private Image _target;
		[SerializeField]
		private bool _followColorAlpha;
		[SerializeField]
		private bool _followFillAmount;

		private Image _image;

		private void Awake()
		{
			_image = GetComponent<Image>();
		}

		private void Update()
		{
			if(_image == null || _target == null)
			{
				return;
			}

			if(_followColorAlpha)
			{
				// Only alpha is taken from the target, and this image's own RGB is kept.
				Color col = _image.color;
				col.a = _target.color.a;
				_image.color = col;
			}

			if(_followFillAmount)
			{
				_image.fillAmount = _target.fillAmount;
			}
		}
	}
}

/*
 * Fades the price-changed badge in or out over 0.3 seconds. A call is ignored while a fade is
 * playing or when the badge is already in the requested state.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLPriceChangedWidget : MonoBehaviour
	{
		[SerializeField] private GameObject _priceChangedObj;
		[SerializeField] private CanvasGroup _priceChangeCanvas;

		private TweenBase _animation;
	
		public void Show(bool show)
		{
			if (this == null || this.Destroyed())
			{
				return;
			}

			if (_priceChangedObj == null || _priceChangedObj.Destroyed() ||
			    _priceChangeCanvas == null || _priceChangeCanvas.Destroyed())
			{
				return;
			}

			if (_animation != null && _animation.IsPlaying() ||
			    show == _priceChangedObj.activeSelf)
			{
				return;
			}
			
			// The object is active during both fades. On hide it is turned off only when the tween
			// finishes.
			_priceChangedObj.ChangeActive(show);
			_priceChangeCanvas.interactable = false;
			var from = show ? 0 : 1;
			var to = show ? 1 : 0;
			
			_animation = new TweenCanvasGroupAlpha(_priceChangeCanvas, from, to)
			{
				Time = 0.3f,
				OnFinish = () =>
				{
					// The component may be destroyed mid-tween, so the checks are repeated before
					// any field is touched.
					if (this == null || this.Destroyed())
					{
						return;
					}

					if (_priceChangedObj == null || _priceChangedObj.Destroyed() ||
					    _priceChangeCanvas == null || _priceChangeCanvas.Destroyed())
					{
						return;
					}
					
					// Input is blocked during the fade and re-enabled only if the badge ends up
					// shown.
					_priceChangeCanvas.interactable = show;
					_priceChangedObj.ChangeActive(show);
				}
			};

			_animation.Play();
		}
	}
}

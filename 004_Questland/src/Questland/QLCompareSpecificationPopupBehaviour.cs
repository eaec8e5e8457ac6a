/*
 * Shows a popup comparing two gear items side by side. Show stores both items, fills the orb bar
 * and four stat rows from them, and then either calls Enable on the canvas group at once or fades
 * its alpha in with a tween. Hide works the same way in reverse. One tween handle is kept, so any
 * new fade, or an instant show or hide, first stops and unregisters the previous one.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class QLCompareSpecificationPopupBehaviour : MonoBehaviour
	{
		[SerializeField] private CanvasGroup _canvasGroup;
		/// <summary>
		/// Must hold at least four rows, because SetupStats writes indices 0 to 3 as health,
		/// attack, defence and magic, and fewer entries would throw.
		/// </summary>
		[SerializeField] private List<QLCompareSpecificationSingleStatBehaviour> _stats;
		[SerializeField] private QLCompareSpecificationOrbsBarBehaviour _orbs;

		[SerializeField]
		[Header("Animation Values")] private float _showHideTime = 0.25f;

		private TweenBase _showHideAnimation;

		private GearItem _rightItem;
		private GearItem _leftItem;
		
		
		private void SetupStats()
		{
			_orbs.Setup(_leftItem, _rightItem);
			_stats[0].Setup(_rightItem, _leftItem, GearItem.StatType.Health);
			_stats[1].Setup(_rightItem, _leftItem, GearItem.StatType.Attack);
			_stats[2].Setup(_rightItem, _leftItem, GearItem.StatType.Defence);
			_stats[3].Setup(_rightItem, _leftItem, GearItem.StatType.Magic);
		}
		
		
		public void Show(GearItem rightItem, GearItem leftItem, bool instant = false)
		{
			// The items are stored before SetupStats runs because it reads these fields, not the
			// parameters.
			_rightItem = rightItem;
			_leftItem = leftItem;
			
			if (instant)
			{
				RemoveShowHideAnimation();
				SetupStats();
				_canvasGroup.Enable();
				return;
			}
			
			// Input is turned on before the fade starts so the popup reacts while it is still
			// fading in; Hide turns input off before fading out.
			_canvasGroup.interactable = true;
			SetupStats();
			
			_canvasGroup.blocksRaycasts = true;
			AnimateCanvasGroup(OnAnimationShowFinished, 1f, EasingType.EaseOut);
		}

		public void Hide(bool instant = false)
		{
			if (instant)
			{
				RemoveShowHideAnimation();
				_canvasGroup.Disable();
				return;
			}
			
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
			AnimateCanvasGroup(OnAnimationHideFinished, 0f, EasingType.EaseIn);
		}
		

		private void OnAnimationHideFinished()
		{
			
		}

		private void OnAnimationShowFinished()
		{
			
		}
		
		private void AnimateCanvasGroup(System.Action onFinish, float toValue, EasingType easing)
		{
			RemoveShowHideAnimation();
			// Starting from the current alpha lets a reversed fade continue from where it is: a
			// hide begun at alpha 0.4 goes from 0.4 to 0 over the full _showHideTime, 0.25 seconds
			// by default.
			_showHideAnimation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, toValue)
			{
				Time = _showHideTime,
				Creator = this,
				Easing = TweenEasing.CreateSimple(easing),
				OnFinish = onFinish,
			};

			_showHideAnimation.Play();
		}
		

		private void RemoveShowHideAnimation()
		{
			if (_showHideAnimation == null) return;
            
			_showHideAnimation.Stop();
			TweensManager.RemoveAnimation(_showHideAnimation);
			_showHideAnimation = null;
		}
		
		public void OnClickHideButton()
		{
			Hide();
		}
	}
}

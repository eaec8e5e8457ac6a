/*
 * Shows a popup comparing two hero profiles side by side. Setup stores both profiles, chooses one
 * bar scale shared by both heroes, writes the max and half labels, and sets up each character
 * panel with the other profile as its comparison. Show and Hide fade the CanvasGroup alpha with a
 * tween that replaces any tween still running, while the instant variants apply the end state
 * directly. Show sets up the panels again from the stored profiles, so Setup must come first.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
public class QLHeroComparePopupBehaviour : ExtendedMonoBehaviour
{
	[SerializeField] private CanvasGroup         _canvasGroup;

	[Header("Single Bars")]
	[SerializeField] private QLHeroComparisonSingleCharacterBehaviour _leftProfileBehaviour;
	[SerializeField] private QLHeroComparisonSingleCharacterBehaviour _rightProfileBehaviour;

	[Header("Scale Values")]
	[SerializeField] private TextMeshProUGUI[] _halfScales;
	[SerializeField] private TextMeshProUGUI[] _maxScales;
	[SerializeField] private List<int>         _possibleScales;

	[Header("Animation Values")]
	[SerializeField] private float         _showHideTime = 0.25f;

	private HeroProfile					 _leftProfile;
	private HeroProfile					 _rightProfile;

	private int 						 _currentScale;

	private TweenBase					 _showHideAnimation;

	public void Setup(HeroProfile leftProfile, HeroProfile rightProfile)
	{
		_leftProfile = leftProfile;
		_rightProfile = rightProfile;

		SetScale();
		SetupScaleLabels();
		SetupProfiles();
	}

	#region User presentation
	/// <summary>
	/// Each side takes the first entry in _possibleScales that is strictly greater than its best
	/// stat. Example: scales 1000, 5000, 10000 with best stat 4200 give 5000, and a best stat of
	/// exactly 5000 gives 10000. A null profile, or a stat at or above every entry, keeps entry 0.
	/// </summary>
	private void SetScale()
	{
		var leftScaleValue = _possibleScales[0];
		if (_leftProfile != null)
		{
			var bestStat = _leftProfile.GetBestStat();
			for (int i = 0, count = _possibleScales.Count; i < count; i++) 
			{
				if(_possibleScales[i] > bestStat)
				{
					leftScaleValue = _possibleScales[i];
					break;
				}
			}
		}

		var rightScaleValue = _possibleScales[0];
		if (_rightProfile != null)
		{
			var bestStat = _rightProfile.GetBestStat();
			for (int i = 0, count = _possibleScales.Count; i < count; i++) 
			{
				if(_possibleScales[i] > bestStat)
				{
					rightScaleValue = _possibleScales[i];
					break;
				}
			}
		}

		// The larger of the two is used so both heroes' bars are drawn against the same maximum.
		_currentScale = System.Math.Max(leftScaleValue, rightScaleValue);
	}

	private void SetupScaleLabels()
	{
		for (int i = 0, count = _maxScales.Length; i < count; i++) 
		{
			_maxScales[i].text = StringFormatter.BigNumberSymbolicated(_currentScale).ToUpper();
		}

		for (int i = 0, count = _halfScales.Length; i < count; i++) 
		{
			// Integer division, so a scale of 5000 labels the midpoint 2500.
			_halfScales[i].text = StringFormatter.BigNumberSymbolicated(_currentScale / 2).ToUpper();
		}
	}
	#endregion

	private void SetupProfiles()
	{
		// Each panel gets its own profile first and the opposite profile as its comparison.
		_leftProfileBehaviour.Setup(_leftProfile, _rightProfile, _currentScale);
		_rightProfileBehaviour.Setup(_rightProfile, _leftProfile, _currentScale);
	}

	#region Animation Control
	public void Show(bool instant = false)
	{
		if(instant)
		{
			SetupProfiles();
			RemoveShowHideAnimation();
			_canvasGroup.Enable();
		}
		else
		{
			// Input is enabled at once on show and disabled at once on hide, so the fade never
			// accepts clicks while it fades out.
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
			SetupProfiles();
			AnimateCanvasGroup(OnAnimationShowFinished, 1.0f, EasingType.EaseOut);
		}
	}

	public void Hide(bool instant = false)
	{
		if(instant)
		{
			RemoveShowHideAnimation();
			_canvasGroup.Disable();
		}
		else
		{
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
			AnimateCanvasGroup(OnAnimationHideFinished, 0.0f, EasingType.EaseIn);
		}
	}

	private void AnimateCanvasGroup(Action onFinish, float toValue, EasingType easing)
	{
		RemoveShowHideAnimation();
		// The tween starts from the current alpha, so reversing halfway through continues from the
		// visible value.
		_showHideAnimation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, toValue)
		{
			Time = _showHideTime, 
			Creator = this, 
			Easing = TweenEasing.CreateSimple(easing, 1f), 
			OnFinish = onFinish
		};
		_showHideAnimation.Play();
	}

	private void OnAnimationShowFinished()
	{
		// The finish callback can run after this object or its group has been destroyed.
		if(this == null || this.Destroyed() || _canvasGroup == null) return;

		_canvasGroup.Enable();
	}

	private void OnAnimationHideFinished()
	{
		if(this == null || this.Destroyed() || _canvasGroup == null) return;

		_canvasGroup.Disable();
	}

	/// <summary>
	/// Stops the tween and unregisters it from TweensManager so it can no longer finish and change
	/// the group.
	/// </summary>
	private void RemoveShowHideAnimation()
	{
		if (_showHideAnimation != null) 
		{
			_showHideAnimation.Stop ();
			TweensManager.RemoveAnimation (_showHideAnimation);
			_showHideAnimation = null;
		}
	}
	#endregion
}
}

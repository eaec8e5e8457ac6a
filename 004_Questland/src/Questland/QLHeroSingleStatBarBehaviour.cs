/*
 * Shows one hero stat as a number and a proportional bar, colored by comparison with a second
 * profile. Setup stores the profiles, scale and stat, then runs three steps in order. First the
 * number counts up or down from the last target to the new value. Next the bar's preferred width
 * tweens to the stat's share of the parent bar's width. Last the text color is picked by comparing
 * the two profiles. Each tween step stops and removes its earlier tween first, so a repeated Setup
 * restarts from the current bar width and the last target number.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLHeroSingleStatBarBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _statValueText;

		[Header("Bar")]
		[SerializeField]
		private LayoutElement _bar;

		[SerializeField]
		private RectTransform _parentBar;

		/// <summary>
		/// Profile whose stat is shown; when null the number goes to 0, the bar empties and the
		/// text takes the worse color.
		/// </summary>
		private HeroProfile _profile;

		/// <summary>
		/// Profile to compare against; when null the text always takes the better color.
		/// </summary>
		private HeroProfile _compareProfile;

		private GearItem.StatType _stat;

		private TweenBase _statValueAnimation;
		private TweenBase _statMorphAnimation;

		/// <summary>
		/// Target of the last number tween, used as the start value of the next one.
		/// </summary>
		private int _lastStatValue;
		/// <summary>
		/// Stat value that fills the whole parent bar.
		/// </summary>
		private int _scaleValue;

		[Header("Animation Values")]
		[SerializeField]
		private float _singleBarMorphTime = 0.35f;

		[Header("Stat Colors")]
		[SerializeField]
		private Color _betterStatColor = new Color(169, 212, 86, 255);

		[SerializeField]
		private Color _worseStatColor = new Color(199, 93, 64, 255);

		[SerializeField]
		private Color _normalStatColor = new Color(199, 93, 64, 255);

		public void Setup(HeroProfile profile, HeroProfile compareProfile, int scaleValue, GearItem.StatType stat)
		{
			_profile = profile;
			_compareProfile = compareProfile;
			_scaleValue = scaleValue;
			_stat = stat;

			SetupStatValue();
			SetupStats();
			SetupStatCompareColor();
		}

		private void SetupStatCompareColor()
		{
			if (_profile == null)
			{
				_statValueText.color = _worseStatColor;

				return;
			}

			if (_compareProfile == null)
			{
				_statValueText.color = _betterStatColor;

				return;
			}

			// Despite the names, profileValue holds the compared profile's stat and compareValue
			// the shown profile's stat.
			int profileValue = _compareProfile.GetStat(_stat);
			int compareValue = _profile.GetStat(_stat);

			// Example: a shown stat of 120 against a compared 100 gives 100 < 120, the better
			// color; equal values give the normal color; anything else gives the worse color.
			_statValueText.color = profileValue < compareValue ? _betterStatColor : (profileValue == compareValue ? _normalStatColor : _worseStatColor);
		}

		private void SetupStats()
		{
			if (_profile == null)
			{
				CreateMorphAnimation(_bar, 0f);

				return;
			}

			if (_scaleValue <= 0)
			{
				// avoid division by zero
				GLog.Warning("_scaleValue is smaller or equal to 0 in hero profile comparision");

				CreateMorphAnimation(_bar, 0f);

				return;
			}

			int statValue = _profile.GetStat(_stat);

			// Example: stat 50 with scale 200 gives 0.25; the result is not clamped, so a stat
			// above the scale yields more than 1.
			float percent = (float)statValue / (float)_scaleValue;

			CreateMorphAnimation(_bar, percent);
		}

		private void CreateMorphAnimation(LayoutElement element, float percent)
		{
			RemoveMorphAnimation();

			if (element == null)
			{
				return;
			}

			// With a parent width of 400, a percent of 0.25 targets 100; the tween starts from the
			// element's current preferred width.
			float newWidth = percent * _parentBar.sizeDelta.x;

			_statMorphAnimation = new Tornelia.Stone.Tween.TweenFloatCallback(val => BarChangedAnimationCallback(element, val), element.preferredWidth, newWidth)
			{
				Time = _singleBarMorphTime,
				Easing = TweenEasing.CreateSimple(EasingType.EaseOut, 1f),
				UnscaledTime = true,
				Creator = this
			};

			_statMorphAnimation.Play();
		}

		private void BarChangedAnimationCallback(LayoutElement element, float value)
		{
			// The tween calls this on every step and may outlive the component; Unity's overloaded
			// null check skips the write once this object or the element is destroyed.
			if (this == null || this.Destroyed() || element == null)
			{
				return;
			}

			// Width is truncated to a whole number on each step.
			element.preferredWidth = (int)value;
		}

		private void RemoveMorphAnimation()
		{
			if (_statMorphAnimation == null)
			{
				return;
			}

			_statMorphAnimation.Stop();
			TweensManager.RemoveAnimation(_statMorphAnimation);
			_statMorphAnimation = null;
		}

		private void SetupStatValue()
		{
			if (_statValueAnimation != null)
			{
				_statValueAnimation.Stop();
				TweensManager.RemoveAnimation(_statValueAnimation);
				_statValueAnimation = null;
			}

			int statValue = _profile != null ? _profile.GetStat(_stat) : 0;

			_statValueAnimation = new TweenIntCallback(SetStatValue, _lastStatValue, statValue)
			{
				Time = _singleBarMorphTime,
				Creator = this,
				UnscaledTime = true,
				OnFinish = () =>
				{
					// Writes the exact target when the tween ends, so the text settles on
					// statValue.
					SetStatValue(statValue);
				}
			};

			_statValueAnimation.Play();

			// Stored immediately rather than on finish, so an interrupting call counts from this
			// target and not from the number on screen.
			_lastStatValue = statValue;
		}

		private void SetStatValue(int currValue)
		{
			if (this == null || this.Destroyed() || _statValueText == null)
			{
				return;
			}

			_statValueText.text = currValue.ToString();
		}
	}
}

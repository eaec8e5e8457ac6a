/*
 * Mirrors a warrior's dot power-up in a bar whose fill is the value divided by 3, tinted by the
 * power-up colour. Each warrior event funnels into UpdatePowerUp, which skips unchanged states. If
 * the colour changes while the bar shows a value, the bar drains to zero first, then refills in
 * the new colour.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Tornelia.Stone;
using Tornelia.Questland;
using Tornelia.Questland.MVC;

namespace Questland
{
	public class QLBattleGuiDotsPowerUpBehaviour : MonoBehaviour, IWarriorListenerView
	{
		#region Variables
		
		[SerializeField] private QLProgressBar _powerUpBar;
		[SerializeField] private Image _powerUpColorImage;
		[SerializeField] private Color[] _powerUpColors;
		
		/// <summary>
		/// Last colour and value applied; colour is a 1-based index into _powerUpColors, and 0
		/// means none.
		/// </summary>
		private int _color = 0;
		private int _value = 0;
		[SerializeField] private float _hideTime = 0.1f;
		[SerializeField] private float _showTime = 0.3f;
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Stops this component's bar tweens so none finish on a disabled object.
		/// </summary>
		private void OnDisable ()
		{
			TweensManager.RemoveAllAnimationsByCreator (this);
		}
		#endregion
		
		#region IView
		
		public void Clear ()
		{
		}
		
		#endregion
		
		#region IWarriorListenerView
		
		public void HandleInit (object sender, WarriorEventArgs e)
		{
			UpdatePowerUp (e.Warrior);
		}
		
		public void HandleAttack (object sender, WarriorEventArgs e)
		{
			UpdatePowerUp (e.Warrior);
		}
		
		public void HandlePerformedAttackHit (object sender, WarriorEventArgs e)
		{
			UpdatePowerUp (e.Warrior);
		}
		
		public void HandleDefense (object sender, WarriorEventArgs e)
		{
			UpdatePowerUp (e.Warrior);
		}
		
		#endregion

		#region Values

		private void UpdatePowerUp (IWarriorModel warrior)
		{
			if (warrior == null)
			{
				return;
			}

			if (_color == warrior.DotPowerUpColor && _value == warrior.DotPowerUpValue)
			{
				return;
			}

			// The _value > 0 test uses the old value before it is overwritten. Example: colour 1
			// value 2 changing to colour 2 value 1 drains the bar, then fills it to 1/3 in colour
			// 2's tint.
			if (_color != warrior.DotPowerUpColor && _value > 0)
			{
				_color = warrior.DotPowerUpColor;
				_value = warrior.DotPowerUpValue;
				AnimateToZero ();
				return;
			}

			_color = warrior.DotPowerUpColor;
			_value = warrior.DotPowerUpValue;
			AnimateToColor();
		}
		
		/// <summary>
		/// Cancels any running bar tween, then chains AnimateToColor on finish so the refill starts
		/// from zero.
		/// </summary>
		private void AnimateToZero ()
		{
			TweensManager.RemoveAllAnimationsByCreator (this);
			new TweenProgressBar (_powerUpBar, _powerUpBar.Value, 0f)
			{
				Time = _hideTime,
				Creator = this,
				UnscaledTime = false,
				OnFinish = delegate { AnimateToColor(); }
			}.Play();
		}
		
		private void AnimateToColor ()
		{
			// No colour or a zero value leaves the bar as it currently is.
			if (_color <= 0 || _value == 0)
			{
				return;
			}
			TweensManager.RemoveAllAnimationsByCreator (this);
			_powerUpColorImage.color = _powerUpColors[_color - 1];
			// A value of 3 fills the bar completely.
			new TweenProgressBar (_powerUpBar, _powerUpBar.Value, _value / 3f)
			{
				Time = _showTime,
				Creator = this,
				UnscaledTime = false
			}.Play();
		}
		
		#endregion
	}
}

/*
 * Drives a blood overlay that grows stronger as the hero's HP falls. Warrior events pass the hero
 * model to UpdateAnimation. That method stores the HP, shows the overlay below a set HP fraction,
 * and scales its alpha and animator speed. At battle end, a recorded HP of zero or less freezes
 * the overlay at full strength.
 */
using System;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLBattleGuiBloodBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
	{
		[SerializeField]
		private CanvasGroup _canvasGroup;

		[SerializeField]
		private Image _blood;

		[SerializeField] 
		private Animator _animator;

		[SerializeField] 
		[Range(0f, 1f)] 
		private float _hpPctAnimStart;

		[SerializeField]
		[Range(0f, 1f)]
		private float _minBloodAlpha;
		
		[SerializeField]
		private float _maxAnimationSpeed;
		
		/// <summary>
		/// Stays 0 until a warrior update arrives, so a battle that ends with no update also shows
		/// the full overlay.
		/// </summary>
		private long _lastHeroHP = 0;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.BattleEnded);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleEnded:
				{
					if (_lastHeroHP <= 0)
					{
						// The animator is stopped so it cannot change the forced full alpha set
						// below.
						_animator.enabled = false;
						
						_blood.gameObject.ChangeActive(_lastHeroHP <= 0);
						Color color = _blood.color;
						color.a = 1f;
						_blood.color = color;
						_canvasGroup.alpha = 1;
					}
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		private void UpdateAnimation(IWarriorModel warrior)
		{
			if (warrior == null)
			{
				return;
			}

			_lastHeroHP = warrior.HPCurrent;

			// HP is cast to float before dividing so the fraction is not cut down to a whole
			// number.
			float pct = (float)warrior.HPCurrent / warrior.InitialStats.HPMax;
			_blood.gameObject.ChangeActive(pct < _hpPctAnimStart);

			Color newColor = _blood.color;
			// Mathf.Lerp clamps its third argument to 0..1. Example: start fraction 0.5 and HP 25
			// of 100 gives pct 0.25 and t 0.5, so alpha is halfway between 1 and the minimum and
			// speed is halfway between the maximum and 1.
			newColor.a = Mathf.Lerp(1, _minBloodAlpha,  pct / _hpPctAnimStart);
			_blood.color = newColor;

			_animator.speed = Mathf.Lerp(_maxAnimationSpeed, 1f,  pct / _hpPctAnimStart);
		}
		


		public void Clear()
		{
		}

		public void HandleInit(object sender, WarriorEventArgs e)
		{
			UpdateAnimation(e?.Warrior);
		}

		public void HandleAttack(object sender, WarriorEventArgs e)
		{
			UpdateAnimation(e?.Warrior);
		}

		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
			UpdateAnimation(e?.Warrior);
		}

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
			UpdateAnimation(e?.Warrior);
		}
	}
}

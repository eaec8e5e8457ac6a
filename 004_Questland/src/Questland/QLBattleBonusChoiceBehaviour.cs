/*
 * Overlay in a boss challenge battle where the player picks one bonus. Show fills the buttons from
 * the attack's bonus list, fills in the title and message, and plays the animator's show trigger.
 * It also fades in a dark background. A button calls BonsueChosen, which records the choice on the
 * attack model, hides the overlay and then runs the Config's OnSelect callback. Every fade is
 * created with this as its Creator, so starting a new fade or disabling the component cancels the
 * old one.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;


namespace Questland
{
	public class QLBattleBonusChoiceBehaviour : ExtendedMonoBehaviour
	{
		#region Fields

		[SerializeField]
		private BonusSelectButtonBehaviour[] _bonusButtons;
		[SerializeField]
		private Animator _animator;

		[Space]
		[SerializeField]
		private CanvasGroup _canvasGroup;
		[SerializeField]
		private CanvasGroup _darkBackground;
		/// <summary>
		/// Background alpha to fade to when the overlay opens.
		/// </summary>
		[SerializeField]
		private float _darkBackgroundAlpha;
		
		[Space]
		[SerializeField]
		private TextMeshProUGUI _title;
		[SerializeField]
		private TextMeshProUGUI _message;

		private Config _config;
		
		#endregion
		
		#region Methods

		protected override void OnDisable()
		{
			if(enabled)
			{
				TweensManager.RemoveAllAnimationsByCreator(this);
			}

			base.OnDisable();
		}
		
		#endregion
		
		#region Public API
		
		public void Show(Config config)
		{
			Setup(config);

			gameObject.Activate();
			_animator.SetTrigger("show");
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
					
			// Removes any fade still running, such as an unfinished hide, so two tweens don't
			// drive the same alpha.
			TweensManager.RemoveAllAnimationsByCreator(this);
			new TweenCanvasGroupAlpha(_darkBackground, 0f, _darkBackgroundAlpha)
				{ Time = .5f, Creator = this }
				.Play();
		}

		private void Hide()
		{
			_animator.SetTrigger("hide");
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;
					
			TweensManager.RemoveAllAnimationsByCreator(this);
			// Fades from the current alpha, so a hide that cuts off a show continues smoothly.
			new TweenCanvasGroupAlpha(_darkBackground, _darkBackground.alpha, 0f)
				{ Time = .5f, Creator = this }
				.Play();
		}

		private void Setup(Config config)
		{
			_config = config;
			
			// A missing attack or bonus list becomes an empty array, which hides every button.
			IPassiveEffectModel[] modules = _config.Attack != null && _config.Attack.Bonuses != null
				? _config.Attack.Bonuses
				: new IPassiveEffectModel[0];

			for (int i = 0; i < _bonusButtons.Length; i++)
			{
				// Buttons beyond the number of bonuses, or whose bonus is null, are hidden.
				if (i >= modules.Length || modules[i] == null)
				{
					_bonusButtons[i].gameObject.Deactivate();
					continue;
				}

				QLBattleGuiBonusesBehaviour.BonusInfo bonusInfo;
				// If no icon is registered for the effect, TryGetValue leaves bonusInfo at its
				// default.
				_config.BonusIcons.TryGetValue(modules[i].Stats.Effect, out bonusInfo);
				_bonusButtons[i].Setup(config.Warrior, modules[i], i, bonusInfo);
			}

			BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
			// Integer division. Example: 10 loot turns with a bonus every 3 turns allows 3
			// choices.
			int maximalBonusesToChoose = GameMaster.World.BossChallenge.LootTurns / battleInfo.Config.TurnsSelectBonus;
			int bonusesChosen = battleInfo.GetAttacksCount(AttackType.Bonus);

			_title.text = Lexicon.GetByTextTag("T_BOSS_CH_BONUS_CHOICE_TITLE", bonusesChosen);

			string message = Lexicon.GetByTextTag("I_BOSS_CH_BONUS_CHOICE_MESSAGE");
			// The no-reward line is added only while fewer bonuses have been chosen than the
			// maximum.
			if (bonusesChosen < maximalBonusesToChoose)
			{
				message = String.Format("{0}\n{1}", message,
					Lexicon.GetByTextTag("I_BOSS_CH_BONUS_CHOICE_NO_REWARD", maximalBonusesToChoose));
			}

			_message.text = message;
		}

		#endregion
		
		#region Callback API

		public void BonsueChosen(BonusSelectButtonBehaviour selected)
		{
			// The choice is recorded before the callback runs, so OnSelect sees the attack with
			// its bonus already set.
			_config.Attack.SelectBonus(selected.BonusIndex);
			Hide();
			if (_config.OnSelect != null)
			{
				_config.OnSelect();
			}
		}
		
		#endregion

		public class Config
		{
			public IAttackModel Attack;
			public IWarriorModel Warrior;

			public Action OnSelect;
			
			public Dictionary<PassiveEffectType, QLBattleGuiBonusesBehaviour.BonusInfo> BonusIcons;
		}
	}
}

/*
 * Shows the opposing hero's panel in an arena battle: avatar, name, action points, spell buttons
 * and a countdown for the fight timer. Warrior events from the battle view call the Handle
 * methods, and these refresh the panel from the warrior model. HandleInit sets the avatar, name
 * and spells once. The attack, hit and defense handlers only refresh action points. Battle events
 * fade the panel in at battle start and deactivate it at battle end.
 */
using System;
using DataEntity;
using Facebook.Unity.Settings;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Questland
{
	public class QLBattleGuiArenaEnemyBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
	{
		[SerializeField]
		private CanvasGroup _canvasGroup;

		[SerializeField]
		private QLSpellButtonBehaviour _mainAttackButton;

		[SerializeField]
		private QLSpellButtonBehaviour[] _spellButtons;

		[SerializeField]
		private TextMeshProUGUI _actionPoints;

		[SerializeField]
		private RawImage _avatarTexture;


		[SerializeField]
		private TextMeshProUGUI _enemyHeroName;

		[SerializeField]
		private TextMeshProUGUI _timer;

		/// <summary>
		/// Last second count written to the timer label; -1 means nothing has been written yet, so
		/// the first positive value always updates the text.
		/// </summary>
		private int _timerSeconds = -1;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.BattleBegin, GameEventType.BattleEnded);
			base.Awake();
		}

		/// <summary>
		/// In Unity, enabled is still true here when the GameObject is deactivated rather than the
		/// component disabled, so in that case the fade tweens this panel started are stopped.
		/// </summary>
		protected override void OnDisable()
		{
			if (enabled)
			{
				TweensManager.RemoveAllAnimationsByCreator(this);
			}

			base.OnDisable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleBegin:
				{
					Show();
					break;
				}

				case GameEventType.BattleEnded:
				{
					gameObject.Deactivate();
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// The label text is rebuilt only when the whole-second count changes, not every frame; at
		/// zero or below the label is hidden.
		/// </summary>
		private void Update()
		{
			int secondsLeft = Timer.GetSecondsLeft(TimerType.BattleFight);
			if (secondsLeft <= 0)
			{
				_timer.gameObject.Deactivate();
				return;
			}
			if (secondsLeft == _timerSeconds)
			{
				return;
			}

			_timerSeconds = secondsLeft;
			_timer.gameObject.Activate();
			_timer.text = StringFormatter.TimeWithSymbols(secondsLeft);
		}

		/// <summary>
		/// The avatar is hidden and cleared first, so no previous hero's picture shows while the
		/// new texture is loading.
		/// </summary>
		private void SetupAvatar(IWarriorModel warrior)
		{
			if (warrior == null || this == null || this.Destroyed())
			{
				return;
			}
			_avatarTexture.gameObject.Deactivate();
			_avatarTexture.texture = null;

			// The absolute value of the warrior's ID is used as the avatar key, so for example IDs
			// 17 and -17 both ask for avatar 17.
			int avatarId = Mathf.Abs(warrior.InitialStats.ID);

			// The texture comes back through a callback, possibly later, so the callback checks
			// again that this panel and its image still exist before using them.
			HeroAvatarGetter.GetAvatar(avatarId, delegate(Texture2D avatar)
			{
				if (this == null || this.Destroyed())
				{
					return;
				}

				if (_avatarTexture == null || _avatarTexture.Destroyed())
				{
					return;
				}

				_avatarTexture.texture = avatar;
				_avatarTexture.gameObject.Activate();
			}, this);

			_enemyHeroName.text = warrior.InitialStats.Name;
		}

		/// <summary>
		/// Fades from whatever alpha the group has now up to 1 over half a second of unscaled time,
		/// so pausing or slowing game time does not stall it.
		/// </summary>
		private void Show()
		{
			new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 1f)
			{
				Time = 0.5f,
				UnscaledTime = true,
				Creator = this
			}.Play();
		}

		/// <summary>
		/// Every spell button and the main attack button get the warrior's current action points,
		/// which they use to update their own state.
		/// </summary>
		private void UpdateStats(IWarriorModel warrior)
		{
			for (int i = 0; i < _spellButtons.Length; i++)
			{
				_spellButtons[i].UpdateSpell(warrior.ActionPoints, 100000);
			}

			_mainAttackButton.UpdateSpell(warrior.ActionPoints, 100000);

			_actionPoints.text = warrior.ActionPoints.ToString();
		}

		public void Clear()
		{
			for (int i = 0; i < _spellButtons.Length; i++)
			{
				_spellButtons[i].Reset();
			}
		}

		public void HandleInit(object sender, WarriorEventArgs e)
		{
			if (e == null || this == null || this.Destroyed())
			{
				return;
			}
			SetupAvatar(e.Warrior);
			UpdateStats(e.Warrior);
   
			// Spells are matched to buttons by index; with 3 spells and 4 buttons, the fourth
			// button receives null.
			ISpellModel[] allSpells = e.Warrior.GetAllSpells();

			_mainAttackButton.SetMainAttack(false);
			for (int i = 0; i < _spellButtons.Length; i++)
			{
				_spellButtons[i].SetSpell(e.Warrior, i < allSpells.Length ? allSpells[i] : null, false);
			}
		}

		public void HandleAttack(object sender, WarriorEventArgs e)
		{
			UpdateStats(e.Warrior);
		}

		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
			UpdateStats(e.Warrior);
		}

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
			UpdateStats(e.Warrior);
		}
	}
}

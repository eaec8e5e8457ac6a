/*
 * Drives the player hero's battle panel: health text, bar and trailing bar, main-hand and off-hand
 * gear icons, the dots grid, and a bonus cover that fades in and out. Battle events fade the panel
 * in, turn grid moves on and off around the player's decision, and record the selected enemy.
 * HandleInit registers ExecuteAttack with the battle's dots, so merging dots raises the
 * decision-end and skill-activated events. Warrior events update the stats and remove merged dots
 * after spell attacks.
 */
using TMPro;

using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

using Tornelia.Stone;
using Tornelia.Stone.Resources;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;

namespace Questland
{
	public class QLBattleGuiHeroDotsBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
	{
		#region Variables

		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private Image _avatarLocationBackground;
		[SerializeField] private TextMeshProUGUI _healthText;
		[SerializeField] private QLProgressBar _healthBar;
		[SerializeField] private QLProgressBar _healthBarTrial;
		/// <summary>
		/// Duration in seconds of the trailing bar's catch-up tween.
		/// </summary>
		[SerializeField] private float _heathTrailAnimPerSec = 0.7f;
		[SerializeField] private float _healthAnimDelay;
		[SerializeField] private GameObject _selfSelection;
		[SerializeField] private GameObject _aoeSelection;
		[SerializeField] private CanvasGroup _bonusCover;
		[SerializeField] private BattleDotsGridBehaviour _dotsGrid;
		[SerializeField] private RectTransform _mainHandParent;
		[SerializeField] private RectTransform _offHandParent;

		private const string AVATAR_BACKGROUND_TAG = "AvatarBackground";

		private TweenBase _bonusCoverAnimation;
		/// <summary>
		/// Enemy chosen by the last BattleEnemySelected event; it is passed as the target when dots
		/// are merged.
		/// </summary>
		private IWarriorModel _selectedWarrior;

		#endregion

		#region Methods

		protected override void Awake ()
		{
			ListenToEvents(GameEventType.BattleBegin, GameEventType.BattleEnded, GameEventType.BattlePlayerDecisionStart, GameEventType.BattlePlayerDecisionEnd,
				GameEventType.BattleEnemySelected);
			base.Awake ();
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();
			// Grid moves stay off until a player decision starts.
			_dotsGrid.MovesEnabled = false;
			SetupGear ();
		}

		private void SetupGear ()
		{
			BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
			SetupItem (battleInfo.GetEquippedGear (GearItem.EquipSlot.MainHand), _mainHandParent);
			SetupItem (battleInfo.GetEquippedGear (GearItem.EquipSlot.OffHand), _offHandParent);
		}

		private static void SetupItem (GearItem item, RectTransform iconParent)
		{
			// Icon size follows the parent's width, and tapping opens the item popup only when the
			// slot has an item.
			QLItemIcon itemIcon = ResourceLoader.CreateIcon (iconParent);
			itemIcon.Set (new QLItemIcon.Config ()
				{
					Item = item,
					IconSize = (int)iconParent.rect.size.x,
					ColliderEnabled = true,
					ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Level,
					ShowBoost = false,
					ShowPossibleBoostInfo = false,
					OnItemSelected = delegate (long id)
					{
						if (item != null)
						{
							item.ShowPopup();
						}
					}
				});
		}

		protected override void OnDisable ()
		{
			// In Unity `enabled` stays true when the GameObject is deactivated but is false when
			// this component alone is disabled, so tweens are only cleared in the first case.
			if (enabled)
			{
				TweensManager.RemoveAllAnimationsByCreator (this);
				_bonusCoverAnimation = null;
			}
			base.OnDisable ();
		}

		protected override void OnGameEvent (GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleBegin:
					SetupLocationAvatarBackground ();
					Show ();
					break;
				case GameEventType.BattleEnded:
					gameObject.Deactivate ();
					break;
				case GameEventType.BattlePlayerDecisionStart:
					// Moves are enabled only when the parameter has the expected type.
					if (!(gameEvent.Parameter is BattlePlayerDecisionStartEventParam))
					{
						break;
					}
					if (_dotsGrid != null)
					{
						_dotsGrid.MovesEnabled = true;
					}
					break;
				case GameEventType.BattlePlayerDecisionEnd:
					HideSelections ();
					if (_dotsGrid != null)
					{
						_dotsGrid.MovesEnabled = false;
					}
					break;
				case GameEventType.BattleEnemySelected:
					// The parameter is an int id used to look up the warrior.
					_selectedWarrior = GameMaster.World.CurrentBattleInfo.GetWarrior((int)gameEvent.Parameter);
					break;
			}
			base.OnGameEvent (gameEvent);
		}

		private void HideSelections ()
		{
			_selfSelection.Deactivate ();
			_aoeSelection.Deactivate ();
		}

		private void SetupLocationAvatarBackground ()
		{
			// Takes the first object with the tag, copies its sprite into the panel at native
			// size, then hides the scene object. Missing pieces are logged as critical in the
			// editor and as errors elsewhere.
			GameObject[] results = GameObject.FindGameObjectsWithTag (AVATAR_BACKGROUND_TAG);
			if (results == null || results.Length == 0)
			{
				Log.Message (Application.isEditor ? MessageType.Critical : MessageType.Error,
					"no avatar background object in location: ", GameMaster.World.CurrentBattleInfo.Config.LocationType);
				return;
			}

			GameObject location = results [0];
			SpriteRenderer sprite = location.GetComponent<SpriteRenderer> ();
			if (sprite == null)
			{
				Log.Message (Application.isEditor ? MessageType.Critical : MessageType.Error,
					"no sprite render for location avatar background in location: ", GameMaster.World.CurrentBattleInfo.Config.LocationType);
				return;
			}
			_avatarLocationBackground.sprite = sprite.sprite;
			_avatarLocationBackground.SetNativeSize ();
			location.SetActive (false);
		}

		#endregion

		#region Implementation

		private void Show ()
		{
			new TweenCanvasGroupAlpha (_canvasGroup, _canvasGroup.alpha, 1f)
			{
				Time = 0.5f,
				UnscaledTime = true,
				Creator = this
			}.Play ();
		}

		private void UpdateStats (IWarriorModel warrior, int attackID)
		{
			// Example: 450 of 1000 HP gives 0.45 and "45%"; the percentage is rounded up, so 4491
			// of 10000 shows 45.
			_healthBar.Value = (float)warrior.HPCurrent / (float)warrior.InitialStats.HPMax;
			_healthText.text = string.Format ("{0} {1} / {2} ({3}%)",
				Lexicon.GetByTextTag("T_HP"), 
				StringFormatter.StatNumber(warrior.HPCurrent, false), 
				StringFormatter.StatNumber(warrior.InitialStats.HPMax, false), 
				(int)Mathf.Ceil (_healthBar.Value * 100));

			// Near full health both bars snap to 1; otherwise the trail tweens after the delay to
			// the main bar's value.
			if (_healthBar.Value > 0.9999f)
			{
				_healthBar.Value = 1f;
				_healthBarTrial.Value = 1f;
			}
			else
			{
				new TweenProgressBar (_healthBarTrial, _healthBarTrial.Value, _healthBar.Value)
				{
					Delay = _healthAnimDelay,
					Time = _heathTrailAnimPerSec
				}.Play ();
			}

			// Fade-in cancels any running cover tween before starting.
			if (IsBonusSelectionScheduled (attackID) && !_bonusCover.gameObject.activeSelf)
			{
				_bonusCover.alpha = 0.0f;
				_bonusCover.gameObject.Activate ();
				TweensManager.RemoveAnimation (_bonusCoverAnimation);

				_bonusCoverAnimation = new TweenCanvasGroupAlpha (_bonusCover, _bonusCover.alpha, 1.0f)
				{
					Time = 0.5f,
					Creator = this,
					OnFinish = delegate { _bonusCoverAnimation = null; }
				};
				_bonusCoverAnimation.Play ();
			}
			else if (!IsBonusSelectionScheduled (attackID) && _bonusCover.gameObject.activeSelf && _bonusCoverAnimation == null)
			{
				_bonusCoverAnimation = new TweenCanvasGroupAlpha (_bonusCover, _bonusCover.alpha, 0.0f)
				{
					Time = 0.5f,
					Creator = this,
					OnFinish = delegate
					{
						_bonusCoverAnimation = null;
						_bonusCover.gameObject.Deactivate ();
					}
				};
				_bonusCoverAnimation.Play ();
			}
		}

		private bool IsBonusSelectionScheduled (int attackID)
		{
			BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
			return battleInfo != null && battleInfo.HasBonusSelectionScheduled (attackID);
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
			if (e == null)
			{
				return;
			}
			// Attack id 0 is used because no attack triggered this update.
			UpdateStats (e.Warrior, 0);
			AddDotMergeCallbacks ();
		}

		private void AddDotMergeCallbacks ()
		{
			// Overwrites the dots' action and update callback with this panel's handlers.
			BattleDots battleDots = GameMaster.World.CurrentBattleInfo.Dots;
			battleDots.SetAction (ExecuteAttack);
			battleDots.DotsUpdated = DotsUpdated;
		}

		private void DotsUpdated ()
		{
			_dotsGrid.RecreateItems (false);
		}

		/// <summary>
		/// Ends the player decision with the selected enemy as target, then reports which gear slot
		/// was activated and how many dots were merged.
		/// </summary>
		private void ExecuteAttack (int dots, GearItem.EquipSlot slot, int mergedCount)
		{
			GameMaster.Events.Rise (GameEventType.BattlePlayerDecisionEnd, 
				new BattlePlayerDecisionEndEventParam ()
				{
					Warrior = _selectedWarrior,
					DotsMerged = dots
				});

			GameMaster.Events.Rise (GameEventType.BattleSkillActivated,
				new SkillActivatedParam ()
				{
					ActivatedSkillSlot = slot,
					PetDotsCount = mergedCount
				});
		}

		public void HandleAttack (object sender, WarriorEventArgs e)
		{
			if (e.Attack.Type == AttackType.Spell)
			{
				Attack.AttackerInfo attackerInfo = e.Attack.GetAttacker ();
				// Uses the merged count from the attacker info, or 0 when none is given.
				_dotsGrid.RemoveMergedDots (attackerInfo != null && attackerInfo.DotsMerged.HasValue ? attackerInfo.DotsMerged.Value : 0);
			}
			UpdateStats (e.Warrior, e.Attack.ID);
		}

		public void HandlePerformedAttackHit (object sender, WarriorEventArgs e)
		{
			UpdateStats (e.Warrior, e.Attack.ID);
		}

		public void HandleDefense (object sender, WarriorEventArgs e)
		{
			UpdateStats (e.Warrior, e.Attack.ID);
		}

		#endregion
	}
}

/*
 * Drives one battle skill button that shows either the main attack or a spell. It shows an icon by
 * target type, the action point cost, a hero level requirement label and a cooldown fill that
 * tweens toward the remaining fraction. Reset, SetMainAttack and SetSpell all go through Setup,
 * which ends by calling UpdateSpell. UpdateSpell is also public and refreshes cooldown and
 * readiness for a given AP amount. Select raises GUI_AttackSelected, and every button that listens
 * to that event highlights itself only if the selected ID is its own.
 */
using System;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLSpellButtonBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _cooldownText;
		#region Editor fields
		[SerializeField]
		private Image _icon;

		[SerializeField]
		private GameObject _inactive;

		[SerializeField]
		private GameObject _active;

		[SerializeField]
		private Sprite _mainAttack;

		[SerializeField]
		private Sprite _singleAttack;

		[SerializeField]
		private Sprite _healSelf;
		
		[SerializeField]
		private Sprite _aoeAttack;
		
		[SerializeField]
		private TextMeshProUGUI _apRequired;

		[SerializeField]
		private Image _cooldownFill;
		
		[SerializeField]
		private GameObject _attackSingleTargetSkill;
		
		[SerializeField]
		private GameObject _aoeAttackSkill;

		[SerializeField]
		private GameObject _healSkill;

		[SerializeField]
		private GameObject _notReady;

		[SerializeField] private TextMeshProUGUI _levelRequirement;

		[SerializeField] private GameObject[] _apObjects;

		[SerializeField] private Material _normalMaterial;

		[SerializeField] private Material _grayscaleMaterial;
		
		#endregion
		/// <summary>
		/// Both stay null for the main attack and after Reset.
		/// </summary>
		private ISpellModel _spell = null;
		private IWarriorModel _warrior;
		private bool _isMainAttack;
		private bool _isAutoAttack;
		/// <summary>
		/// Attack ID from the last UpdateSpell call; it is used to ask the battle info whether a
		/// bonus selection is scheduled.
		/// </summary>
		private int _currentAttackID;
		
		/// <summary>
		/// Last cooldown that was animated; resetting it to -1 makes the next UpdateSpell restart
		/// the tween, even for a cooldown of 0.
		/// </summary>
		private int _prevCooldown = -1;
		/// <summary>
		/// Set by SetMainAttack and SetSpell, but Setup forces it to false in replays and recreated
		/// battles; Reset leaves it unchanged.
		/// </summary>
		private bool _selectionEnabled = true;
		
		#region Unity events
		protected override void Awake()
		{
			ListenToEvents(
				GameEventType.BattleBegin, 
				GameEventType.GUI_AttackSelected, 
				GameEventType.BattleAutoAttackChanged);
			base.Awake();
		}
		#endregion
		#region Events handler
		/// <summary>Called when game event is received.</summary>
		/// <param name="gameEvent">received <seealso cref="GameEvent"/></param>
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleBegin:
					var bb = gameEvent.Parameter as BattleBeginEventParam;
					// A missing parameter counts as auto-attack off.
					_isAutoAttack = bb != null && bb.IsAutoAttack;
				break;
				
				case GameEventType.GUI_AttackSelected:
				{
					if (!_selectionEnabled)
						break;
						
					var attackSelectedParam = gameEvent.Parameter as GUIAttackSelectedEventParam;
					// A null parameter is treated as ID 0, which only the main attack button
					// claims.
					var attackID = attackSelectedParam == null? 0 : attackSelectedParam.AttackID;
					// Since && binds tighter than ||, a spell button with spell ID 7 highlights
					// for an event with ID 7 only if CanBeSelected is true; every other button
					// shows its inactive state.
					var isSelected =
						(_isMainAttack && attackID == 0) ||
						_spell != null && _spell.Stats.ID == attackID && CanBeSelected();
					
					_active.ChangeActive(isSelected);
					_inactive.ChangeActive(!isSelected);
				}
				break;
				
				case GameEventType.BattleAutoAttackChanged:
					// The parameter is cast directly, so this event must carry a bool.
					_isAutoAttack = (bool)gameEvent.Parameter;
				break;
			}
			
			base.OnGameEvent(gameEvent);
		}
		#endregion
		#region Public methods
		public void Reset()
		{
			_isMainAttack = false;
			Setup(null, null, 0);
		}

		public void SetMainAttack(bool selectionEnabled)
		{
			_isMainAttack = true;
			_selectionEnabled = selectionEnabled;
			Setup(null, null, 0);
		}

		public void SetSpell(IWarriorModel warrior, ISpellModel spell, bool selectionEnabled)
		{
			_isMainAttack = false;
			_selectionEnabled = selectionEnabled;
			Setup(warrior, spell, 0);
		}

		public void Select()
		{
			if (!_selectionEnabled)
				return;
				
			if (!_isAutoAttack && CanBeSelected())
			{
				GameMaster.Events.Rise(
					GameEventType.GUI_AttackSelected,
					new GUIAttackSelectedEventParam
					{
						AttackID = _isMainAttack || _spell == null ? 0 : _spell.Stats.ID,
						Spell = _spell
					});
			}
		}
		#endregion
		private void Setup(
			IWarriorModel warrior,
			ISpellModel spell,
			int attackID)
		{
			var battleInfo = GameMaster.World.CurrentBattleInfo;
			if (battleInfo != null)
			{
				// Replays and recreated battles disable selection, whatever flag was passed in.
				if (battleInfo.IsRecreating || battleInfo.IsReplay)
				{
					_selectionEnabled = false;
				}
			}
			
			// Only an enabled main attack button starts highlighted; spell buttons start inactive
			// until a matching selection event arrives.
			_active.ChangeActive(_selectionEnabled && _isMainAttack);
			_inactive.ChangeActive(!_selectionEnabled || !_isMainAttack);

			_warrior = warrior;
			_spell = spell; 
			_icon.sprite = GetSprite(); 
			_icon.gameObject.Activate();

			_apRequired.text = _isMainAttack || _spell == null
				? string.Empty
				: _spell.Stats.ActionPointsRequired.ToString();

			_healSkill.ChangeActive(!_isMainAttack && _spell != null && _spell.Stats.Target == SpellTargetType.Self);
			_aoeAttackSkill.ChangeActive(!_isMainAttack && _spell != null && _spell.Stats.Target == SpellTargetType.AllEnemies);
			_attackSingleTargetSkill.ChangeActive(!_isMainAttack && _spell != null && _spell.Stats.Target == SpellTargetType.Enemy);
			// skills requirements check
			var spellRequirementsMet = SpellRequirementsMet();
			_levelRequirement.gameObject.ChangeActive(!spellRequirementsMet);
			if (!spellRequirementsMet)
				_levelRequirement.text = Lexicon.GetByTextTag("I_SKILL_REQUIRED_HERO_LEVEL", spell.Stats.LevelRequired);
			// Refreshes using the warrior's AP, or 0 with no warrior, and always with attack ID 0.
			UpdateSpell(_warrior != null ? _warrior.ActionPoints : 0, attackID);
		}

		private bool SpellRequirementsMet()
		{
			// Only warriors with the PlayerAttacker or PlayerCampaign AI are level-gated: a spell
			// needing level 12 with the hero at level 10 fails. Enemies, a missing warrior or a
			// missing spell always pass.
			return _warrior == null ||
			       (_warrior.InitialStats.AI != WarriorAI.PlayerAttacker && _warrior.InitialStats.AI != WarriorAI.PlayerCampaign) ||
			       (_spell == null ||
			        _spell.Stats.LevelRequired <= GameMaster.Hero.Stats.Level);
		}

		#region Private methods
		private Sprite GetSprite()
		{
			if (_isMainAttack)
				return _mainAttack;

			if (_spell == null)
				return null;

			switch (_spell.Stats.Target)
			{
				case SpellTargetType.Enemy: return _singleAttack;
				case SpellTargetType.Self: return _healSelf;
				case SpellTargetType.AllEnemies: return _aoeAttack;
				default: return null;
			}
		}
		#endregion	
		#region Public methods
		/// <summary>
		/// Updates the spell state: cooldown, availability and materials.
		/// </summary>
		/// <param name="heroAp">Hero ap.</param>
		/// <param name="currentAttackID">Current attack ID.</param>
		public void UpdateSpell(int heroAp, int currentAttackID)
		{
			_currentAttackID = currentAttackID;
			// The AP indicators are hidden for the main attack and shown for spell buttons.
			for(int i = 0, imax = _apObjects.Length; i < imax; i++)
				_apObjects[i].ChangeActive(!_isMainAttack);
				
			if (_isMainAttack)
			{
				_cooldownText.text = string.Empty;
				_notReady.Deactivate();
				_icon.material = _normalMaterial;
				return;
			}
			
			var cooldown = CooldownLeft();
			// While a bonus selection is scheduled, the tween stops and the fill shows full; the
			// cooldown text keeps its previous value.
			if (IsBonusSelectionScheduled())
			{
				TweensManager.RemoveAllAnimationsByCreator(this);
				_prevCooldown = -1;
				_cooldownFill.fillAmount = 1f;
			}
			else if (_prevCooldown != cooldown && _spell != null)
			{
				_prevCooldown = cooldown;
				_cooldownText.text = cooldown > 0? cooldown.ToString() : string.Empty;

				TweensManager.RemoveAllAnimationsByCreator(this);

				// Tweens from the current fill to remaining over required cooldown, e.g. 2 of 4
				// turns left gives 0.5, over 0.7 seconds.
				var tween = new TweenImageFill(_cooldownFill, _cooldownFill.fillAmount, (float)cooldown/(float)(_spell as ISpellModel).Stats.CooldownRequired)
				{
					Time = 0.7f,
					Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 3f),
					Creator = this
				};
				tween.Play();
			}

			// A spell is ready only with no cooldown left, enough AP and the level requirement
			// met; an empty spell slot is never ready.
			var ready = (cooldown <= 0) && 
				_spell != null && 
				heroAp >= _spell.Stats.ActionPointsRequired &&
				SpellRequirementsMet();
			
			_notReady.ChangeActive(!ready);
			_icon.material = ready ? _normalMaterial : _grayscaleMaterial;
		}

		private bool IsBonusSelectionScheduled()
		{
			var battleInfo = GameMaster.World.CurrentBattleInfo;
			return battleInfo != null && battleInfo.HasBonusSelectionScheduled(_currentAttackID);
		}
		
		private bool CanBeSelected()
		{
			var notForbidden = _warrior != null && _spell != null &&
				_warrior.CanUseSpell(_spell.Stats.ID) && 
				SpellRequirementsMet();
			// Nothing can be selected, the main attack included, until step 1 of the initial
			// tutorial is completed.
			var isStepCompleted = QLTutorialManager.Instance.IsStepCompleted(TutorialType.Initial, 1);
			var isBonusSelectionScheduled = IsBonusSelectionScheduled();
			// Auto-attack is not checked here; Select checks it, so a selection event can still
			// highlight a button while auto-attack is on.
			return _selectionEnabled && !isBonusSelectionScheduled && (_isMainAttack || notForbidden) && isStepCompleted;
		}
		
		private int CooldownLeft()
		{
			return _spell != null? (_spell as ISpellModel).CooldownLeft : 0;
		}
		#endregion
	}
}

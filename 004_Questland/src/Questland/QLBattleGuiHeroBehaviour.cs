/*
 * Drives the hero panel in battle. Warrior callbacks refresh the health bar and its delayed trail,
 * the health text, the spell buttons, the action points and a bonus-selection cover. Game events
 * fade the panel in when a battle begins and deactivate it when the battle ends. During the
 * player's decision phase, choosing a self or all-enemies spell shows a matching selection
 * overlay. Tapping that overlay raises BattlePlayerDecisionEnd with the hero as the warrior.
 * HandleInit must run before UpdateSelections can find spells, because it is what sets _warrior.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;

namespace Questland
{
    public class QLBattleGuiHeroBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
    {
        const string AVATAR_BACKGROUND_TAG = "AvatarBackground";

        /// <summary>
        /// Used as the tween time of the health trail animation in UpdateStats.
        /// </summary>
        [SerializeField, Range(0.1f, 2.0f)]
        float _heathTrailAnimPerSec = 0.7f;

        [SerializeField] CanvasGroup _canvasGroup;

        [SerializeField] Image _avatarLocationBackground;
        [SerializeField] TextMeshProUGUI _healthText;
        [SerializeField] QLProgressBar _healthBar;		
        /// <summary>
        /// A second bar that lags behind _healthBar. Each update tweens it from its current value
        /// to the new health after _healthAnimDelay.
        /// </summary>
        [SerializeField] QLProgressBar _healthBarTrial;		
        [SerializeField] float _healthAnimDelay;
        [SerializeField] QLSpellButtonBehaviour _mainAttackButton;
        [SerializeField] QLSpellButtonBehaviour[] _spellButtons;
        [SerializeField] TextMeshProUGUI _actionPoints;	

        [SerializeField] GameObject _selfSelection;
        [SerializeField] GameObject _aoeSelection;

        [SerializeField] HorizontalLayoutGroup _passivesGroup;

        [SerializeField] CanvasGroup _bonusCover;

        IWarriorModel _warrior;
        bool _isPlayerDecision;
        /// <summary>
        /// The bonus cover's running fade, or null when none is running. UpdateStats uses it to
        /// decide whether a fade-out may start.
        /// </summary>
        TweenBase _bonusCoverAnimation;

        protected override void Awake()
        {
            ListenToEvents
            (
                GameEventType.BattleBegin,
                GameEventType.BattleEnded,
                GameEventType.GUI_AttackSelected,
                GameEventType.BattlePlayerDecisionStart,
                GameEventType.BattlePlayerDecisionEnd,
                GameEventType.BattleEnemySelected
            );

            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            var battleInfo = GameMaster.World.CurrentBattleInfo;
            if(battleInfo == null)
            {
                _passivesGroup.childAlignment = TextAnchor.UpperCenter;
            } 
            else 
            {
                // Boss challenges align the passives row top-left. Every other mode, and the case
                // with no current battle, aligns it top-center.
                var type = battleInfo.Config.Mode;
                switch(type)
                {
                    case BattleModeType.BossChallenge:
                    _passivesGroup.childAlignment = TextAnchor.UpperLeft;
                    break;
                    
                    default:
                    _passivesGroup.childAlignment = TextAnchor.UpperCenter;
                    break;
                }
            }
        }

        protected override void OnDisable()
        {
            if (enabled)
            {
                // Drops this component's tweens and forgets the cover fade. Without the reset, a
                // removed fade whose OnFinish never ran would block every later fade-out.
                TweensManager.RemoveAllAnimationsByCreator(this);
                _bonusCoverAnimation = null;
            }
            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleBegin:
                    SetupLocationAvatarBackground();
                    Show();
                    break;

                case GameEventType.BattleEnded:
                    gameObject.Deactivate();
                    break;

                case GameEventType.BattlePlayerDecisionStart:
                    _isPlayerDecision = true;
                    var paramStart = gameEvent.Parameter as BattlePlayerDecisionStartEventParam;
                    // With no parameter, the overlays keep their current state.
                    if (paramStart == null) break;

                    UpdateSelections(paramStart.AttackIDSelected);
                    break;

                case GameEventType.BattlePlayerDecisionEnd:
                    _isPlayerDecision = false;
                    HideSelections();
                    break;

                case GameEventType.GUI_AttackSelected:
                    var paramEnd = gameEvent.Parameter as GUIAttackSelectedEventParam;
                    // A missing parameter becomes attack ID 0, which UpdateSelections treats as no
                    // selection and so just hides both overlays.
                    var attackID = paramEnd != null ? paramEnd.AttackID : 0;
                    UpdateSelections(attackID);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        void UpdateSelections(int attackID)
        {
            // Both overlays are hidden first, so at most one is visible after any update, and none
            // is visible outside the decision phase or for IDs of 0 or below.
            HideSelections();
            if (!_isPlayerDecision || attackID <= 0 || _warrior == null) return;

            var spell = _warrior.GetSpell(attackID);
            if (spell == null) return;

            // Only self and all-enemies spells get an overlay. Single-target spells rely on the
            // enemy tap markers instead.
            switch (spell.Stats.Target)
            {
                case SpellTargetType.Self:
                    _selfSelection.Activate();
                    break;

                case SpellTargetType.AllEnemies:
                    _aoeSelection.Activate();
                    break;
            }
        }

        void HideSelections()
        {
            _selfSelection.Deactivate();
            _aoeSelection.Deactivate();
        }

        void SetupLocationAvatarBackground() 
        {
            // Only the first tagged object is used. A missing object or sprite renderer is logged
            // as an error in the editor and as a warning in builds, and the avatar background is
            // left unchanged.
            var objects = GameObject.FindGameObjectsWithTag(AVATAR_BACKGROUND_TAG);
            if(objects == null || objects.Length == 0)
            {
                Log.Message(Application.isEditor ? MessageType.Error : MessageType.Warning, "no avatar background object in location: ", GameMaster.World.CurrentBattleInfo.Config.LocationType);
                return;
            }

            var bgObject = objects[0];
            var spriteRenderer = bgObject.GetComponent<SpriteRenderer>();
            if(spriteRenderer == null)
            {
                Log.Message(Application.isEditor ? MessageType.Error : MessageType.Warning, "no sprite render for location avatar background in location: ", GameMaster.World.CurrentBattleInfo.Config.LocationType);
                return;
            }

            _avatarLocationBackground.sprite = spriteRenderer.sprite;
            _avatarLocationBackground.SetNativeSize();
            // The world object is hidden after its sprite is copied to the UI image, so the
            // background appears only inside the avatar frame.
            bgObject.SetActive(false);
        }

        void Show()
        {
            // Fades from the current alpha to 1 over 0.5 seconds in unscaled time.
            var animation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 1) { Time = 0.5f, UnscaledTime = true, Creator = this };
            animation.Play();
        }

        void UpdateStats(IWarriorModel warrior, int attackID)
        {
            _healthBar.Value = (float)warrior.HPCurrent / (float)warrior.InitialStats.HPMax;
            // The percentage is rounded up. For example, 1 HP of 300 gives 0.0033, and Ceil(0.33)
            // shows 1%, so a living hero never reads 0%.
            _healthText.text = $"{Lexicon.GetByTextTag("T_HP")} {StringFormatter.StatNumber(warrior.HPCurrent)} / {StringFormatter.StatNumber(warrior.InitialStats.HPMax)} ({(int)Mathf.Ceil(_healthBar.Value * 100)}%)";

            // At full health, both bars snap to 1 with no trail. The 0.9999 threshold absorbs
            // float rounding of HPCurrent divided by HPMax.
            if(_healthBar.Value > 0.9999f) 
            {
                _healthBar.Value = 1;					
                _healthBarTrial.Value = 1;					
            }
            else
            {
                var animation = new TweenProgressBar(_healthBarTrial, _healthBarTrial.Value, _healthBar.Value) { Delay = _healthAnimDelay, Time = _heathTrailAnimPerSec };
                animation.Play();
            }

            for (int i = 0; i < _spellButtons.Length; i++)
            {
                _spellButtons[i].UpdateSpell(warrior.ActionPoints, attackID);
            }
            // Every spell button and the main attack button get the same action points and attack
            // ID, and each works out its own state from them.
            _mainAttackButton.UpdateSpell(warrior.ActionPoints, attackID);

            _actionPoints.text = warrior.ActionPoints.ToString();
            
            // When a bonus selection is scheduled and the cover is hidden, the cover starts at
            // alpha 0 and fades in. Any running fade is removed first, so a fade-out that is still
            // running cannot deactivate the cover after it finishes.
            if (IsBonusSelectionScheduled(attackID) && !_bonusCover.gameObject.activeSelf)
            {
                _bonusCover.alpha = 0.0f;
                _bonusCover.gameObject.Activate();

                TweensManager.RemoveAnimation(_bonusCoverAnimation);

                _bonusCoverAnimation = new TweenCanvasGroupAlpha(_bonusCover, _bonusCover.alpha, 1) 
                { 
                    Time = 0.5f,
                     Creator = this,
                    OnFinish = () => 
                    {
                        _bonusCoverAnimation = null;
                    }
                };
                _bonusCoverAnimation.Play();
            }
            else if (!IsBonusSelectionScheduled(attackID) && _bonusCover.gameObject.activeSelf && _bonusCoverAnimation == null)
            {
                // Fades out only when no fade is running, so a fade-in that is still running is
                // not cut short. The cover is deactivated only after the fade finishes.
                _bonusCoverAnimation = new TweenCanvasGroupAlpha(_bonusCover, _bonusCover.alpha, 0) 
                { 
                    Time = 0.5f,
                    Creator = this,
                    OnFinish = () => 
                    {
                        _bonusCoverAnimation = null;
                        _bonusCover.gameObject.Deactivate();
                    }
                };
                _bonusCoverAnimation.Play();
            }
        }

        bool IsBonusSelectionScheduled(int attackID)
        {
            var battleInfo = GameMaster.World.CurrentBattleInfo;
            // With no current battle, no bonus is treated as scheduled.
            return battleInfo != null && battleInfo.HasBonusSelectionScheduled(attackID);
        }

        /// <summary>
        /// Same as AOESelected: both end the decision with the hero as the warrior, and the meaning
        /// of the choice comes from the attack already selected.
        /// </summary>
        public void AvaterSelected()
        {
            HideSelections();
            GameMaster.Events.Rise(GameEventType.BattlePlayerDecisionEnd, new BattlePlayerDecisionEndEventParam { Warrior = _warrior });
        }

        public void AOESelected()
        {
            HideSelections();
            GameMaster.Events.Rise(GameEventType.BattlePlayerDecisionEnd, new BattlePlayerDecisionEndEventParam { Warrior = _warrior });
        }

        #region IWarriorListenerView
        public void Clear()
        {
			// Spell buttons are reset here, but the main attack button is not touched.
			_warrior = null;
            for (int i = 0; i < _spellButtons.Length; i++)
            {
				_spellButtons[i].Reset();
            }
        }

        public void HandleInit(object sender, WarriorEventArgs e)
        {
            // A null argument leaves the previous warrior and buttons in place.
            if (e == null)
                return;

            _warrior = e.Warrior;
            UpdateStats(e.Warrior, 0);
            var spells = e.Warrior.GetAllSpells();

            _mainAttackButton.SetMainAttack(true);
            for (int i = 0; i < _spellButtons.Length; i++)
            {
                // Buttons are filled in order from GetAllSpells, and buttons past the spell count
                // get null. For example, 3 spells on 4 buttons leaves the fourth empty.
                _spellButtons[i].SetSpell(e.Warrior, i < spells.Length ? spells[i] : null, true);
            }
        }

        /// <summary>
        /// All three combat callbacks refresh the panel with the attack's ID, so bonus and button
        /// states follow the current attack.
        /// </summary>
        public void HandleAttack(object sender, WarriorEventArgs e) { UpdateStats(e.Warrior, e.Attack.ID); }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e) { UpdateStats(e.Warrior, e.Attack.ID); }

        public void HandleDefense(object sender, WarriorEventArgs e) { UpdateStats(e.Warrior, e.Attack.ID); }
        #endregion
    }
}

/*
 * Floating enemy panel that follows one enemy warrior on screen and shows its name, health, turns
 * until attack, cooldown, level, spell cooldown and resistances. The warrior callbacks (init,
 * attack, attack hit, defense) all lead to SetupStats, which redraws the panel from the warrior
 * model and fades it out when the warrior has died. Game events fade the panel in or out, supply
 * the camera used for positioning, and darken or restore its graphics when a set of enemies is
 * highlighted. Each frame Update projects the warrior's HP bar anchor through that camera to
 * canvas space. Many branches depend on the TestDots gameplay setting, which changes the health
 * text format, turns off the cooldown bar animation and lets a revived warrior fade back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// Implements IWarriorListenerView, receiving the warrior model in HandleInit and updates
    /// through the other Handle methods.
    /// </summary>
    public class QLBattleGuiEnemyBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private TextMeshProUGUI _healthText;
        [SerializeField] private QLProgressBar _healthBar;
        /// <summary>
        /// Trail bar that follows the main health bar after a delay.
        /// </summary>
        [SerializeField] private QLProgressBar _healthBarTrial;
        [SerializeField] private float _healthAnimDelay;
        /// <summary>
        /// Used as the duration in seconds of the trail bar tween.
        /// </summary>
        [SerializeField] private float _heathTrailAnimPerSec = 0.7f;
        [SerializeField] private TextMeshProUGUI _turnsToAttack;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private QLProgressBar _cooldownBar;
        [SerializeField] private GameObject _attackIcon;
        [SerializeField] private Transform[] _cooldownObjects;
        [SerializeField] private TutorialElementBehaviour _tutorialElement;
        [SerializeField] private GameObject _activeBackground;
        [SerializeField] private GameObject _inactiveBackground;
        [SerializeField] private QLBattleGuiEnemySkillColdownsBehaviour _cooldownsBehaviour;
        [SerializeField] private TextMeshProUGUI _enemyLevel;
        [SerializeField] private GameObject _attackResistance;
        [SerializeField] private GameObject _magicResistance;

        /// <summary>
        /// Turns value of the last cooldown animation; it starts at -1 so the first update animates
        /// the cooldown bar unless turns is also -1.
        /// </summary>
        private int _prevCooldown = -1;
        private IWarriorModel _warrior;
        /// <summary>
        /// Set by NewBattleEnemyCamera; until then UpdatePosition does nothing.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// Marks that the panel was hidden because the warrior died, so a later update can show it
        /// again if the warrior is alive.
        /// </summary>
        private bool _wasDead;

        /// <summary>
        /// Original colors of graphics that were darkened; a graphic is in here only while
        /// darkened.
        /// </summary>
        private readonly Dictionary<MaskableGraphic, Color> _modiefedColors = new Dictionary<MaskableGraphic, Color>();

        #region Base events
        
        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.ShowWarriorInfo,
                GameEventType.BattleEnded,
                GameEventType.NewBattleEnemyCamera,
                GameEventType.BattleEnemySelected,
                GameEventType.ShowSelectedEnemies,
                GameEventType.UndarkenEnemies
            );

            base.Awake();
        }

        protected override void OnDisable()
        {
            // Cleanup runs only while the enabled flag is still true, which in Unity means the
            // GameObject is being deactivated rather than this component disabled.
            if (enabled)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);

                // Also cancels delayed jobs this component scheduled.
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            }

            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleEnded:
                    Hide();
                    break;
                case GameEventType.ShowWarriorInfo:
                    int id = (int) gameEvent.Parameter;
                    // The warrior is null until HandleInit runs, so info requests before that are
                    // ignored.
                    if (_warrior != null && id == _warrior.InitialStats.ID)
                    {
                        Show();
                    }

                    break;
                case GameEventType.NewBattleEnemyCamera:
                    _camera = gameEvent.Parameter as Camera;
                    break;
                case GameEventType.BattleEnemySelected:
                    // Uses return rather than break, so with TestDots off base.OnGameEvent is not
                    // called for this event.
                    if (!GameplaySettings.TestDots.Get())
                    {
                        return;
                    }

                    UpdatePetUIBackground((int) gameEvent.Parameter);

                    break;
                case GameEventType.ShowSelectedEnemies:
                    SelectedEnemiesParam p = gameEvent.Parameter as SelectedEnemiesParam;
                    // Enemies listed in the parameter get their original colors back; every other
                    // panel, including when the parameter or its list is null, is darkened.
                    if (p != null && p.EnemyIDs != null && p.EnemyIDs.Contains(_warrior.InitialStats.ID))
                    {
                        ResetOriginalColors();
                    }
                    else
                    {
                        CacheAndModifyColors();
                    }
                    
                    break;
                case GameEventType.UndarkenEnemies:
                    ResetOriginalColors();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        #endregion

        #region Colors

        /// <summary>
        /// Halves red, green and blue of every child graphic, inactive ones included, keeping
        /// alpha: (0.8, 0.6, 0.4, 1) becomes (0.4, 0.3, 0.2, 1). Graphics already cached are
        /// skipped, so repeated calls do not darken further.
        /// </summary>
        private void CacheAndModifyColors()
        {
            MaskableGraphic[] graphics = GetComponentsInChildren<MaskableGraphic>(true);

            foreach (MaskableGraphic maskableGraphic in graphics)
            {
                if (!_modiefedColors.ContainsKey(maskableGraphic))
                {
                    _modiefedColors[maskableGraphic] = maskableGraphic.color;
                    maskableGraphic.color = new Color(maskableGraphic.color.r * 0.5f, maskableGraphic.color.g * 0.5f, maskableGraphic.color.b * 0.5f, maskableGraphic.color.a);
                }
            }
        }

        private void ResetOriginalColors()
        {
            // Writes the cached colors back, then empties the cache so the next darkening stores
            // fresh originals.
            foreach (var each in _modiefedColors.Each())
            {
                each.Key.color = each.Value;
            }
            
            _modiefedColors.Clear();
        }
        
        #endregion

        private void Show()
        {
            // Fades in over 0.5 s starting from the current alpha, so interrupting a running fade
            // does not jump.
            new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 1f)
            {
                Time = 0.5f,
                UnscaledTime = true,
                Creator = this
            }.Play();
        }
        
        private void Hide()
        {
            new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 0f)
            {
                Time = 0.5f,
                UnscaledTime = true,
                Creator = this,
                OnFinish = () =>
                {
                    // Outside TestDots the panel is deactivated once fully transparent; in
                    // TestDots it stays active at alpha 0 so it can fade back in if the warrior
                    // revives.
                    if (!GameplaySettings.TestDots.Get())
                    {
                        gameObject.Deactivate();
                    }
                }
            }.Play();
        }

        /// <summary>
        /// Redraws the whole panel from the warrior model; checkAlive decides whether a dead
        /// warrior makes the panel fade out.
        /// </summary>
        private void SetupStats(IWarriorModel warrior, bool checkAlive)
        {
            _name.text = warrior.InitialStats.Name;

            if (_tutorialElement != null)
            {
                _tutorialElement.UserData = warrior.InitialStats.ID;
            }

            // WaitTimeLeft minus one; 0 means the warrior attacks next, shown as empty text with
            // the attack icon active.
            int turns = warrior.WaitTimeLeft - 1;
            if (_turnsToAttack != null)
            {
                _turnsToAttack.text = turns == 0 ? string.Empty : turns.ToString();
            }

            if (_attackIcon != null)
            {
                _attackIcon.ChangeActive(turns == 0);
            }

            // In EventBoss mode current health is clamped to 0..HPMax and HPInitial is the
            // maximum, in other modes current health is only kept at or above 0. Example in
            // EventBoss with HPCurrent 1200, HPMax 1000 and HPInitial 5000: the text reads 1000 /
            // 5000 and the bar 0.2.
            long hpCurrent = (GameMaster.World.CurrentBattleInfo.Config.Mode == BattleModeType.EventBoss 
                ? Math.Min(Math.Max(0, warrior.HPCurrent), warrior.InitialStats.HPMax) 
                : Math.Max(0, warrior.HPCurrent));

            long hpMax = GameMaster.World.CurrentBattleInfo.Config.Mode == BattleModeType.EventBoss
                    ? warrior.InitialStats.HPInitial
                    : warrior.InitialStats.HPMax;

            if (GameplaySettings.TestDots.Get())
            {
                // Mob bosses hide their health; in TestDots only the current value is shown.
                _healthText.text = warrior.InitialStats.AI == WarriorAI.MobBoss
                    ? "???"
                    : StringFormatter.StatNumber(hpCurrent);
            }
            else
            {
                _healthText.text = warrior.InitialStats.AI == WarriorAI.MobBoss
                    ? "???/???"
                    : StringFormatter.StatNumber(hpCurrent) + " / " + StringFormatter.StatNumber(hpMax);
            }

            // Bar fraction, for example 250 of 1000 gives 0.25.
            _healthBar.Value = hpCurrent / (float) hpMax;

            // Near-full health snaps to exactly 1 and leaves the trail alone; otherwise the trail
            // bar tweens from its own value to the new one after _healthAnimDelay, leaving a strip
            // that shows the health just lost.
            if (_healthBar.Value > 0.9999f)
            {
                _healthBar.Value = 1f;
            }
            else
            {
                new TweenProgressBar(_healthBarTrial, _healthBarTrial.Value, _healthBar.Value)
                {
                    Delay = _healthAnimDelay,
                    Time =  _heathTrailAnimPerSec
                }.Play();
            }

            // Animates only when turns changed since the last animation, and never in TestDots.
            if (_cooldownBar != null && _prevCooldown != turns && !GameplaySettings.TestDots.Get())
            {
                _prevCooldown = turns;

                // Share of the wait that has passed, scaled so one turn left fills the bar: with
                // Wait 4, WaitTimeLeft 4 gives 0, 2 gives 2/3 and 1 gives 1. Wait 1 is handled
                // separately to avoid dividing by zero.
                float to = warrior.InitialStats.Wait == 1
                    ? 1
                    : (warrior.InitialStats.Wait - warrior.WaitTimeLeft) /
                      (float) (warrior.InitialStats.Wait - 1);

                new TweenProgressBar(_cooldownBar, _cooldownBar.Value, to)
                {
                    Time = 0.3f
                }.Play();

                // Each cooldown object pops from double size back to normal over 0.2 s.
                for (int i = 0, sz = _cooldownObjects.Length; i < sz; i++)
                {
                    new TweenScale(_cooldownObjects[i], Vector3.one * 2f, Vector3.one)
                    {
                        Time = 0.2f,
                        Creator = this
                    }.Play();
                }
            }

            SetupEnemyLevel(warrior);

            SetupCooldowns(warrior);

            if (GameplaySettings.TestDots.Get())
            {
                // Shows the melee or magic resistance icon matching the warrior's immunity.
                _attackResistance.ChangeActive(warrior.InitialStats.Immunity == Warrior.Immunity.Melee);
                _magicResistance.ChangeActive(warrior.InitialStats.Immunity == Warrior.Immunity.Magic);

                // A warrior hidden after death and now alive again fades back in.
                if (_wasDead && warrior.IsAlive)
                {
                    _wasDead = false;

                    Show();
                }
            }

            // HandleDefense always passes true; the other handlers pass it only in TestDots.
            if (checkAlive && !warrior.IsAlive)
            {
                _wasDead = true;

                Hide();
            }
        }

        private void SetupEnemyLevel(IWarriorModel warrior)
        {
            if (_enemyLevel == null)
            {
                return;
            }

            if (warrior == null)
            {
                _enemyLevel.text = string.Empty;
                return;
            }

            _enemyLevel.text = warrior.Level.ToString();
        }

        /// <summary>
        /// Searches levels 0 to 9, asking with argument 1 before 0 at each level, and stops at the
        /// first positive spell ID. If none is found, spell ID 0 is passed with level 9.
        /// </summary>
        private void SetupCooldowns(IWarriorModel warrior)
        {
            if (_cooldownsBehaviour == null)
            {
                return;
            }

            int spellID = 0;
            int spellLevel = 0;

            for (int slotIndex = 0; slotIndex < 10; ++slotIndex)
            {
                spellLevel = slotIndex;

                spellID = QLBattleGuiAttackOrderBehaviour.GetCastedSpellID(warrior, 1, spellLevel);

                if (spellID > 0)
                {
                    break;
                }

                spellID = QLBattleGuiAttackOrderBehaviour.GetCastedSpellID(warrior, 0, spellLevel);

                if (spellID > 0)
                {
                    break;
                }
            }
            _cooldownsBehaviour.SetSingleSpell(spellID, spellLevel);
        }

        private void UpdatePetUIBackground(int warriorID)
        {
            // This panel counts as selected only when its warrior's ID matches the event's ID.
            bool isActive = _warrior != null && _warrior.InitialStats.ID == warriorID;

            if (_activeBackground != null)
            {
                _activeBackground.ChangeActive(isActive);
            }

            if (_inactiveBackground != null)
            {
                _inactiveBackground.ChangeActive(!isActive);
            }
        }

        protected void Update()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // A fully transparent panel stops following its warrior, as does one without a
            // warrior, camera or custom data.
            if (_warrior == null || _canvasGroup.alpha.AlmostEquals(0, float.Epsilon) || _camera == null)
            {
                return;
            }

            WarriorCustomData customData = _warrior.CustomData as WarriorCustomData;
            if (customData == null)
            {
                return;
            }

            // Moves the panel to the canvas point over the warrior's HP bar anchor as seen by the
            // enemy camera.
            transform.position = QLUIUtils.WorldToCanvas(_camera, customData.HPBarPosition());
        }

        public void Clear()
        {
            
        }

        /// <summary>
        /// Stores the warrior that UpdatePosition, the ID checks and the color events use, then
        /// draws the panel for the first time.
        /// </summary>
        public virtual void HandleInit(object sender, WarriorEventArgs e)
        {
            _warrior = e.Warrior;

            SetupStats(e.Warrior, GameplaySettings.TestDots.Get());
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
            SetupStats(e.Warrior, GameplaySettings.TestDots.Get());
        }

        public virtual void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            SetupStats(e.Warrior, GameplaySettings.TestDots.Get());
        }

        /// <summary>
        /// Defense always checks for death, so a warrior killed by a hit fades out here.
        /// </summary>
        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            SetupStats(e.Warrior, true);
        }
    }
}

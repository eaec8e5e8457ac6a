/*
 * Drives the hero's battle camera through an Animator and forwards battle results back to
 * listeners. Battle handlers (HandleAttack, HandleDefense, HandlePerformedAttackHit) pick animator
 * triggers and raise OnAttackHit, OnAttackFinished or OnDefenseFinished, either immediately, from
 * HeroHitEnemy, or after delayed jobs. Game events switch the camera to walking, run a boss
 * presentation, fade a darkening sprite, or make the camera follow a spell transform. LateUpdate
 * applies the follow position, then blends rotation toward the boss look target and back.
 * HandleInit stores this GameObject in the warrior's CustomData, and SetupBossAnimation later
 * reads it back from the boss warrior.
 */
using Tornelia.Questland.MVC;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;

namespace Questland
{
    public class HeroCameraBehaviour : ExtendedMonoBehaviour, IWarriorActionView
    {
        /// <summary>
        /// Each event starts with an empty handler, and Clear restores one, so Invoke is never
        /// called on a null delegate.
        /// </summary>
        public event System.EventHandler<Tornelia.Questland.MVC.WarriorEventArgs> OnAttackHit = (sender, args) => { };
        public event System.EventHandler<Tornelia.Questland.MVC.WarriorEventArgs> OnAttackFinished = (sender, args) => { };
        public event System.EventHandler<Tornelia.Questland.MVC.WarriorEventArgs> OnDefenseFinished = (sender, args) => { };

        [SerializeField] float _lookAtTime = 1f;

        [SerializeField] SpriteRenderer _darkenCamera;

        /// <summary>
        /// Serialized in the 0-100 range but not read anywhere in this class.
        /// </summary>
        [SerializeField, RangeAttribute(0, 100)] int _lowHealthPercentage;

        Animator _animator;
        WarriorEventArgs _eventArgs;

        const string HERO_ATTACK = "attack";
        const string HERO_CRIT_ATTACK = "crit_attack";

        const string ENEMY_ATTACK = "get_hit";
        const string ENEMY_CRIT_ATTACK = "crit_get_hit";

        const string IDLE = "idle";
        const string WALKING = "walking";
        const string DEFENSE = "defense";

        const string SKILL = "skill";
        const string SKILL_AOE = "skill_aoe";
        const string BOSS_PRESENTATION = "boss_presentation";

        const string HERO_DIED = "death";
        const string HERO_LOW_HEALTH = "low_health";

        const string IDLE_NORMAL_STATE = "idle_normal";

        bool _animateToLook = true;
        Transform _lookTarget;
        Vector3 _originalRotation;
        float _timer;
        bool _darkened;
        TweenBase _darkenAnimation;
        TweenEasing _lookAtEasing;
        Transform _spellFollower;
        /// <summary>
        /// Once set by AnimateDeathOrExecuteAction, nothing in this class clears it, so the death
        /// trigger fires at most once per instance.
        /// </summary>
        bool _alreadyDead;
        /// <summary>
        /// The last accepted full position of the look target, not only its Y.
        /// </summary>
        Vector3 _lastLookTargetPosition;

        protected override void Awake()
        {
            ListenToEvents(new[] {
                GameEventType.BattleMoveToNextEnemy,
                GameEventType.BossPresentation,
                GameEventType.DarkenLocation,
                GameEventType.UndarkenLocation,
                GameEventType.BattleSpellCustomCameraAnimation
            });

            base.Awake();

            _animator = GetComponent<Animator>();
            _lookAtEasing = TweenEasing.CreateSimple(EasingType.EaseOut, 3);
        }

        protected override void OnEnable()
        {
            // When boss camera animation is off for event boss battles, the animator jumps
            // straight to the normal idle state.
            if (!GameMaster.Flags.EventBossCameraAnimationEnabled && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.EventBossBattle)
            {
                _animator.Play(IDLE_NORMAL_STATE);
            }

            base.OnEnable();
        }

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
                case GameEventType.BattleMoveToNextEnemy:
                    _animator.SetTrigger(WALKING);
                    UndarkenLocation();
                    break;
                case GameEventType.BossPresentation:

                    // When the presentation cannot be set up, it is reported as finished right
                    // away, so BossPresentationFinished is still raised.
                    if (!SetupBossAnimation(gameEvent.Parameter as IWarriorModel))
                    {
                        FinishedBossPresentation();
                    }
                    break;
                case GameEventType.DarkenLocation:
                    Color color = (Color)gameEvent.Parameter;
                    DarkenLocation(color);
                    break;
                case GameEventType.UndarkenLocation:
                    UndarkenLocation();
                    break;
                case GameEventType.BattleSpellCustomCameraAnimation:
                    Transform camFollower = gameEvent.Parameter as Transform;
                    // A null parameter ends spell following. A transform starts it, clears any
                    // pending skill triggers and forces layer 1 to idle so a queued skill
                    // animation does not play over the custom camera path.
                    if (camFollower != null)
                    {
                        _spellFollower = camFollower;
                        _animator.ResetTrigger(SKILL);
                        _animator.ResetTrigger(SKILL_AOE);

                        _animator.Play(IDLE, 1);
                    }
                    else
                    {
                        _spellFollower = null;
                    }
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Returns false, and changes nothing, when any of these is missing: a non-boss-challenge
        /// screen, WarriorCustomData from HandleInit, a SpineEnemyBehaviour with a presentation
        /// point, or a FaceCameraBehaviour. On success, it stores the starting rotation and look
        /// target that LateUpdate blends between.
        /// </summary>
        bool SetupBossAnimation(IWarriorModel warrior)
        {
            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BossChallengeBattle)
            {
                return false;
            }

            WarriorCustomData warriorCustomData = warrior.CustomData as WarriorCustomData;
            if (warriorCustomData == null)
            {
                return false;
            }
            SpineEnemyBehaviour spineEnemyBehaviour = warriorCustomData.GameObject.GetComponentInChildren<SpineEnemyBehaviour>();
            if (spineEnemyBehaviour == null || spineEnemyBehaviour.PresentationPoint == null)
            {
                return false;
            }

            FaceCameraBehaviour faceCamera = warriorCustomData.GameObject.GetComponentInParent<FaceCameraBehaviour>();
            if (faceCamera == null)
            {
                return false;
            }

            Audio.PlayBattleBossMusic();

            // The enemy's face-camera component is turned off so it does not reorient the boss
            // while the camera looks at it.
            faceCamera.enabled = false;

            _lookTarget = spineEnemyBehaviour.PresentationPoint;
            _originalRotation = transform.localEulerAngles;
            _animator.SetTrigger(BOSS_PRESENTATION);
            _timer = 0;
            _animateToLook = true;
            _lastLookTargetPosition = _lookTarget.position;

            return true;
        }

        void DarkenLocation(Color color)
        {
            // The _darkened flag makes repeated darken requests no-ops until an undarken happens.
            if (_darkened)
            {
                return;
            }

            _darkened = true;

            _darkenCamera.color = color;
            _darkenCamera.gameObject.SetActive(true);

            // Stops any fade still running, for example a half-finished undarken, so two tweens
            // never drive the same sprite alpha.
            TweensManager.RemoveAnimation(_darkenAnimation);

            _darkenAnimation = new TweenSpriteAlpha(_darkenCamera, 0, color.a)
            {
                Time = 0.5f,
                Creator = this
            };
            _darkenAnimation.Play();
        }

        void UndarkenLocation()
        {
            if (!_darkened)
            {
                return;
            }

            _darkened = false;

            TweensManager.RemoveAnimation(_darkenAnimation);

            // Fades from the current alpha rather than the target, so an interrupted darken fades
            // out smoothly. The sprite is deactivated only when the fade finishes.
            _darkenAnimation = new TweenSpriteAlpha(_darkenCamera, _darkenCamera.color.a, 0)
            {
                Time = 0.5f,
                Creator = this,
                OnFinish = () => { _darkenCamera.gameObject.SetActive(false); }
            };
            _darkenAnimation.Play();
        }

        public void StopWalking()
        {
            _animator.SetTrigger(IDLE);
        }

        /// <summary>
        /// Starts the return leg: the timer resets, and LateUpdate now blends from the look-at
        /// rotation back to _originalRotation.
        /// </summary>
        public void FinishedBossPresentation()
        {
            GameMaster.Events.Rise(GameEventType.BossPresentationFinished);
            _timer = 0;
            _animateToLook = false;
        }

        protected void LateUpdate()
        {
            if (_spellFollower != null)
            {
                // A follower that is active itself but inside an inactive parent is kept but not
                // copied. A self-deactivated follower is dropped.
                if (!_spellFollower.gameObject.activeSelf)
                {
                    _spellFollower = null;
                }
                else if (_spellFollower.gameObject.activeInHierarchy)
                {
                    // The camera's local position copies the follower's local position every frame.
                    transform.localPosition = _spellFollower.localPosition;
                }
            }

            if (_lookTarget == null)
            {
                return;
            }

            Vector3 lookTargetPosition = _lookTarget.position;
            // Jumps larger than 0.01 units in one step are ignored and the last accepted position
            // is kept. Only small movements are tracked, so a target that teleports stays frozen
            // until it comes back near the old spot.
            if (Mathf.Abs(Vector3.Distance(lookTargetPosition, _lastLookTargetPosition)) > 0.01f)
            {
                lookTargetPosition = _lastLookTargetPosition;
            }
            else
            {
                _lastLookTargetPosition = lookTargetPosition;
            }

            // The current roll is kept so that LookAt and the blend change only pitch and yaw.
            float lockZ = transform.localEulerAngles.z;

            // LookAt is used only to compute the target angles, which are read back and then
            // overwritten by the blend below.
            transform.LookAt(lookTargetPosition);

            Vector3 eAngle1 = _animateToLook ? _originalRotation : transform.localEulerAngles;
            Vector3 eAngle2 = _animateToLook ? transform.localEulerAngles : _originalRotation;

            _timer += Time.deltaTime;
            // For example, with _lookAtTime 1 and 0.5 elapsed, t is 0.5 before easing. t is capped
            // at 1, so the camera holds the end rotation after the time has passed.
            float t = Mathf.Min(1.0f, _timer / _lookAtTime);
            float t2 = _lookAtEasing.EasedValue(t);

            Vector3 newValue = new Vector3(
                Mathf.LerpAngle(eAngle1.x, eAngle2.x, t2),
                Mathf.LerpAngle(eAngle1.y, eAngle2.y, t2),
                lockZ);

            transform.localEulerAngles = newValue;

            // Clearing the target only after the return leg ends leaves the camera resting at its
            // original rotation.
            if (_timer > _lookAtTime && !_animateToLook)
            {
                _lookTarget = null;
            }
        }

        public void HeroHitEnemy()
        {
            // Only a stored melee attack triggers the events here, and both hit and finished fire
            // together.
            if (_eventArgs == null || _eventArgs.Attack.Type != AttackType.Melee)
            {
                return;
            }

            OnAttackHit.Invoke(this, _eventArgs);
            OnAttackFinished.Invoke(this, _eventArgs);
        }

        public void Clear()
        {
            OnAttackHit = (sender, args) => { };
            OnAttackFinished = (sender, args) => { };
            OnDefenseFinished = (sender, args) => { };
        }

        public void HandleInit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            e.Warrior.CustomData = new WarriorCustomData
            {
                GameObject = gameObject
            };
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
            // Stored before validation, so HeroHitEnemy always sees the latest arguments, even
            // invalid ones.
            _eventArgs = e;

            if (e == null || e.Attack == null || e.Warrior == null)
            {
                return;
            }

            IAttackModel attack = e.Attack;
            var allDefenders = attack.GetAllDefenders();

            switch (attack.Type)
            {
                case AttackType.Melee:
                    bool critical = false;
                    // A single critical defender is enough to switch to the critical attack
                    // animation.
                    if (allDefenders != null)
                    {
                        for (int i = 0; i < allDefenders.Count; i++)
                        {
                            if (allDefenders[i].IsCritical)
                            {
                                critical = true;
                            }
                        }
                    }

                    _animator.SetTrigger(critical ? HERO_CRIT_ATTACK : HERO_ATTACK);
                    break;

                case AttackType.Spell:
                    AttackerInfo attacker = attack.GetAttacker();
                    if (attacker == null)
                    {
                        return;
                    }
                    // With the TestDots setting on, spell attacks play no animation and raise no
                    // event here.
                    if (GameplaySettings.TestDots.Get())
                    {
                        return;
                    }
                    var spell = e.Warrior.GetSpell(attacker.UsedAttackID);
                    if (spell == null)
                    {
                        return;
                    }
                    // Target types other than Enemy and AllEnemies set no trigger.
                    switch (spell.Stats.Target)
                    {
                        case SpellTargetType.Enemy:
                            _animator.SetTrigger(SKILL);
                            break;
                        case SpellTargetType.AllEnemies:
                            _animator.SetTrigger(SKILL_AOE);
                            break;
                    }
                    break;
                case AttackType.Wait:
                // Wait and Info have no animation, so hit and finished are raised at once.
                case AttackType.Info:
                    OnAttackHit.Invoke(this, _eventArgs);
                    OnAttackFinished.Invoke(this, _eventArgs);
                    break;
            }
        }
        
        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            // Does nothing unless TestDots is enabled. Then, for Wait and Info, it checks whether
            // the warrior died, with no follow-up callback.
            if (!GameplaySettings.TestDots.Get())
            {
                return;
            }

            switch (e.Attack.Type)
            {
                case AttackType.Wait:
                case AttackType.Info:
                    AnimateDeathOrExecuteAction(e.Warrior, null);
                    break;
            }
        }

        void AnimateDeathOrExecuteAction(IWarriorModel warrior, System.Action onFinish)
        {
            // A live, null or already-dead warrior runs onFinish at once. Otherwise the death
            // trigger fires and onFinish runs from a delayed job created with 2 and owned by this
            // behaviour.
            if (warrior == null || warrior.IsAlive || _alreadyDead)
            {
                onFinish?.Invoke();
                return;
            }

            _alreadyDead = true;
            _animator.SetTrigger(HERO_DIED);

            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(2, delegate { onFinish?.Invoke(); }, this));
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            _eventArgs = e;

            if (e == null || e.Warrior == null || e.Attack == null)
            {
                return;
            }

            if (!e.Warrior.IsAlive)
            {
                AnimateDeathOrExecuteAction(e.Warrior, () => OnDefenseFinished.Invoke(this, e));
                return;
            }

            if (e.Attack.Type == AttackType.Spell)
            {
                AttackerInfo attacker = e.Attack.GetAttacker();
                if (attacker == null)
                {
                    return;
                }

                // A spell whose attacker ID equals this warrior's own ID finishes defense
                // immediately, with no hit or defense animation.
                if (attacker.ID == e.Warrior.InitialStats.ID)
                {
                    OnDefenseFinished.Invoke(this, e);
                    return;
                }
            }

            IAttackModel attack = e.Attack;
            DefenderInfo myDamageInfo = attack.GetDefender(e.Warrior.InitialStats.ID);

            // A defender entry whose Defense, cast to int, is nonzero plays the defense animation.
            // A missing entry or a zero Defense plays the hit animation, critical only when the
            // entry says so.
            if (myDamageInfo != null && (int)myDamageInfo.Defense != 0)
            {
                _animator.SetTrigger(DEFENSE);
            }
            else
            {
                _animator.SetTrigger(myDamageInfo != null && myDamageInfo.IsCritical ? ENEMY_CRIT_ATTACK : ENEMY_ATTACK);
            }

            // Defense finishes 0.5 after the trigger in every branch that reaches here.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.5f, delegate { OnDefenseFinished.Invoke(this, e); }, this));
        }
    }
}

/*
 * Plays a Spine-animated enemy in battle and turns battle calls into animation and back into
 * events. Handle* methods store the warrior arguments and pick a random clip of the wanted kind.
 * Spine callbacks then raise OnAttackHit, OnAttackFinished and OnDefenseFinished, which carry the
 * stored arguments. Game events darken, undarken or pulse-highlight the enemy. Highlighting needs
 * HandleInit to run first, because it creates the renderer and property block.
 */
using System;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Spine;
using Spine.Unity;
using UnityEngine;
using XPromo.Magic;
using Event = Spine.Event;

namespace Questland
{
    [RequireComponent(typeof(EnemyHideOnDeathBehaviour))]
    public class SpineEnemyBehaviour : ExtendedMonoBehaviour, IWarriorActionView, IWarriorListenerView, IView
    {
        [SerializeField] private SkeletonAnimation _animation = null;
        [SerializeField] [SpineAnimation] private string[] _idleAnimations = null;
        [SerializeField] [SpineAnimation] private string[] _attackAnimations = null;
        [SerializeField] [SpineAnimation] private string[] _hitAnimations = null;
        [SerializeField] [SpineAnimation] private string[] _deathAnimations = null;
        [SerializeField] public GameObject _attackSoundsObject = null;
        public Transform PresentationPoint = null;
        /// <summary>
        /// Which kind of clip was last chosen; OnAnimationComplete uses it to pick what comes next.
        /// </summary>
        private EnemyAnimationType _currentAnimationType = EnemyAnimationType.Idle;
        private AudioSource[] _attackSounds;
        private bool _darken;
        /// <summary>
        /// Last arguments from a Handle* call; Spine callbacks reuse it when raising events.
        /// </summary>
        private WarriorEventArgs _eventArgs;
        private bool _isSelected;
        /// <summary>
        /// Set when a defense ends in death, so the delayed job alone reports that defense as
        /// finished.
        /// </summary>
        private bool _deathFinishScheduled;
        [HideInInspector] public Vector3 AttackPosition;
        [HideInInspector] public Vector3 InitialPosition;

        private const string EVENT_NAME_ATTACK = "attack";
        private const string EVENT_NAME_NEXT_ATTACK = "next_attack";
        private const float FINISH_ANIM_AFTER_DEATH_DELAY = 0.2f;

        private const string BRIGHTNESS = "_Brightness";
        private Renderer _renderer;
        private MaterialPropertyBlock _block;

        public bool DisableDying;

        /// <summary>
        /// Empty handlers keep these events from being null when raised; Clear restores them,
        /// dropping all subscribers.
        /// </summary>
        public event EventHandler<WarriorEventArgs> OnAttackHit = (sender, args) => { };
        public event EventHandler<WarriorEventArgs> OnAttackFinished = (sender, args) => { };
        public event EventHandler<WarriorEventArgs> OnDefenseFinished = (sender, args) => { };

        public bool IsIdle()
        {
            return _currentAnimationType == EnemyAnimationType.Idle;
        }


        /// <summary>
        /// Strings other than Attack, Hit and Die are ignored.
        /// </summary>
        public void PlayAnimation(string typeAnimation)
        {
            //typeAnimation : Attack, Hit, Die

            switch (typeAnimation)
            {
                case "Attack":
                    StartRandomAnimationOfType(EnemyAnimationType.Attacking);
                    break;
                case "Hit":
                    StartRandomAnimationOfType(EnemyAnimationType.GettingHit);
                    break;
                case "Die":
                    StartRandomAnimationOfType(EnemyAnimationType.Dying);
                    break;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            ListenToEvents(GameEventType.DarkenEnemies, GameEventType.UndarkenEnemies,
                GameEventType.BattleEnemySelected, GameEventType.ShowSelectedEnemies);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Runs on each enable, so a reactivated enemy restarts in idle.
            StartRandomAnimationOfType(EnemyAnimationType.Idle);
        }

        protected void Start()
        {
            if (_attackSoundsObject != null)
            {
                _attackSounds = _attackSoundsObject.GetComponents<AudioSource>();
            }

            StartRandomAnimationOfType(EnemyAnimationType.Idle);
        }

        protected override void OnDisable()
        {
            if (!GameMaster.IsInstanceCreated()) return;

            TweensManager.RemoveAllAnimationsByCreator(this);

            if (enabled && _animation != null)
            {
                if (_animation.state != null)
                _animation.state.End -= OnAnimationComplete;
            }

            base.OnDisable();
        }

        private void Darken()
        {
            _darken = true;
            // Darkened enemies are tinted grey at 0.5 or 0.7 of full brightness.
            float m = GameplaySettings.TestDots.Get() ? 0.5f : 0.7f;
            _animation.skeleton.SetColor(new Color(m, m, m));
        }

        private void UnDarken()
        {
            _darken = false;
            _animation.skeleton.SetColor(Color.white);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.DarkenEnemies:
                    Darken();
                    break;
                case GameEventType.ShowSelectedEnemies:
                    SelectedEnemiesParam param = gameEvent.Parameter as SelectedEnemiesParam;
                    // Enemies whose ID is in the list stay lit. All others, including the case of
                    // a missing parameter, are darkened.
                    if (param != null && param.EnemyIDs != null && param.EnemyIDs.Contains(_eventArgs.Warrior.InitialStats.ID))
                    {
                        UnDarken();
                    }
                    else
                    {
                        Darken();
                    }
                    break;
                case GameEventType.UndarkenEnemies:
                    UnDarken();
                    break;
                case GameEventType.BattleEnemySelected:
                    int id = (int)gameEvent.Parameter;

                    if (_eventArgs == null || _eventArgs.Warrior == null)
                    {
                        break;
                    }

                    // The pulse plays only on the change from unselected to selected. Selecting
                    // another enemy clears the flag, so a later reselect pulses again.
                    if (_eventArgs.Warrior.InitialStats.ID == id)
                    {
                        if (_isSelected == false)
                        {
                            _isSelected = true;
                            AnimateSelected();
                        }
                    }                    
                    else
                    {
                        _isSelected = false;
                    }

                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected void Update()
        {
            // Keeps reapplying the grey tint every frame while darkened.
            if (_darken) Darken();
        }

        private void StartRandomAnimationOfType(EnemyAnimationType type)
        {
            if (_animation.valid == false) return;
            // The type is recorded even when its list is empty and no new clip starts.
            _currentAnimationType = type;
            string[] anims = null;
                switch (type)
                {
                    case EnemyAnimationType.Idle:
                        anims = _idleAnimations;
                        break;

                    case EnemyAnimationType.GettingHit:
                        anims = _hitAnimations;
                        break;

                    case EnemyAnimationType.Attacking:
                        anims = _attackAnimations;
                        break;

                    case EnemyAnimationType.Dying:
                        anims = _deathAnimations;
                        break;
                }

                if(anims == null || anims.Length == 0) return;

            if (_animation.state != null)
            {
                // Handlers are removed before the reset so that they are never subscribed twice.
                _animation.state.End -= OnAnimationComplete;
                _animation.state.Event -= OnAnimationEvent;
            }

                // The integer Random.Range excludes its upper bound, so with three names the index
                // is 0, 1 or 2.
                string anim = anims[UnityEngine.Random.Range(0, anims.Length)];
            _animation.AnimationName = anim;

            _animation.Reset();

            // Restores the tint after the reset.
            if (_darken) Darken();

            if (_animation.state == null)
            {
                    Log.Message(MessageType.Error,
                        "no animation state for animation name: " + anim);

                return;
            }

            if (_currentAnimationType == EnemyAnimationType.Attacking)
            {
                Audio.PlayRandomSound(_attackSounds);

                // Only attack clips listen for Spine events, so attack and next_attack hits are
                // taken only from attack clips.
                _animation.state.Event += OnAnimationEvent;
            }

            _animation.state.End += OnAnimationComplete;
        }

        private void OnAnimationEvent(Spine.AnimationState state, int trackindex, Spine.Event e)
        {
            // Event names are compared after trimming whitespace.
            string name = e.String == null ? null : e.String.Trim();

            switch (name)
            {
                case EVENT_NAME_ATTACK:
                    // The attack clip's hit frame: the stored warrior's attack lands.
                    OnAttackHit(this, _eventArgs);
                    break;

                case EVENT_NAME_NEXT_ATTACK:
                    OnAttackFinished(this, _eventArgs);
                    break;

                default:
                        Log.Message(MessageType.Warning,
                            "unknown event type: ", name, "\nprefab: ", transform.parent.name);                  
                    break;
            }
        }

        private void OnAnimationComplete(Spine.AnimationState state, int trackindex)
        {
            // Idle loops by choosing a fresh random idle clip. Attack and hit clips return to
            // idle, and a finished hit also reports the defense as done.
            switch (_currentAnimationType)
            {
                case EnemyAnimationType.Attacking:
                    StartRandomAnimationOfType(EnemyAnimationType.Idle);
                    break;

                case EnemyAnimationType.Dying:
                    if (!DisableDying)
                    {                        
                        if (!GameplaySettings.TestDots.Get())
                        {
                            // Freezes on the last death frame by disabling the Spine component and
                            // this one.
                            _animation.enabled = false;
                            enabled = false;
                        }

                        if (!_deathFinishScheduled) OnDefenseFinished(this, _eventArgs);
                    }
                    else
                    {
                        StartRandomAnimationOfType(EnemyAnimationType.Idle);
                    }
                    break;

                case EnemyAnimationType.GettingHit:
                    StartRandomAnimationOfType(EnemyAnimationType.Idle);
                    OnDefenseFinished(this, _eventArgs);
                    break;

                case EnemyAnimationType.Idle:
                    StartRandomAnimationOfType(EnemyAnimationType.Idle);
                    break;
            }
        }

        public void Clear()
        {
            OnAttackHit = (sender, args) => { };
            OnAttackFinished = (sender, args) => { };
            OnDefenseFinished = (sender, args) => { };
        }

        public void HandleInit(object sender, WarriorEventArgs e)
        {
            _eventArgs = e;

            SwapShader();
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
            _eventArgs = e;

            // Melee and spell attacks wait for the clip's events to report the hit and finish.
            // Wait and all other types report both at once.
            switch (e.Attack.Type)
            {
                case AttackType.Melee:
                case AttackType.Spell:
                    StartRandomAnimationOfType(EnemyAnimationType.Attacking);
                    break;

                case AttackType.Wait:
                    if (GameplaySettings.TestDots.Get() && e.Warrior.IsAlive == false && _currentAnimationType != EnemyAnimationType.Dying)
                    {
                        StartRandomAnimationOfType(EnemyAnimationType.Dying);
                    }

                    OnAttackHit(this, e);
                    OnAttackFinished(this, e);
                    break;

                default:
                    OnAttackHit(this, e);
                    OnAttackFinished(this, e);
                    break;
            }
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            if (GameplaySettings.TestDots.Get() && e.Warrior.IsAlive == false && _currentAnimationType != EnemyAnimationType.Dying)
            {
                StartRandomAnimationOfType(EnemyAnimationType.Dying);
            }
        }

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
			_eventArgs = e;

            if (e == null || e.Warrior == null || e.Attack == null)
            {
                return;
            }

            // For a death, the delayed job below reports the finish, and OnAnimationComplete does
            // not.
            _deathFinishScheduled = !e.Warrior.IsAlive;
			StartRandomAnimationOfType(e.Warrior.IsAlive ? EnemyAnimationType.GettingHit : EnemyAnimationType.Dying);

            if (e.Attack.Type == AttackType.Melee)
            {
                // A melee hit that dealt no damage to this warrior plays the block sound.
                Attack.DefenderInfo info = e.Attack.GetDefender(e.Warrior.InitialStats.ID);
                if (info != null && info.DamageAcquired <= 0)
                {
                    Audio.PlaySound("enemy_block");
                }
            }

            if (!e.Warrior.IsAlive)
            {
                // Death reports the defense finished after 0.2 s instead of waiting for the clip;
                // OnAnimationComplete then does not report it again.
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(FINISH_ANIM_AFTER_DEATH_DELAY, () => {
                    OnDefenseFinished(this, _eventArgs);
                }, this));
            }
		}

        private void SwapShader()
        {
            _renderer = GetComponent<Renderer>();
            Shader newShader = Shader.Find("Questland/Sprites/Monster");
            // The shared material is changed, so every renderer using that material gets the
            // shader.
            _renderer.sharedMaterials[0].shader = newShader;
            _block = new MaterialPropertyBlock();
            // Keeps a copy of the renderer's property block that UpdateShaderValues and
            // AnimateSelected change and write back.
            _renderer.GetPropertyBlock(_block);
        }

        public void UpdateShaderValues(float brightness, Color overrideColor)
        {
            _block.SetColor("_ColorOverride", overrideColor);
            _block.SetFloat(BRIGHTNESS, brightness);
            _renderer.SetPropertyBlock(_block);
        }

        private void AnimateSelected()
        {
            // Brightness rises from 0 to 0.5 over 0.1 s, then falls from its current value to 0
            // over 0.3 s. Both tweens name this as creator, the same key OnDisable passes to
            // TweensManager.RemoveAllAnimationsByCreator.
            new TweenMaterialPropertyBlock(_block, _renderer, BRIGHTNESS, 0f, 0.5f)
            {
                Time = 0.1f,
                UnscaledTime = false,
                Creator = this,
                OnFinish = () => new TweenMaterialPropertyBlock(_block, _renderer, BRIGHTNESS, _block.GetFloat(BRIGHTNESS), 0f)
                {
                    Time = 0.3f,
                    UnscaledTime = false,
                    Creator = this,
                }.Play()
            }.Play();
        }
    }
}

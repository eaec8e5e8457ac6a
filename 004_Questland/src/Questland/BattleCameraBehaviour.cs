/*
 * Drives the battle camera: it plays a sequence of camera path animations, shakes the camera when
 * the tracked warrior takes melee or spell damage, and reports through AnimationFinishedAction
 * when a step ends. Resume plays the path chosen by SetEnemyAnimation and advances to the next
 * one. MonsterEncountered and BossPresentationFinished fire the callback and pause the
 * DistanceEnablerOptimized and FaceCameraBehaviourOptimized updates, which Resume turns back on.
 * HandleInit stores the warrior ID that HandleDefense uses to find this warrior among an attack's
 * defenders, and Shake sets the intensity that Update decays each frame. Once BattleEnded arrives,
 * MonsterEncountered stops reacting.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class BattleCameraBehaviour : ExtendedMonoBehaviour, IWarriorListenerView
    {
        /// <summary>
        /// Starting shake offset for a normal hit; Update subtracts the matching decay per second,
        /// so 0.06 with 0.1 lasts 0.6 seconds.
        /// </summary>
        public float NormalAttackShakeIntensity = .06f;
        public float NormalAttackShakeDecoy = .1f;
        /// <summary>
        /// Crit values: 0.18 falling at 0.05 per second runs for 3.6 seconds.
        /// </summary>
        public float CritAttackShakeIntensity = .18f;
        public float CritAttackShakeDecoy = .05f;

        [SerializeField] private List<CameraPathAnimator> _animationPaths;
        /// <summary>
        /// Used as a one-based position, since Resume and FinishAnimation read
        /// _animationPaths[_currentAnimationIndex - 1].
        /// </summary>
        private int _currentAnimationIndex;
        private float _shakeDecay;
        private float _shakeIntensity;
        /// <summary>
        /// Pose captured when a shake starts and written back when it ends; _wasShaking marks that
        /// this restore is still owed.
        /// </summary>
        private Vector3 _originalPosition;
        private Quaternion _originalRotation;
        private bool _wasShaking;

        private Transform _transform;
        private bool _afterSpell;
        private bool _battleEnded;

        public Action AnimationFinishedAction { get; set; }
        /// <summary>
        /// Frames since the last accepted MonsterEncountered call, counted up by Update and capped
        /// at MONSTER_ENCOUNTERED_DELAY_FRAMES.
        /// </summary>
        private int _monsterEncounteredCounter;

        private const int MONSTER_ENCOUNTERED_DELAY_FRAMES = 10;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.BattleEnded);

            _transform = transform;

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                default:
                {
                    break;
                }
                case GameEventType.BattleEnded:
                {
                    // Blocks MonsterEncountered for the rest of this component's life; nothing
                    // here sets it back to false.
                    _battleEnded = true;
                    break;
                }
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            // Tells face-camera objects that a battle camera is active; OnDisable sets it back and
            // clears their camera.
            FaceCameraBehaviour.InBattle = true;

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (!GameMaster.IsInstanceCreated())
            {
                return;
            }

            if (enabled)
            {
                FaceCameraBehaviour.InBattle = false;
                FaceCameraBehaviour.SetCamera(null);
                // Drops every tween this component created, so none keeps moving the camera after
                // it is disabled.
                TweensManager.RemoveAllAnimationsByCreator(this);
            }

            base.OnDisable();
        }

        public void MonsterEncountered()
        {
            // Ignored after a battle end, while _afterSpell is set, or until 10 frames have passed
            // since the last accepted call; the counter starts at 0, so the first 10 frames after
            // creation are ignored too.
            if (_afterSpell || _battleEnded || _monsterEncounteredCounter < MONSTER_ENCOUNTERED_DELAY_FRAMES)
            {
                return;
            }

            _monsterEncounteredCounter = 0;
            Log.Message(MessageType.Debug, "monster encountered");

            if (AnimationFinishedAction != null)
            {
                AnimationFinishedAction();
            }

            // Pauses these updates while the encounter runs; Resume switches them back on.
            DistanceEnablerOptimized.DoUpdate = false;
            FaceCameraBehaviourOptimized.DoUpdate = false;
        }

        public void BossPresentationFinished()
        {
            if (AnimationFinishedAction != null)
            {
                AnimationFinishedAction();
            }

            DistanceEnablerOptimized.DoUpdate = false;
            FaceCameraBehaviourOptimized.DoUpdate = false;
        }

        /// <summary>
        /// Expects a one-based value: 1 selects the first path because Resume reads index - 1.
        /// </summary>
        public void SetEnemyAnimation(int enemy)
        {
            _currentAnimationIndex = enemy;
        }

        public void StopAnimations()
        {
            // Disables and hides every path in the list.
            for (var i = 0; i < _animationPaths.Count; i++)
            {
                _animationPaths[i].enabled = false;
                _animationPaths[i].gameObject.SetActive(false);
            }
        }

        public void Resume()
        {
            if (_currentAnimationIndex > _animationPaths.Count)
            {
                Log.Message(MessageType.Error, "no camera animation path for index: " + _currentAnimationIndex);
                return;
            }

            Log.Message(MessageType.Debug, "Resume BattleCamera");

            DistanceEnablerOptimized.DoUpdate = true;
            FaceCameraBehaviourOptimized.DoUpdate = true;
            // Example: after SetEnemyAnimation(2), Resume plays list element 1 and leaves the
            // index at 3, so the next Resume plays element 2.
            _animationPaths[_currentAnimationIndex - 1].gameObject.SetActive(true);
            _animationPaths[_currentAnimationIndex - 1].Play();
            _currentAnimationIndex++;
            _afterSpell = false;
        }

        public void FinishAnimation()
        {
            if (_animationPaths.Count == 0)
            {
                Log.Message(MessageType.Error, "there is no camera animation paths!");
                return;
            }

            Log.Message(MessageType.Debug, "Finishing BattleCamera animation");

            // Reads index minus one, which after a Resume is the path following the one Resume
            // played; it is shown, played and sought to 1, and AnimationFinishedAction fires 1.5
            // seconds later.
            _animationPaths[_currentAnimationIndex - 1].gameObject.Activate();
            _animationPaths[_currentAnimationIndex - 1].Play();
            _animationPaths[_currentAnimationIndex - 1].Seek(1);
            GameMaster.Jobs.AddJob(
                Job.CreateDelayedSec(
                    1.5, () =>
                    {
                        // The delayed job can run after this object is gone, so it checks first
                        // and skips the callback.
                        if (this == null || this.Destroyed())
                        {
                            return;
                        }
                        if (AnimationFinishedAction != null)
                        {
                            AnimationFinishedAction();
                        }
                    }
                    ,
                    this
                )
            );
        }

        protected void Update()
        {
            // Counts frames even while the game is paused, because this runs before the timeScale
            // check.
            if (_monsterEncounteredCounter < MONSTER_ENCOUNTERED_DELAY_FRAMES)
            {
                _monsterEncounteredCounter++;
            }

            // With time stopped, the shake freezes at its current offset and intensity.
            if (Math.Abs(Time.timeScale) < float.Epsilon)
            {
                return;
            }

            if (_shakeIntensity > 0)
            {
                // Random offset inside a sphere whose radius is the current intensity; each
                // rotation component moves by up to a tenth of it.
                _transform.position = _originalPosition + UnityEngine.Random.insideUnitSphere * _shakeIntensity;
                _transform.rotation = new Quaternion(_originalRotation.x + UnityEngine.Random.Range(-_shakeIntensity, _shakeIntensity) * .1f,
                    _originalRotation.y + UnityEngine.Random.Range(-_shakeIntensity, _shakeIntensity) * .1f,
                    _originalRotation.z + UnityEngine.Random.Range(-_shakeIntensity, _shakeIntensity) * .1f,
                    _originalRotation.w + UnityEngine.Random.Range(-_shakeIntensity, _shakeIntensity) * .1f);
                // Linear fall per second; once it reaches zero or below, the next frame takes the
                // restore branch.
                _shakeIntensity -= _shakeDecay * Time.deltaTime;

                return;
            }

            if (_wasShaking)
            {
                // Restores the pose once after a shake; clearing _wasShaking stops later frames
                // from writing it again.
                _transform.position = _originalPosition;
                _transform.rotation = _originalRotation;
                _wasShaking = false;
            }
        }

        private void Shake(bool critHit)
        {
            // A new hit records the current pose only when no shake is running, so a hit during a
            // shake keeps the earlier rest position.
            if (!_wasShaking)
            {
                _originalPosition = transform.position;
                _originalRotation = transform.rotation;
            }

            _wasShaking = true;

            // A new hit resets intensity and decay to full, replacing whatever shake was left.
            _shakeIntensity = critHit ? CritAttackShakeIntensity : NormalAttackShakeIntensity;
            _shakeDecay = critHit ? CritAttackShakeDecoy : NormalAttackShakeDecoy;
        }

        public void Clear()
        { }

        private int _warriorID;

        public void HandleInit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }
            // Stored so HandleDefense can pick this warrior out of an attack's defenders.
            _warriorID = e.Warrior.InitialStats.ID;
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        { }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        { }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Attack == null)
            {
                return;
            }

            var attackModel = e.Attack;
            // Only melee and spell attacks can shake the camera.
            if (attackModel.Type != AttackType.Melee && attackModel.Type != AttackType.Spell)
            {
                return;
            }

            var defender = attackModel.GetDefender(_warriorID);
            if (defender == null)
            {
                return;
            }

            // A hit with no damage causes no shake; a critical hit uses the crit values.
            if (defender.DamageAcquired > 0)
            {
                Shake(defender.IsCritical);
            }
        }
    }
}

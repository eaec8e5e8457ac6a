/*
 * Plays a spell's visual effect in battle and reports when the spell hits. HandleSpellUsed,
 * StartPassiveSpellAnimation and HandleAttackHit each lead into StartSpellAnimation, which records
 * the first defender's data, darkens the scene, hides decoration, plays the sound, positions and
 * triggers the effect, and queues the hit. The hit comes from an animation event through
 * SpellBehaviourHelper.HitEnemy, from a job after _hitDelaySec, or from a 5-second fallback job.
 * AnimationCallback_HitEvent then raises the spell or passive events and undoes the darkening and
 * decoration hiding. With GameplaySettings.TestDots on, effects are pooled SpellBehaviourHelper
 * instances, reused once their animation is done, and are placed using the camera that the
 * NewBattleEnemyCamera game event supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Log = Tornelia.Stone.Logging.Log;
using MessageType = Tornelia.Stone.Logging.MessageType;

namespace Questland {
[RequireComponent(typeof(Animator))]
public class SpellBehaviour : ExtendedMonoBehaviour, ISpellView, IAttackView {
	/// <summary>
	/// Deactivated in Start when spell quality is Low or below; null entries are skipped.
	/// </summary>
	[SerializeField] GameObject[] _turnOffForLow = new GameObject[0];
	/// <summary>
	/// Deactivated in Start when spell quality is VeryLow or below, independently of the Low list.
	/// </summary>
	[SerializeField] GameObject[] _turnOffForVeryLow = new GameObject[0];

	/// <summary>
	/// Seconds from the effect's start to the hit. A value within 0.001 of zero means the hit is
	/// expected from an animation event, with a 5-second fallback job as backup.
	/// </summary>
	[SerializeField] float _hitDelaySec;

	[SerializeField] bool _darkenLocation;
	[SerializeField] Color _darkenColor;
	[SerializeField] bool _darkenEnemies;

	[SerializeField] string _sound;

	[SerializeField] bool _disableDecoration;

	[SerializeField] ParticleSystem _particleSystem;

	[SerializeField] Transform _positioningObject;

	[Tooltip("VFX animator - when effect will be played a trigger 'start' will be set to true")] [SerializeField]
	Animator _animator;

	[SerializeField] Transform _cameraPositioningObject;
	[SerializeField] bool _modifyYPosition;

	[SerializeField] GameObject _cameraParticlesTemplate;

	[SerializeField] SpellBehaviourHelper _spellTemplate;
	[SerializeField] bool _constantPosition;

	[Header("Spell for every enemy")] [SerializeField]
	SpellBehaviourHelper _singleEnemySpellTemplate;

	[SerializeField] bool _modifySingleEnemyYPosition;

	/// <summary>
	/// Pool of main-effect helpers, searched and extended by GetAnimation.
	/// </summary>
	readonly List<SpellBehaviourHelper> _createdAnimators = new List<SpellBehaviourHelper>();
	/// <summary>
	/// Pool of per-defender helpers, kept apart so main and single-target effects are never handed
	/// out for each other.
	/// </summary>
	readonly List<SpellBehaviourHelper> _singleAnimators = new List<SpellBehaviourHelper>();

	Camera _heroCamera;
	BattleDotsCameraOffset _dotsBattleCamera;

	/// <summary>
	/// The events start with empty handlers so they can be raised without null checks; Clear
	/// restores this state.
	/// </summary>
	public event EventHandler<SpellEventArgs> OnSpellHit = (sender, args) => {
	};

	public event EventHandler<SpellEventArgs> OnSpellFinished = (sender, args) => {
	};

	public event EventHandler<PassiveEventArgs> OnPassiveFinished = (sender, args) => {
	};

	SpellEventArgs _spellArgs;
	PassiveEventArgs _passiveArgs;
	protected WarriorCustomData EnemyData;
	/// <summary>
	/// Id of the pending 5-second fallback job, removed whenever a hit arrives or a new fallback is
	/// queued.
	/// </summary>
	uint _protectJobId;
	/// <summary>
	/// Makes the "too many animations" warning appear once per instance.
	/// </summary>
	bool _tooManyAnimationsLogged;
	/// <summary>
	/// Begins as the serialized _animator. In TestDots mode it is replaced by the pooled helper's
	/// animator before RunAnimation sets "start" on it.
	/// </summary>
	Animator _currentAnimator;

	protected Transform PositioningObject {
		get { return _positioningObject; }
	}

	protected Transform CameraPositioningObject {
		get { return _cameraPositioningObject; }
	}

	protected GameObject CameraParticlesTemplate {
		get { return _cameraParticlesTemplate; }
	}

	protected override void Awake() {
		ListenToEvents(GameEventType.NewBattleEnemyCamera);
		_currentAnimator = _animator;

		base.Awake();
	}

	public void Start() {
		var spellQuality = GameMaster.Optimization.Current.SpellQuality;
		
		// turn off unnecessary for battle VFX to improve performance 
		if (spellQuality <= FourStepsQuality.Low) {
			foreach (var rainVfx in _turnOffForLow) {
				if (rainVfx != null) {
					rainVfx.SetActive(false);
				}
			}
		}

		if (spellQuality <= FourStepsQuality.VeryLow) {
			foreach (var veryLowObject in _turnOffForVeryLow) {
				if (veryLowObject != null) {
					veryLowObject.SetActive(false);
				}
			}
		}
	}

	protected override void OnEnable() {
		base.OnEnable();

		if (_particleSystem != null) {
			_particleSystem.Stop(); // avoid particles glitch after deactivate / activate object
		}
	}

	protected override void OnGameEvent(GameEvent gameEvent) {
		var type = gameEvent.Type;
		if (type == GameEventType.NewBattleEnemyCamera) {
			// Ends up null when the event parameter is not a Camera.
			_heroCamera = gameEvent.Parameter as Camera;

			// The camera offset component is looked up only in TestDots mode and is read by the
			// positioning methods.
			if (GameplaySettings.TestDots.Get()) {
				_dotsBattleCamera = _heroCamera != null ? _heroCamera.GetComponentInChildren<BattleDotsCameraOffset>() : null;

				if (_dotsBattleCamera == null) {
					GLog.Warning("_dotsBattleCamera is null");
				}
			}
		}

		base.OnGameEvent(gameEvent);
	}

	void DisableDecoration() {
		if (_disableDecoration) {
			GameMaster.Events.Rise(GameEventType.HideBattleDecoration);
		}
	}

	/// <summary>
	/// Darkening is raised for the next frame. StartSpellAnimation calls this twice, once at once
	/// and once again 3 frames later.
	/// </summary>
	void Darkening() {
		if (_darkenLocation) {
			GameMaster.Events.RiseNextFrame(GameEventType.DarkenLocation, _darkenColor);
		}

		if (_darkenEnemies) {
			GameMaster.Events.RiseNextFrame(GameEventType.DarkenEnemies);
		}
	}

	/// <summary>
	/// Subclasses can override this to raise a different event when the hit lands.
	/// </summary>
	protected virtual GameEventType HitEventType() {
		return GameEventType.SpellSliderFinished;
	}

	/// <summary>
	/// With a zero delay the hit is left to the animation event, and a 5-second job forces it if
	/// that event never comes. Otherwise a job fires the hit after _hitDelaySec, for example 0.4
	/// seconds after start.
	/// </summary>
	void QueueHitEvent() {
		if (GMath.AlmostEquals(_hitDelaySec, 0f, 0.001f)) {
			// Drops any earlier fallback, so only one stays pending.
			GameMaster.Jobs.RemoveDelayedJob(ref _protectJobId);
			var job = Job.CreateDelayedSec(5d,
				() => {
					// no hit event in animation, force send animation callback
					GLog.Warning("no hit event in skill animation: " + _spellArgs?.Attack?.ID);
					AnimationCallback_HitEvent();
				}, this);
			job.Type = Job.ExecuteType.TimeScaledUpdate;
			_protectJobId = GameMaster.Jobs.AddJob(job);

			return;
		}

		// No fallback is kept on this path; the delayed job itself delivers the hit.
		var realJob = Job.CreateDelayedSec(_hitDelaySec, AnimationCallback_HitEvent, this);
		realJob.Type = Job.ExecuteType.TimeScaledUpdate;

		GameMaster.Jobs.AddJob(realJob);
	}

	public void AnimationCallback_HitEvent() {
		AnimationCallback_HitEvent(_spellArgs, null);
	}

	/// <summary>
	/// Removing the fallback first stops a later forced second hit. OnSpellHit fires before
	/// OnSpellFinished, and each undo event matches a flag that Darkening or DisableDecoration used
	/// at start.
	/// </summary>
	public void AnimationCallback_HitEvent(SpellEventArgs activeArgs, PassiveEventArgs passiveArgs) {
		GameMaster.Jobs.RemoveDelayedJob(ref _protectJobId);
		if (activeArgs != null) {
			OnSpellHit(this, activeArgs);
			OnSpellFinished(this, activeArgs);
		}

		if (passiveArgs != null) {
			OnPassiveFinished(this, passiveArgs);
		}

		GameMaster.Events.RiseNextFrame(HitEventType());
		if (_darkenLocation) {
			GameMaster.Events.Rise(GameEventType.UndarkenLocation);
		}

		if (_darkenEnemies) {
			GameMaster.Events.Rise(GameEventType.UndarkenEnemies);
		}

		if (_disableDecoration) {
			GameMaster.Events.Rise(GameEventType.ShowBattleDecoration);
		}
	}

	/// <summary>
	/// Walks the pool from the end so RemoveAt does not skip entries, drops helpers whose
	/// positioning object is gone, and takes the first available one it meets. If none is free it
	/// instantiates the template under positioningParent and adds it to the pool, warning once past
	/// 10 entries. It returns null only when the template is missing.
	/// </summary>
	SpellBehaviourHelper GetAnimation(Transform positioningParent, List<SpellBehaviourHelper> cached, SpellBehaviourHelper template) {
		SpellBehaviourHelper animation = null;
		for (var i = cached.Count - 1; i >= 0; i--) {
			var helper = cached[i];
			if (helper == null || helper.PositioningObject == null || helper.PositioningObject.Destroyed()) {
				cached.RemoveAt(i); // current positioning object destroyed, so we treat this as no object
				continue;
			}

			if (helper.IsAvailable()) {
				animation = helper;
				break;
			}
		}
		
		if (animation == null) {
			if (template == null) {
				GLog.Error("missing spell template to instantiate", "spell id: ", RetrieveSpellID());
				return null;
			}

			animation = Instantiate(template, positioningParent);
			cached.Add(animation);

			if (!_tooManyAnimationsLogged && cached.Count > 10) {
				_tooManyAnimationsLogged = true;
				GLog.Warning("probable too many animations created for spell: ", "spell id: ", RetrieveSpellID());
			}
		}

		return animation;
	}

	/// <summary>
	/// Falls back to 0 when there are no spell args, no attack or no attacker.
	/// </summary>
	int RetrieveSpellID() {
		var usedAttack = _spellArgs?.Attack;
		var attacker = usedAttack?.GetAttacker();
		return attacker?.UsedAttackID ?? 0;
	}

	/// <summary>
	/// Returns null when there is no positioning object or no enemy data, and also outside TestDots
	/// mode, where only _positioningObject is moved. The parent is the enemy's parent for constant
	/// position, the dots camera when the enemy carries the BattleCamera tag in TestDots mode, and
	/// otherwise the enemy itself.
	/// </summary>
	protected virtual SpellBehaviourHelper SetAccordingToPositionObject(SpellEventArgs spellArgs, PassiveEventArgs passiveArgs, bool isPassiveSpell) {
		if (_positioningObject == null) {
			return null;
		}

		if (EnemyData == null) {
			Log.Message(MessageType.Warning, "spell positioning, but no enemy game object");
			return null;
		}

		var positionParent = _constantPosition
			? EnemyData.GameObject.transform.parent
			: GameplaySettings.TestDots.Get() && EnemyData.GameObject.CompareTag("BattleCamera")
				? _dotsBattleCamera.transform
				: EnemyData.GameObject.transform;

		// "Hero Skill" objects positioning
		var myTransform = _positioningObject;
		SpellBehaviourHelper animation = null;
		if (GameplaySettings.TestDots.Get()) {
			// The pooled helper's own positioning object and animator replace the serialized ones
			// for this cast.
			animation = GetAnimation(positionParent, _createdAnimators, _spellTemplate);
			animation.IsPassive = isPassiveSpell;
			myTransform = animation.PositioningObject;
			_currentAnimator = animation.Animator;
			// A passive targets only its warrior. A spell targets the current defenders, and
			// GetEnemies removes dead ones.
			animation.SetEnemies(passiveArgs != null ? GetEnemies(new List<IWarriorModel>() { passiveArgs.Warrior }) : GetEnemies(_spellArgs.Defenders));
			// Marks the helper busy, so the next GetAnimation call will not return it until it is
			// available again.
			animation.StartAnimation();
			animation.SpellArgs = spellArgs;
			animation.PassiveArgs = passiveArgs;

			// "Single Target" objects positioning
			if (_singleEnemySpellTemplate != null && _spellArgs != null && _spellArgs.Defenders != null) {
				foreach (var defender in _spellArgs.Defenders) {
					var data = defender.CustomData as WarriorCustomData;
					if (data == null) {
						continue;
					}

					// Each defender gets its own helper, parented under that defender.
					var singleAnimation = GetAnimation(data.GameObject.transform, _singleAnimators, _singleEnemySpellTemplate);

					singleAnimation.PositioningObject.parent = data.GameObject.transform;
					singleAnimation.PositioningObject.localScale = Vector3.one;
					singleAnimation.PositioningObject.localEulerAngles = Vector3.zero;
					// Resetting the local transform puts the effect at the defender's origin. It
					// moves to the hit marker only when _modifySingleEnemyYPosition is false.
					singleAnimation.PositioningObject.localPosition = Vector3.zero;

					if (!_modifySingleEnemyYPosition) {
						singleAnimation.PositioningObject.position = data.HitMarkerPosition();
					}

					// Per-target helpers never call back, so only the main helper reports the hit.
					singleAnimation.SendAnimationCallback = false;
					singleAnimation.Animator.SetTrigger("start"); // loop sound and vfx "per target"
				}
			}
		}

		// Resetting the local transform puts the effect exactly on the chosen parent. An optional
		// move to the enemy's hit marker follows, which constant position skips.
		myTransform.parent = positionParent;
		myTransform.localScale = Vector3.one;
		myTransform.localEulerAngles = Vector3.zero;
		myTransform.localPosition = Vector3.zero;

		if (!_constantPosition && _modifyYPosition) {
			myTransform.position = EnemyData.HitMarkerPosition();
		}

		return animation;
	}

	/// <summary>
	/// Returns null for null input, and a possibly empty list when no defender is alive and has a
	/// SpineEnemyBehaviour below its object.
	/// </summary>
	List<SpineEnemyBehaviour> GetEnemies(List<IWarriorModel> defenders) {
		if (defenders == null) {
			return null;
		}

		var enemies = new List<SpineEnemyBehaviour>();

		for (var i = 0; i < defenders.Count; i++) {
			var data = defenders[i].CustomData as WarriorCustomData;

			if (!defenders[i].IsAlive || data == null) {
				continue;
			}

			var behaviour = data.GameObject.GetComponentInChildren<SpineEnemyBehaviour>();
			if (behaviour != null) {
				enemies.Add(behaviour);
			}
		}

		return enemies;
	}

	/// <summary>
	/// Attaches the camera effect to the dots camera when TestDots is on and that camera was found,
	/// otherwise to the hero camera, and zeroes its local transform.
	/// </summary>
	protected virtual void SetAccordingToCamera() {
		if (_cameraPositioningObject == null) {
			return;
		}

		var dotsCameraTransform = GameplaySettings.TestDots.Get() && _dotsBattleCamera != null
			? _dotsBattleCamera.gameObject.transform
			: _heroCamera.gameObject.transform;

		_cameraPositioningObject.parent = dotsCameraTransform != null
			? dotsCameraTransform
			: _heroCamera.gameObject.transform;
		_cameraPositioningObject.localScale = Vector3.one;
		_cameraPositioningObject.localEulerAngles = Vector3.zero;
		_cameraPositioningObject.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Each call instantiates a new copy under the hero camera, placed at its origin.
	/// </summary>
	protected virtual void SetFromParticleTemplate() {
		if (_cameraParticlesTemplate == null) {
			return;
		}

		var particles = Instantiate(_cameraParticlesTemplate, _heroCamera.transform);
		if (particles == null) {
			return;
		}

		particles.transform.localPosition = Vector3.zero;
		particles.transform.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Positioning runs first because it may replace _currentAnimator, and "start" must go to that
	/// replacement.
	/// </summary>
	protected void RunAnimation(bool isPassiveSpell) {
		var spellAnimationHelper = SetAccordingToPositionObject(_spellArgs, _passiveArgs, isPassiveSpell);
		SetAccordingToCamera();
		SetFromParticleTemplate();

		if (spellAnimationHelper != null) {
			GameMaster.Events.Rise(GameEventType.BattleSpellCustomCameraAnimation, spellAnimationHelper.CameraAnimObject);
		}

		if (_particleSystem != null) {
			_particleSystem.Play();
		}

		if (_currentAnimator != null) {
			_currentAnimator.SetTrigger("start");
		}
	}

	/// <summary>
	/// Drops every subscriber, so a late hit after cleanup reaches no one.
	/// </summary>
	public void Clear() {
		OnSpellHit = (sender, args) => { // just in case it is invoked after clean up
		};
		OnSpellFinished = (sender, args) => { // just in case it is invoked after clean up
		};
		OnPassiveFinished = (sender, args) => { // just in case it is invoked after clean up
		};
	}

	/// <summary>
	/// True only in TestDots mode, when the first defender is the battle's first attacker and the
	/// attacker is someone else. Such spells are skipped in HandleSpellUsed and played from
	/// HandleAttackHit instead.
	/// </summary>
	static bool IsOurHeroAttacked(IAttackModel attack) {
		if (!GameplaySettings.TestDots.Get() || attack == null) {
			return false;
		}

		var attackInfo = attack.GetAttacker();
		var defender = attack.GetFirstDefender();

		var hero = GameMaster.World.CurrentBattleInfo.GetFirstAttacker();
		if (attackInfo == null || defender == null || hero == null || defender.ID != hero.InitialStats.ID) {
			return false;
		}
		
		return attackInfo.ID != defender.ID;
	}

	/// <summary>
	/// Clearing _passiveArgs keeps a previous passive from being reported on this spell's hit.
	/// </summary>
	public virtual void HandleSpellUsed(object sender, SpellEventArgs e) {
		_spellArgs = e;
		_passiveArgs = null;

		StartSpellAnimation(false, _spellArgs.Attack, _spellArgs.Defenders, false);
	}

	/// <summary>
	/// Returns false when skipped. If defenders is null or empty, EnemyData keeps its previous
	/// value.
	/// </summary>
	public bool StartSpellAnimation(bool force, IAttackModel attack, List<IWarriorModel> defenders, bool isPassiveSpell) {
		if (!force && IsOurHeroAttacked(attack)) {
			return false;
		}

		if (defenders != null && defenders.Count > 0) {
			EnemyData = defenders.First().CustomData as WarriorCustomData;
		}

		Darkening();
		DisableDecoration();
		GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(3, Darkening, this));

		Audio.PlaySound(_sound);
		RunAnimation(isPassiveSpell);
		QueueHitEvent();

		return true;
	}

	/// <summary>
	/// force is true so the hero check is bypassed. With a null attack that check would return
	/// false anyway.
	/// </summary>
	public void StartPassiveSpellAnimation(IWarriorModel target, PassiveEventArgs args) {
		_spellArgs = null;
		_passiveArgs = args;

		// Enemy is not considered in attack, but as passive spell (animation) should be played regardless,
		// we build up with a check as above attack model, but sending attack parameter as null
		StartSpellAnimation(true, null, new List<IWarriorModel>() { target }, true);
	}

	/// <summary>
	/// Finds the first pooled helper whose passive matches both warriorID and passiveID and frees
	/// it for reuse. The helper then plays "stop" if its animator has that parameter, or restarts
	/// with "start". With no match, OnPassiveFinished is raised directly so the flow is not left
	/// waiting.
	/// </summary>
	public void StopPassiveSpellAnimation(int passiveID, int warriorID, PassiveEventArgs args, int assetID) {
		SpellBehaviourHelper animation = null;
		for (var i = 0; i < _createdAnimators.Count; i++) {
			var animator = _createdAnimators[i];
			if (animator.PassiveArgs == null) {
				continue;
			}

			if (animator.PassiveArgs.Warrior.InitialStats.ID == warriorID && animator.PassiveArgs.Passive.Stats.ID == passiveID) {
				animation = animator;
				break;
			}
		}

		if (animation != null) {
			animation.IsPassiveAvailable = true;
			var animationHasStopTrigger = animation.Animator.parameters.Any(param => param.name == "stop");
			if (animationHasStopTrigger) {
				animation.Animator.SetTrigger("stop");
			} else {
				GLog.Warning("no start animation event in passive spell deactivation, asset id: " + assetID);
				animation.Animator.SetTrigger("start");
			}
		} else {
			GLog.Warning("not found passive animation to deactivate, force continue");

			if (args != null) {
				OnPassiveFinished(this, args);
			}
		}
	}

	public void HandleAttackPerforming(object sender, AttackEventArgs e) {}

	/// <summary>
	/// Sets spell args without playing anything, for example so a later hit callback reports them.
	/// </summary>
	public void ForceSpellArgs(SpellEventArgs args) {
		_spellArgs = args;
		_passiveArgs = null;
	}

	/// <summary>
	/// The attack-hit counterpart of HandleSpellUsed. It plays only the attacks IsOurHeroAttacked
	/// accepts, with defenders taken from the battle info and the hero check forced off.
	/// </summary>
	public void HandleAttackHit(object sender, AttackEventArgs e) {
		if (!GameplaySettings.TestDots.Get() || e == null || e.Attack == null) {
			return;
		}

		if (!IsOurHeroAttacked(e.Attack)) {
			return;
		}

		var defenders = e.Flow.BattleInfo().GetDefenders(e.Attack);
		StartSpellAnimation(true, e.Attack, defenders, false);
	}

}
}

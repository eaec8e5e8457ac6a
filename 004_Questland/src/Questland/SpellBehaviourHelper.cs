/*
 * Wraps one pooled instance of a spell effect. SpellBehaviour.GetAnimation hands it out while
 * IsAvailable is true, StartAnimation marks it busy, and an animation event calling HitEnemy
 * passes the stored args to SpellBehaviour.AnimationCallback_HitEvent. A non-passive instance is
 * free again once its animator state's normalizedTime reaches 1 or its animator object is
 * inactive. A passive one is free only when IsPassiveAvailable is set again. While target coloring
 * is on, Update pushes brightness and override color to each enemy every frame.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
public class SpellBehaviourHelper : MonoBehaviour {

	[SerializeField] SpellBehaviour _spellBehaviour;

	[Header("Custom target (enemy) coloring")]
	[SerializeField] [Range(0f, 1f)] float _brightness;
	[SerializeField] Color _overrideColor;

	public Animator Animator;
	public Transform PositioningObject;
	public Transform CameraAnimObject;

	List<SpineEnemyBehaviour> _enemyBehaviours;
	public List<SpineEnemyBehaviour> Enemies;
	bool _updateDefenderColors;

	bool _isAvailable = true;

	[NonSerialized]
	[HideInInspector]
	public bool IsPassive;

	[NonSerialized]
	[HideInInspector]
	public bool IsPassiveAvailable = true;

	public bool IsAvailable() {
		if (IsPassive) {
			return IsPassiveAvailable;
		}

		if (_isAvailable) {
			return true;
		}

		// An inactive animator cannot finish its state, so the instance is treated as free.
		if (!Animator.gameObject.activeSelf || !Animator.gameObject.activeInHierarchy) {
			_isAvailable = true; // force wrong state fix
			return _isAvailable;
		}

		// normalizedTime counts completed loops, for example 0.6 means still playing and 1.0 means
		// finished.
		var normalizedTime = Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		_isAvailable = normalizedTime >= 1f;
		return _isAvailable;
	}

	public bool SendAnimationCallback { get; set; }

	public SpellEventArgs SpellArgs { get; set; }
	public PassiveEventArgs PassiveArgs { get; set; }

	void Awake() {
		SendAnimationCallback = true;
	}

	public void StartAnimation() {
		PositioningObject.gameObject.ChangeActive(true);
		_isAvailable = false;
		IsPassiveAvailable = false;
	}

	public void HitEnemy() { // call method defined in animation event
		// Per-target copies have SendAnimationCallback off, so only the main copy reports the hit.
		if (_spellBehaviour == null || !SendAnimationCallback) {
			return;
		}

		 // remember: animation event should be added only to the suitable animator (not to 'template' animator)
		_spellBehaviour.AnimationCallback_HitEvent(SpellArgs, PassiveArgs);
	}

	protected void Update() {
		if (_enemyBehaviours == null || !_updateDefenderColors) {
			return;
		}

		for (var i = 0; i < _enemyBehaviours.Count; i++) {
			var enemy = _enemyBehaviours[i];
			if (enemy == null || enemy.Destroyed()) {
				continue;
			}

			enemy.UpdateShaderValues(_brightness, _overrideColor);
		}
	}

	public void StartTargetColoring() {
		_updateDefenderColors = true;
	}

	public void StopTargetColoring() {
		_updateDefenderColors = false;
	}

	/// <summary>
	/// The enemy list is not replaced while the instance is busy. SpellBehaviour sets it before
	/// StartAnimation for this reason.
	/// </summary>
	public void SetEnemies(List<SpineEnemyBehaviour> enemies) {
		if (_enemyBehaviours != null && !IsAvailable()) {
			GLog.Warning("trying override enemies spine behaviours");
			return;
		}

		_enemyBehaviours = enemies;
	}
}
}

/*
 * Holds a warrior's scene object and finds and caches anchor transforms on first use, falling back
 * to the object's own position, or to Vector3.zero without an object.
 */
using UnityEngine;

namespace Questland {
public class WarriorCustomData {
	public GameObject GameObject;

	Transform _hitMarker;
	Transform _hpBarPosition;

	public Vector3 HitMarkerPosition() {
		if (GameObject != null && _hitMarker == null) {
			_hitMarker = GameObject.transform.Find("hit_marker") ?? GameObject.transform;
		}

		return _hitMarker != null ? _hitMarker.position : GameObject != null ? GameObject.transform.position : Vector3.zero;
	}
	
	public Vector3 HPBarPosition() {
		if (GameObject != null && _hpBarPosition == null) {
			// Search order is hp_bar, then HealthBarLocationBottom, then the object itself.
			_hpBarPosition = GameObject.transform.Find("hp_bar") ?? GameObject.transform.Find("HealthBarLocationBottom") ?? GameObject.transform;
		}

		return _hpBarPosition != null ? _hpBarPosition.position : GameObject != null ? GameObject.transform.position : Vector3.zero;
	}
}
}

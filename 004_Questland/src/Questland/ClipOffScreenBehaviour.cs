/*
 * Turns a set of objects on while this object's screen x lies strictly between two bounds, and off
 * otherwise. The check runs every frame after the first three Updates.
 */
using UnityEngine;

namespace Questland
{

	public class ClipOffScreenBehaviour : MonoBehaviour
	{

		[SerializeField]
		private GameObject[] _objectsToDisable = null;

		[SerializeField]
		private float _minX = 0.0f;

		[SerializeField]
		private float _maxX = 640;

		private int _frames = 0;
		private const int USE_DELAY = 3;

		private void Awake()
		{
			// The bounds are authored for a 640-pixel-wide screen. For example, at width 1280 the
			// scale is 2, so the default 0..640 becomes 0..1280.
			float scale = Screen.width / 640f;

			_minX *= scale;
			_maxX *= scale;
		}

		private void Update()
		{
			if (_frames < USE_DELAY)
			{
				_frames++;
				return;
			}

			Vector3 pos = Camera.main ? Camera.main.WorldToScreenPoint(transform.position) : Vector3.zero;

			bool state = pos.x > _minX && pos.x < _maxX;

			for (int i = 0; i < _objectsToDisable.Length; ++i)
			{
				_objectsToDisable[i].SetActive(state);
			}
		}
	}
}

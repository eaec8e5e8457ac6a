/*
 * Copies a target RectTransform's local scale and/or rotation onto this object's RectTransform on
 * each Update, also in edit mode, and resets both when disabled.
 */
using UnityEngine;

namespace Questland
{
	[RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
	public class AnimRectWatcher : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _target;
		[SerializeField]
		private bool _followLocalScale;
		[SerializeField]
		private bool _followLocalRotation;

		private RectTransform _rectTransform;

		#region monobehaviour

		private void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		private void OnDisable()
		{
			if(_rectTransform != null)
			{
				// The reset happens whichever follow flags are set, so a copied scale or rotation
				// does not stay after disabling.
				_rectTransform.localScale = Vector3.one;
				_rectTransform.localRotation = Quaternion.identity;
			}
		}

		private void Update()
		{
			if(_rectTransform == null || _target == null)
			{
				return;
			}

			if(_followLocalScale)
			{
				_rectTransform.localScale = _target.localScale;
			}

			if(_followLocalRotation)
			{
				_rectTransform.localRotation = _target.localRotation;
			}
		}
		#endregion
	}
}

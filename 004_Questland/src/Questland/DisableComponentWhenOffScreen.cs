/*
 * Enables a list of components while this object's rect overlaps a parent rect on screen, and
 * disables them otherwise. When no parent is assigned, Start walks up three parents plus
 * _autoParentLevelUp more. If anything needed is missing, the component destroys itself. Update
 * only rechecks when this transform has changed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class DisableComponentWhenOffScreen : MonoBehaviour
	{
		[SerializeField]
		private List<MonoBehaviour> _componentsToDisable = null;

		[SerializeField]
		private RectTransform _rectTransform = null;

		[SerializeField]
		private RectTransform _parentTransform = null;

		[SerializeField]
		private int _autoParentLevelUp = 0;

		private void Awake()
		{
			if (_rectTransform == null)
			{
				_rectTransform = GetComponent<RectTransform>();
			}
		}

		private void Start()
		{
			if (_parentTransform == null)
			{
				_parentTransform = transform.parent.parent.parent as RectTransform;
				// For example, with _autoParentLevelUp at 2 the loop runs twice and ends on the
				// fifth ancestor.
				for (int i = _autoParentLevelUp; i-- > 0;)
				{
					_parentTransform = _parentTransform.parent as RectTransform;
				}
			}

			if ((_componentsToDisable == null) || (_componentsToDisable.Count == 0) || (_parentTransform == null) || (_rectTransform == null))
			{
				Destroy(this);
			}
		}

		private void Update()
		{
			if (transform.hasChanged)
			{
				var isVisible = RectTransformToScreenSpace(_parentTransform).Overlaps(RectTransformToScreenSpace(_rectTransform));
				for (int i = 0; i < _componentsToDisable.Count; ++i)
				{
					_componentsToDisable[i].enabled = isVisible;
				}
			}
		}

		private static Rect RectTransformToScreenSpace(RectTransform tr)
		{
			// The box is centered on the world position, extending half the scaled size in each
			// direction, whatever the pivot.
			Vector2 rectSize = Vector2.Scale(tr.rect.size, tr.lossyScale);
			return new Rect((Vector2)tr.position - (rectSize * 0.5f), rectSize);
		}
	}

}

/*
 * Makes this element as wide as the root canvas by setting its LayoutElement preferred width, both
 * on enable and through the overridden SetLayout; this also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(LayoutElement))]
	public class HorizontalScrolledScreenBehaviour : ResizeableRectTransformBehaviour
	{
		private LayoutElement _cachedLayoutElement;

		private LayoutElement LayoutElement =>
			_cachedLayoutElement ?? (_cachedLayoutElement = GetComponent(typeof(LayoutElement)) as LayoutElement);

		private void OnEnable()
		{
			SetLayout();
		}

		protected override void SetLayout()
		{
			// The value held here is a width; it falls back to 640 when no canvas root is set.
			float aspect = CanvasRootRect != null ? CanvasRootRect.rect.width : 640f;

			LayoutElement layoutElement = LayoutElement;
			if (layoutElement != null)
			{
				layoutElement.preferredWidth = aspect;
			}
		}
	}
}

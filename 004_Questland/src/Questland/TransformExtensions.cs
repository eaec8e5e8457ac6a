/*
 * Extension helpers for UI transforms: they resize through the RectTransform's sizeDelta, place a
 * transform at another rect's center, fade a whole subtree and build a slash-separated name path.
 */
namespace Questland
{
	public static class TransformExtensions
	{
		public static void SetUIWidth (this UnityEngine.Transform t, float width)
		{
			var rect = t.GetComponent<UnityEngine.RectTransform> ();
			// A transform without a RectTransform is left unchanged, with no error.
			if (rect == null) {
				return;
			}
			// sizeDelta is a struct copy, so it is edited and then assigned back, and the other
			// axis keeps its value.
			var newSize = rect.sizeDelta;
			newSize.x = width;
			rect.sizeDelta = newSize;
		}

		public static void SetUIHeight (this UnityEngine.Transform t, float height)
		{
			var rect = t.GetComponent<UnityEngine.RectTransform> ();
			if (rect == null) {
				return;
			}
			var newSize = rect.sizeDelta;
			newSize.y = height;
			rect.sizeDelta = newSize;
		}

		public static void SetUIHeight (this UnityEngine.RectTransform rect, float height)
		{
			if (rect == null) {
				return;
			}
			var newSize = rect.sizeDelta;
			newSize.y = height;
			rect.sizeDelta = newSize;
		}

		public static void SetUISize (this UnityEngine.Transform t, float width, float height)
		{
			var rect = t.GetComponent<UnityEngine.RectTransform> ();
			if (rect == null) {
				return;
			}
			var newSize = rect.sizeDelta;
			newSize.x = width;
			newSize.y = height;
			rect.sizeDelta = newSize;
		}

		public static void SetPositionInCanvasSpace (this UnityEngine.Transform t, UnityEngine.RectTransform rectToFollow)
		{
			// rect.center is in the rect's local space, so TransformPoint converts it to the world
			// position given to t.
			var center = rectToFollow.rect.center;
			t.position = rectToFollow.TransformPoint (center);
		}

		public static void SetAlphaRecursive (this UnityEngine.Transform t, float value)
		{
			var canvasRenderer = t.GetComponent<UnityEngine.CanvasRenderer> ();
			if (canvasRenderer != null) {
				canvasRenderer.SetAlpha (value);
			}

			// Enumerating a Transform yields its direct children, so the recursion reaches every
			// descendant.
			foreach (UnityEngine.Transform child in t) {
				child.SetAlphaRecursive (value);
			}
		}

		public static string GetHierarchy (this UnityEngine.Transform t)
		{
			if (t == null)
				return string.Empty;

			if (t.parent == null)
				return t.name;
			
			// Builds the path from the root down, e.g. Canvas/Panel/Button.
			return string.Format ("{0}/{1}", t.parent.GetHierarchy (), t.name);
		}
	}
}

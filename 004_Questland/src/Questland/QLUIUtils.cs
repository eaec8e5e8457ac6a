/*
 * Decides whether a world point lies in a horizontal band of screen x-coordinates, measured
 * through Camera.main, with the default band computed once from Screen.width on first use. Also
 * re-projects a point seen by one camera into Camera.main's world space.
 */
using UnityEngine;

namespace Questland
{
	public static class QLUIUtils
	{
		private static bool _initialized;

		private static Vector2 _bounds;

		private static void Initialize()
		{
			if (!_initialized)
			{
				// The band is cached here, so later changes to Screen.width do not affect the
				// parameterless IsInScreenRange.
				_bounds = GetScreenWidthBounds();
				_initialized = true;
			}
		}

		public static Vector2 GetScreenWidthBounds()
		{
			return GetScreenWidthBounds(Screen.width);
		}

		public static Vector2 GetScreenWidthBounds(int screenWidth)
		{
			// For width 1000 this gives (-499, 1499), reaching half a screen beyond each side.
			return new Vector2(-screenWidth / 2 + 1, (int)((float)screenWidth * 1.5f) - 1);
		}

		public static bool IsInScreenRange(Vector3 worldPosition)
		{
			Initialize();
			return IsInScreenRange(worldPosition, _bounds);
		}

		public static bool IsInScreenRange(Vector3 worldPosition, Vector2 screenBounds)
		{
			Vector2 vector = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);
			// Both limits are exclusive, and only x is tested.
			return vector.x > screenBounds.x && vector.x < screenBounds.y;
		}

		public static Vector2 WorldToCanvas(Camera camera, Vector3 position)
		{
			if (camera == null)
			{
				return Vector2.zero;
			}
			Initialize();
			if (Camera.main == null || Camera.main == camera)
			{
				return position;
			}
			Vector3 screenPoint = camera.WorldToScreenPoint(position);
			// Zeroing z places the result at zero depth from Camera.main.
			screenPoint = new Vector3(screenPoint.x, screenPoint.y, 0f);
			return Camera.main.ScreenToWorldPoint(screenPoint);
		}

		public static Vector3 CanvasToWorld(Camera camera, Vector3 position)
		{
			return position;
		}
	}
}

/*
 * A back button that runs the callback given to Initialize, but only while the scene switcher
 * allows switching and is not in a transition. Initialize pins the background's anchors to the
 * top-right corner and sets its offsets. Initialize therefore has to run before Back can do
 * anything.
 */
using UnityEngine;

namespace Questland
{
	public class BackButtonBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private RectTransform _background;

		[SerializeField]
		private RectTransform _icon;

		[SerializeField]
		private Canvas _canvas;

		private System.Action _backAction;

		private static readonly Rect Relative = new Rect(-125f, -40f, -240f, -180f);

		public void Back()
		{
			if (!GameMaster.Switcher.IsSceneSwitchingEnabled() || GameMaster.Switcher.DuringTransition())
				return;
			if (_backAction != null)
				_backAction();
		}

		public void Initialize(System.Action back)
		{
			_background.anchorMax = Vector2.one;
			_background.anchorMin = Vector2.one;
			_backAction = back;
			SetupPosition(Relative);
			SetIconScale(Vector3.one);
		}

		public void SetupRelativePosition(Rect relative)
		{
			SetupPosition(relative);
		}

		/// <summary>
		/// The rect is not read as a position and size: x and width become offsetMin, and y and
		/// height become offsetMax. Each is cut to a whole number. With Relative, offsetMin is
		/// (-125, -240) and offsetMax is (-40, -180).
		/// </summary>
		private void SetupPosition(Rect position)
		{
			var offsetMin = new Vector2((int)position.x, (int)position.width);
			var offsetMax = new Vector2((int)position.y, (int)position.height);
			_background.offsetMin = offsetMin;
			_background.offsetMax = offsetMax;
		}

		public void SetIconScale(float scale)
		{
			SetIconScale(new Vector3(scale, scale, 1));
		}

		public void SetIconScale(Vector3 scale)
		{
			_icon.localScale = scale;
		}

		public void SetDepth(int depth)
		{
			// Turning on overrideSorting makes this canvas use its own sortingOrder instead of
			// inheriting its parent's order.
			_canvas.overrideSorting = true;
			_canvas.sortingOrder = depth;
		}
	}
}

/*
 * Registers the root canvas RectTransform in a static field and, on screens with iPhone X
 * proportions, insets the canvas from the top and bottom. The inset is applied when the component
 * is enabled and again whenever client flags change.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class CanvasRootBehaviour : ExtendedMonoBehaviour
	{
		public static RectTransform RectTransform;

		[SerializeField]
		private bool _emulateIphoneXInEditor;

		/// <summary>
		/// Only the ratio of these two numbers is used: 2436 / 1125 is about 2.165, and a screen
		/// matches if its height/width ratio is within 0.02 of that.
		/// </summary>
		private const int IPHONE_X_HEIGHT = 2436;
		private const int IPHONE_X_WIDTH = 1125;

		private const int TOP_IPHONE_X_BORDER = -55;
		private const int BOTTOM_IPHONE_X_BORDER = 25;

		protected override void Awake()
		{
			// A second root logs an error but still takes over the static field.
			if (RectTransform != null)
				GLog.Error("Tried to register new canvas root rect transform, it looks like there is another instance of root canvas");

			RectTransform = GetComponent<RectTransform>();
			ListenToEvents(GameEventType.ClientFlagsUpdated);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ClientFlagsUpdated:

					UpdateRect();

					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateRect();
		}

		private void UpdateRect()
		{
			// Android never gets the inset, and the editor gets it only when
			// _emulateIphoneXInEditor is ticked.
			if (Application.platform == RuntimePlatform.Android || (GameplaySettings.IsEditor() && !_emulateIphoneXInEditor))
			{
				return;
			}

			if (GMath.AlmostEquals((float)Screen.height / Screen.width, (float)IPHONE_X_HEIGHT / IPHONE_X_WIDTH, 0.02f))
			{
				RectTransform rt = GetComponent<RectTransform>();
				if (rt == null)
				{
					return;
				}

				// A negative top offset pulls the top edge down by 55 units, and a positive bottom
				// offset raises the bottom edge by 25.
				rt.offsetMax = new Vector2(0, TOP_IPHONE_X_BORDER);
				rt.offsetMin = new Vector2(0, BOTTOM_IPHONE_X_BORDER);
			}
		}
	}
}

/*
 * Spawns the bottom menu and hero top bar from templates under an expanded canvas and exposes
 * static controls for their enabled state, sorting depth and top bar background color. The scene
 * instance registers itself in Awake; OnBottomMenuLoaded and OnTopMenuLoaded route templates to
 * it, logging an error if no instance has registered yet. Each menu is created only once and later
 * templates are ignored. Initial depths are recorded at creation so the reset methods can restore
 * them. Every static setter does nothing while its menu has not been created.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class QLInterfaceLoader : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _expandedCanvasTransform;

		public static QLBottomMenuBehaviour BottomMenu { get; private set; }
		private static        QLHeroTopBarBehaviour _topMenu;
		private static        Canvas                _topMenuCanvas;
		/// <summary>
		/// Read from the top bar Canvas sortingOrder at creation, before any SetTopMenuDepth call
		/// changes it.
		/// </summary>
		private static        int                   _topMenuInitialDepth;
		private static        int                   _bottomMenuInitialDepth;

		private static QLInterfaceLoader _instance;

		public static void ResetBottomMenuDepth()
		{
			SetBottomMenuDepth(_bottomMenuInitialDepth);
		}

		public static void SetBottomMenuDepth(int depth)
		{
			if (BottomMenu != null)
			{
				BottomMenu.SetDepth(depth);
			}
		}

		public static bool TopMenuEnabled
		{
			get { return _topMenu != null && _topMenu.IsEnabled(); }
			set
			{
				if (_topMenu == null)
				{
					return;
				}

				if (value)
				{
					_topMenu.Enable();
				}
				else
				{
					_topMenu.Disable();
				}
			}
		}

		public static bool BottomMenuEnabled
		{
			get { return BottomMenu != null && BottomMenu.IsEnabled(); }
			set
			{
				if (BottomMenu == null)
				{
					return;
				}

				if (value)
				{
					BottomMenu.Enable();
				}
				else
				{
					BottomMenu.Disable();
				}
			}
		}

		protected void Awake()
		{
			// The instance that awoke last receives the menu templates.
			_instance = this;
		}

		public static void OnBottomMenuLoaded(GameObject template)
		{
			if (_instance == null)
			{
				Log.Message(MessageType.Error, "cannot load bottom menu, instance is null");
				return;
			}

			_instance.CreateBottomMenu(template);
		}

		public static void OnTopMenuLoaded(GameObject template)
		{
			if (_instance == null)
			{
				Log.Message(MessageType.Error, "cannot load top menu, instance is null");
				return;
			}

			_instance.CreateHeroTopPanel(template);
		}

		private void CreateBottomMenu(GameObject template)
		{
			if (BottomMenu != null)
			{
				return;
			}

			if (template == null)
			{
				GLog.Warning("Given bottom menu template is null");
				return;
			}

			var bottomMenu = Instantiate(template, _expandedCanvasTransform, false);
			if (bottomMenu == null)
			{
				Log.Message(MessageType.Error, "Can't spawn bottom menu from prefab");
				return;
			}

			BottomMenu = bottomMenu.GetComponent<QLBottomMenuBehaviour>();
			if (BottomMenu == null)
			{
				Log.Message(MessageType.Warning, "Bottom menu is null");
				return;
			}

			_bottomMenuInitialDepth = BottomMenu.GetInitialDepth();
		}

		public static void ResetTopMenuDepth()
		{
			SetTopMenuDepth(_topMenuInitialDepth);
		}

		public static void SetTopMenuDepth(int depth)
		{
			if (_topMenuCanvas == null)
			{
				return;
			}

			// A nested Canvas uses its own sortingOrder only when overrideSorting is on, otherwise
			// it follows its parent.
			_topMenuCanvas.overrideSorting = true;
			_topMenuCanvas.sortingOrder    = depth;
		}

		public static Color TopMenuBackgroundColor
		{
			set
			{
				if (_topMenu == null)
				{
					return;
				}

				_topMenu.SetBackgroundColor(value);
			}
		}

		private void CreateHeroTopPanel(GameObject template)
		{
			if (_topMenu != null)
			{
				return;
			}

			if (template == null)
			{
				GLog.Warning("Given hero top bar templat is null");
				return;
			}

			var topMenu = Instantiate(template);

			if (topMenu == null)
			{
				Log.Message(MessageType.Error, "Can't spawn bottom menu from prefab");
				return;
			}

			// Attached with worldPositionStays false so the top bar keeps its prefab layout under
			// the canvas.
			topMenu.transform.SetParent(_expandedCanvasTransform, false);
			_topMenuCanvas        = topMenu.GetComponent<Canvas>();
			_topMenuInitialDepth = _topMenuCanvas.sortingOrder;
			_topMenu              = topMenu.GetComponent<QLHeroTopBarBehaviour>();
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The loader's part for the screen switcher and the popups: the 3D game views and panels of the
	/// screens, prefabs kept in the mixed graphics (an asynchronous load ends on the next tick), the
	/// static data update before a screen, and the cleaning of unused assets through the chosen
	/// resource cleaner.
	/// </summary>
	public static partial class ResourceLoader
	{
		private const string GameViewsFolder = "GameViews/";
		private const string PanelsFolder = "UUI/Panels/";
		private const string MixedGraphicsFolder = "MixedGraphics/";
		private const string PanelPrefabFormat = "UUI{0}Panel";
		private const string PanelGraphicsPrefix = "gui_panel_";

		private static Action _onUpdateDataFinished;
		private static float _lastUnloadTime;
		private static readonly List<Action> QueuedLoads = new List<Action>();

		/// <summary>Seconds since the last time unused assets were unloaded.</summary>
		public static float TimeFromLastUnloadSec
		{
			get { return Time.realtimeSinceStartup - _lastUnloadTime; }
		}

		/// <summary>
		/// Runs once a frame: the loads asked for asynchronously since the last frame are done now.
		/// </summary>
		public static void Tick()
		{
			if (QueuedLoads.Count == 0)
				return;

			var loads = QueuedLoads.ToArray();
			QueuedLoads.Clear();
			foreach (var load in loads)
				load();
		}

		/// <summary>
		/// Replaces the callback of the running static data update (null detaches it).
		/// </summary>
		public static void SetOnUpdateDataFinished(Action onFinished)
		{
			_onUpdateDataFinished = onFinished;
		}

		/// <summary>
		/// Checks the server for new static data when an update is required (or always when forced).
		/// Returns true when the check goes on after this call; onFinished then runs when it ends.
		/// Otherwise onFinished has already run and false is returned.
		/// </summary>
		public static bool UpdateStaticDataAndGraphics(Action onFinished, bool force = false)
		{
			var staticData = GameMaster.World != null ? GameMaster.World.StaticData : null;
			if (staticData == null || (!force && !staticData.IsUpdateRequired))
			{
				onFinished?.Invoke();
				return false;
			}

			_onUpdateDataFinished = onFinished;
			bool finished = false;
			staticData.CheckForNewData(() =>
			{
				finished = true;
				var callback = _onUpdateDataFinished;
				_onUpdateDataFinished = null;
				callback?.Invoke();
			});
			return !finished;
		}

		/// <summary>True when the screen has a 3D game view among the assets.</summary>
		public static bool HasGameView(SceneSwitcher.GameplayScreen screen)
		{
			return Load<GameObject>(GameViewsFolder + screen) != null;
		}

		/// <summary>Hands the template of the screen's game view to onLoaded (null when it has none).</summary>
		public static void LoadGameView(SceneSwitcher.GameplayScreen screen, Action<GameObject> onLoaded)
		{
			LoadAsync(GameViewsFolder + screen, onLoaded);
		}

		/// <summary>Hands the template of the screen's panel to onLoaded (null when it has none).</summary>
		public static void LoadGamePanel(SceneSwitcher.GameplayScreen screen, Action<GameObject> onLoaded)
		{
			string panelName, assetName;
			if (!GetGamePanelPrefabName(screen, out panelName, out assetName))
			{
				onLoaded?.Invoke(null);
				return;
			}

			LoadAsync(PanelsFolder + panelName, onLoaded);
		}

		/// <summary>
		/// The prefab of a screen's panel and the graphics holding it; false for no screen.
		/// </summary>
		public static bool GetGamePanelPrefabName(SceneSwitcher.GameplayScreen screen, out string panelName, out string assetName)
		{
			if (screen == SceneSwitcher.GameplayScreen.None)
			{
				panelName = null;
				assetName = null;
				return false;
			}

			panelName = string.Format(PanelPrefabFormat, screen);
			assetName = PanelGraphicsPrefix + panelName.ToLower();
			return true;
		}

		/// <summary>
		/// Hands the prefab kept in the graphics to onLoaded (the graphics' own prefab when no prefab
		/// is named); null when there is none.
		/// </summary>
		public static void LoadFromMixedGraphics(string graphicsName, string prefabName, Action<GameObject> onLoaded, bool loadAsync = false, bool forceSkipWarmUp = false)
		{
			if (string.IsNullOrEmpty(graphicsName))
			{
				onLoaded?.Invoke(null);
				return;
			}

			var path = MixedGraphicsFolder + graphicsName + "/" + (string.IsNullOrEmpty(prefabName) ? graphicsName : prefabName);
			if (loadAsync)
				QueuedLoads.Add(() => LoadAsync(path, onLoaded));
			else
				LoadAsync(path, onLoaded);
		}

		/// <summary>
		/// Asks the chosen resource cleaner for a clean; onFinished runs when it is done (at once when
		/// no cleaner has been chosen yet).
		/// </summary>
		public static void Clean(Action onFinished = null, bool isFromScreenSwitch = false, bool force = false)
		{
			Action finished = () =>
			{
				_lastUnloadTime = Time.realtimeSinceStartup;
				onFinished?.Invoke();
			};

			var cleaner = Cleaning.CleanerInstance;
			if (cleaner == null)
			{
				finished();
				return;
			}

			cleaner.Clean(finished, isFromScreenSwitch, force);
		}

		/// <summary>Forgets the sprites loaded by graphics ID for icons.</summary>
		public static void CleanIconBuffers()
		{
			SpritesByGraphicsId.Clear();
		}

		/// <summary>A closed popup leaves its icons behind: their buffers are dropped.</summary>
		public static void ExecuteOnPopupClosed()
		{
			CleanIconBuffers();
		}

		public static void SuppressCleaning()
		{
			Cleaning.SuppressCleaning();
		}

		public static void ResumeCleaning()
		{
			Cleaning.ResumeCleaning();
		}
	}
}

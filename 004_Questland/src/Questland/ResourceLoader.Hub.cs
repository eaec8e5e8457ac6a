using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The loader's part for the screen switcher and the popups: the 3D game views and panels of the
	/// screens, prefabs kept in the mixed graphics, the static data update before a screen, and the
	/// cleaning of unused assets (delayed while cleaning is suppressed; its callback runs on the next
	/// tick).
	/// </summary>
	public static partial class ResourceLoader
	{
		private const string GameViewsFolder = "GameViews/";
		private const string PanelsFolder = "UUI/Panels/";
		private const string MixedGraphicsFolder = "MixedGraphics/";
		private const string PanelPrefabFormat = "UUI{0}Panel";
		private const string PanelGraphicsPrefix = "gui_panel_";

		private static Action _onUpdateDataFinished;
		private static readonly List<Action> CleanFinishedCallbacks = new List<Action>();
		private static int _cleaningSuppressions;
		private static bool _cleanPending;
		private static readonly List<Action> PendingCleanCallbacks = new List<Action>();
		private static float _lastUnloadTime;

		/// <summary>Seconds since the last time unused assets were unloaded.</summary>
		public static float TimeFromLastUnloadSec
		{
			get { return Time.realtimeSinceStartup - _lastUnloadTime; }
		}

		/// <summary>
		/// Runs once a frame: hands the finished cleans to their callbacks.
		/// </summary>
		public static void Tick()
		{
			if (CleanFinishedCallbacks.Count == 0)
				return;

			var callbacks = CleanFinishedCallbacks.ToArray();
			CleanFinishedCallbacks.Clear();
			foreach (var callback in callbacks)
				callback?.Invoke();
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

			var name = string.IsNullOrEmpty(prefabName) ? graphicsName : prefabName;
			LoadAsync(MixedGraphicsFolder + graphicsName + "/" + name, onLoaded);
		}

		/// <summary>
		/// Unloads the cached assets; collects the garbage when asked. onFinished runs on the next
		/// tick. While cleaning is suppressed the clean waits for ResumeCleaning.
		/// </summary>
		public static void Clean(Action onFinished = null, bool unloadAssets = true, bool collectGarbage = true)
		{
			if (_cleaningSuppressions > 0)
			{
				_cleanPending = true;
				if (onFinished != null)
					PendingCleanCallbacks.Add(onFinished);
				return;
			}

			if (unloadAssets)
				ClearFileCache();
			CleanIconBuffers();
			if (collectGarbage)
				GC.Collect();
			_lastUnloadTime = Time.realtimeSinceStartup;

			if (onFinished != null)
				CleanFinishedCallbacks.Add(onFinished);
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
			_cleaningSuppressions++;
		}

		/// <summary>Ends all suppressions and runs the clean asked for meanwhile.</summary>
		public static void ResumeCleaning()
		{
			_cleaningSuppressions = 0;
			if (_cleanPending)
			{
				_cleanPending = false;
				Clean();
				CleanFinishedCallbacks.AddRange(PendingCleanCallbacks);
				PendingCleanCallbacks.Clear();
			}
		}
	}
}

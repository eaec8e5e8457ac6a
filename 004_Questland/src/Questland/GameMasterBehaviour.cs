/*
 * Hosts the game master in the scene. Awake builds it and starts the store and ads. Start sets up
 * the main-thread dispatcher, the monitors and other services, and keeps the object across scene
 * loads. Update and OnApplicationQuit forward to the game master. While enabled, the object
 * listens to the engine's log and passes each line to the error logger. On Android, an exception
 * also raises a reload alert.
 */
using UnityEngine;

namespace Questland
{
	public class GameMasterBehaviour : MonoBehaviour
	{
		public static bool IsAbleToReload;

		private void Awake()
		{
			GameMaster.ForceInitialize();
			gameObject.name = "GameMasterBehaviour";
			GameMaster.Instance.FetchUnityStore();
			GameMaster.Instance.InitializeAdsManager();
		}

		private void OnEnable()
		{
			Application.logMessageReceived += HandleDebugLog;
			GameMaster.SetDefaultCameraSetting();
		}

		private void OnDisable()
		{
			Application.logMessageReceived -= HandleDebugLog;
		}

		private void Start()
		{
			Tornelia.Stone.Threading.Dispatcher.InitializeOnMainThread();
			// The framework's monitors: the stalled-main-thread detector, and the performance
			// monitor while the game's profiler setting is on.
			Tornelia.Stone.PerformanceMonitoring.MonitorsBehaviour.StartMonitors(new Tornelia.Stone.PerformanceMonitoring.PerfMonitor.Config
			{
				Enabled = GameplaySettings.ProfilerEnabled.Get(),
				DeviceName = SystemInfo.deviceModel,
				DeviceID = Device.ID,
				Platform = Device.Platform == Platform.iOS ? Stone.Performance.Platform.IOS : Stone.Performance.Platform.Android,
				OSLevel = SystemInfo.operatingSystem,
				GameVersion = GameMaster.BundleVersion
			}, ErrorLogger.GetLogs);
			// Keeping the object across scene loads keeps the master's per-frame Update and quit
			// call going.
			DontDestroyOnLoad(transform.gameObject);
			Timer.GenerateTimestamp();
			AppleWatchConnector.Initialize();
			BugReporterController.Instance.ShowIfShouldBeShown();
		}

		private void Update()
		{
			// Both the scaled frame time and the real time since start are passed on every frame.
			GameMaster.Instance.Update(Time.deltaTime, Time.realtimeSinceStartup);
		}

		private void OnApplicationQuit()
		{
			GameMaster.Instance.OnApplicationQuit();
		}

		private void HandleDebugLog(string message, string stackTrace, UnityEngine.LogType type)
		{
			// The session's log keeps the engine's lines with their type.
			ErrorLogger.HandleDebugLog(message, stackTrace, type);
			if (Application.platform == RuntimePlatform.Android && type == UnityEngine.LogType.Exception)
			{
				NetworkManager.ShowAlertAndReload(
					Lexicon.GetByTextTag("I_ANDROID_EXCEPTION_RELOAD_TITLE"),
					Lexicon.GetByTextTag("I_ANDROID_EXCEPTION_RELOAD_MESSAGE"),
					Lexicon.GetByTextTag("B_RELOAD")
				);
			}
		}
	}
}

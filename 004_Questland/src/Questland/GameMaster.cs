/*
 * Sets up and holds a single game-wide object that creates and exposes the game's managers through
 * static accessors. The static constructor runs first: it chooses the storage path, starts file
 * storage, wires logging and the DI container. The instance constructor then loads settings and
 * builds the network, jobs, resource, analytics, events, alert, quest, optimization and world
 * objects. Touching any static accessor can create the instance on demand, through Instance.
 * Update is the per-frame entry point that ticks timers, network, jobs, the main-thread dispatcher
 * and resource loading in a fixed order. A finalizer marks the instance as destroyed, and Instance
 * returns null from then on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using Facebook.Unity;
using Tornelia.AntiPiracy;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using UnityEngine.Purchasing;

namespace Questland
{
    public class GameMaster
    {
        /// <summary>
        /// Set inside the instance constructor and read by Instance; stays null until the first
        /// construction.
        /// </summary>
        private static GameMaster _instance;

        /// <summary>
        /// Registers the installers listed in Flags as legal on every platform. Only on Android
        /// does it go on to store the legality result in GameplaySettings.IsLegalApk and log the
        /// installer. An empty or missing installer name is logged as INSTALLED_FROM_APK; that name
        /// is used only in the log line, not in the legality check.
        /// </summary>
        public static void AddLegalPackageInstallers()
        {
            AntiPiracy.Instance.AddLegalInstallers(Flags.LegalPackageInstallers);
            if (Application.platform != RuntimePlatform.Android)
                return;

            var installerPackageName = AntiPiracy.Instance.GetCurrentPackageInstaller();
            if (string.IsNullOrEmpty(installerPackageName))
            {
                installerPackageName = "INSTALLED_FROM_APK";
            }
            GameplaySettings.IsLegalApk.Set(AntiPiracy.Instance.IsLegal());
            GLog.StatWithoutLogs($"Android Package Installer: {installerPackageName}");
        }

        private static string _bundleVersion;
        private static string _bundleIdentifier;
        /// <summary>
        /// Set only by the finalizer; once true, Instance stops creating new objects.
        /// </summary>
        private static bool _instanceDestroyed;
        private const string VERSION_FORMAT = "v{0} [dc{1}]";
        /// <summary>
        /// Holds any failure from choosing the web request API in the static constructor, so the
        /// instance constructor can report it later through GLog.
        /// </summary>
        private static readonly Exception _webRequestsInitializationException;
        private static bool _isAppClosing;
        private SceneSwitcher _sceneSwitcher;
        private readonly Console _console;
        private readonly JobsManager _jobsManager;
        private readonly AnalyticsManager _analyticsManager;
        private readonly GameEventsManager _eventsManager;
        private readonly GameWorld _gameWorld;
        private readonly NetworkManager _networkManager;
        private readonly AlertQueue _alertQueue;
        private readonly Quests _quests;
        private readonly ResourcesManager _resourcesManager;
        private readonly OptimizationsManager _optimizationsManager;
        private readonly AssetsWarmUp _assetsWarmUp;
        private UnityStore _store;
        private AdsManager _ads;

        public static bool IsPlaying { get; set; }

        public static readonly ClientFlags Flags = new ClientFlags();

        public static bool ConsoleEnabled { get; private set; }

        /// <summary>
        /// Always true, so the static constructor sets ResourcesManager.CollectPngTimes to false.
        /// </summary>
        private static bool IsProd
        {
            get { return true; }
        }

        public static SceneSwitcher Switcher
        {
            // Lazily finds a SceneSwitcher in the loaded scene and caches it. If none exists, the
            // field stays null and the scene search runs again on the next read.
            get { return Instance._sceneSwitcher ?? (Instance._sceneSwitcher = GameObject.FindObjectOfType<SceneSwitcher>()); }
            set { Instance._sceneSwitcher = value; }
        }

        /// <summary>
        /// This accessor and the ones below all read through Instance. The first access constructs
        /// the whole object graph, and after the finalizer has run they throw
        /// NullReferenceException because Instance is null.
        /// </summary>
        public static Console Console
        {
            get { return Instance._console; }
        }

        public static JobsManager Jobs
        {
            get { return Instance._jobsManager; }
        }

        public static AnalyticsManager Analytics
        {
            get { return Instance._analyticsManager; }
        }

        public static GameEventsManager Events
        {
            get { return Instance._eventsManager; }
        }

        public static GameWorld World
        {
            get { return Instance._gameWorld; }
        }

        /// <summary>
        /// Depends on _gameWorld, which is built near the end of the constructor, so it is not
        /// usable from code that runs earlier in construction.
        /// </summary>
        public static Hero Hero
        {
            get { return Instance._gameWorld.Hero; }
        }

        public static NetworkManager Network
        {
            get { return Instance._networkManager; }
        }

        public static AlertQueue Alerts
        {
            get { return Instance._alertQueue; }
        }

        public static Quests Quests
        {
            get { return Instance._quests; }
        }

        public static ResourcesManager Resources
        {
            get { return Instance._resourcesManager; }
        }

        /// <summary>
        /// Null until FetchUnityStore has been called.
        /// </summary>
        public static UnityStore Store
        {
            get { return Instance._store; }
        }

        /// <summary>
        /// Null until InitializeAdsManager has been called.
        /// </summary>
        public static AdsManager Ads
        {
            get { return Instance._ads; }
        }

        public static OptimizationsManager Optimization
        {
            get { return Instance._optimizationsManager; }
        }

        public static AssetsWarmUp AssetsWarmUp
        {
            get { return Instance._assetsWarmUp; }
        }

        /// <summary>
        /// Computed once and cached. In the editor, with UseLatestGraphics on, the fourth
        /// dot-separated part is bumped and every later part is zeroed. For example, "1.2.3.4.5"
        /// becomes "1.2.3.5.0". The version must then have at least four parts and a numeric fourth
        /// part, or Split/int.Parse throws.
        /// </summary>
        public static string BundleVersion
        {
            get
            {
                if (_bundleVersion == null)
                {
                    _bundleVersion = GetBundleVersion();
                    if (GameplaySettings.IsEditor() && GameplaySettings.UseLatestGraphics.Get())
                    {
                        var split = _bundleVersion.Split('.');
                        split[3] = (int.Parse(split[3]) + 1).ToString();
                        for (var i = 4; i < split.Length; i++)
                        {
                            split[i] = 0.ToString();
                        }
                        _bundleVersion = string.Join('.'.ToString(), split);
                    }
                }
                return _bundleVersion;
            }
        }

        public static string GetVersionWithRegion()
        {
            return string.Format(VERSION_FORMAT, BundleVersion, (int)GameplaySettings.Region.Get());
        }

        /// <summary>
        /// Returns whatever Version.GetBundleIdentifier gives, via GetBundleVersionAndroid, on
        /// every platform.
        /// </summary>
        private static string GetBundleVersion()
        {
            return GetBundleVersionAndroid();
        }

        private static string GetBundleVersionItemTool()
        {
            return "2.1.0";
        }

        private static string GetBundleVersionAndroid()
        {
            return Version.GetBundleIdentifier();
        }

        /// <summary>
        /// Caches Application.identifier on first read.
        /// </summary>
        public static string BundleIdentifier
        {
            get
            {
                if (_bundleIdentifier == null)
                {
                    _bundleIdentifier = Application.identifier;
                }
                return _bundleIdentifier;
            }
        }

        /// <summary>
        /// Creates the instance lazily on first use. The constructor also assigns _instance itself,
        /// so the assignment below stores the same object again. After destruction it logs an error
        /// with the current stack trace and returns null instead of creating a replacement.
        /// </summary>
        public static GameMaster Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                if (!_instanceDestroyed)
                {
                    _instance = new GameMaster();
                    return _instance;
                }
                Log.Message(MessageType.Error, "getting game master instance after destroy:\n", Environment.StackTrace);
                return null;
            }
        }

        public static bool IsInstanceCreated()
        {
            return _instance != null;
        }

        /// <summary>
        /// Runs before the first use of any GameMaster member. The order matters: the storage path
        /// must be resolved and FileStorage initialized before settings are loaded. ErrorLogger
        /// must be initialized before GLog routes its output to it. Di must be initialized before
        /// the instance constructor resolves ItemsIndex.
        /// </summary>
        static GameMaster()
        {
            GLog.Info("GameMaster static constructor calling...");
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                WebRequestFactory.Default.SendCompressHeader = false;
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                WebRequestFactory.Default.SendCompressHeader = false;
            }
            // A failure here is kept instead of thrown, so that setting up the storage and logging
            // below still proceeds.
            try
            {
                NetworkManager.CurrentWebRequestApi = QuestlandWebRequestApi.DotNet;
            }
            catch (Exception e)
            {
                _webRequestsInitializationException = e;
            }
            var persistentDataPath = GetPersistentDataPath();
            FileStorage.Initialize(persistentDataPath);

            ErrorLogger.ForceStaticInitialization();

            // The AfterLoad hook is installed here, before GameplaySettings.Load runs in the
            // instance constructor, so that stored settings pass through ConvertFromOld when they
            // load.
            StoredSettings.Default.AfterLoad = GameplaySettings.ConvertFromOld;
            // Routes GLog's info, warning and error output through LogMessage, which keeps Unity
            // Debug calls on the main thread. Stats and debug logs go to ErrorLogger, and verbose
            // mode follows the LogVerbose setting at call time.
            GLog.Initialize(new GLog.Config
            {
                ErrorLogger = (message, storeLogs) => { ErrorLogger.HandleDebugLog(message, null, LogType.Log); },
                StatLogger = ErrorLogger.LogStat,
                IsVerboseMode = () => GameplaySettings.LogVerbose.Get(),
                LogInfo = LogInfo,
                LogWarning = LogWarning,
                LogError = LogError,
                MaxServerResponseMessage = 10000
            }
                );

            ResourcesManager.CollectPngTimes = !IsProd;
            Di.Initialize();
            GLog.Info("GameMaster static constructor called!");
            GLog.Info($"Initialized Persistent Data Path to: {persistentDataPath} (Application.persistentDataPath was: \'{Application.persistentDataPath}\')");
        }

        /// <summary>
        /// The timestamp, time, settings load and log-file cleanup run on every construction, even
        /// when an instance already exists and the constructor returns early.
        /// </summary>
        public GameMaster()
        {
            Timer.GenerateTimestamp();
            Tornelia.Stone.Utils.Time.Initialize();
            GameplaySettings.Load();
            FileCleaner.RemoveOldLogFiles();

            // ConsoleEnabled is forced to false here, so the console creation, command
            // registration and log hook below are skipped.
            ConsoleEnabled = false;
            if (!RuntimeCheck.IsNull(_instance))
            {
                return;
            }
            // Must come before any static accessor is used further down, such as Optimization or
            // Network, because those read through Instance and would otherwise start a second
            // construction.
            _instance = this;

            if (ConsoleEnabled)
            {
                _console = new Console();
                DefinedConsoleCommands.Register();
            }

            _networkManager = new NetworkManager();
            _jobsManager = new JobsManager();
            // Download concurrency comes from Settings based on the device's memory class.
            // AlternativeBundleLoading is null, because IsUsingLocalBundles returns false.
            _resourcesManager = new Tornelia.Stone.Resources.ResourcesManager(new Tornelia.Stone.Resources.ResourcesManager.Config
            {
                OnShowAlertAndReload = message => NetworkManager.ShowAlertAndReload(HTTPRequest.ErrorType.ServerError, message),
                GraphicsQualityName = ServerDictionary.GetGraphicsQualityName(Device.GraphicsQuality),
                PlatformName = ServerDictionary.GetPlatformGraphicName(Device.Platform),
                MaxConcurrentDownloads = Settings.GetConcurrentGraphicsDownloads(),
                MaxConcurrentPacksDownloads = Settings.GetConcurrentPacksDownloads(),
                Timestamper = TimestampGenerator.Instance,
                AlternativeBundleLoading = GetAlternativeBundleLoading(),
                RefreshAssetsList = RefreshAssetsList,
                ProduceThreadedCallStacks = false
            });
            _analyticsManager = new AnalyticsManager();
            _eventsManager = new GameEventsManager();
            _alertQueue = new AlertQueue();
            _quests = new Quests();
            _optimizationsManager = new OptimizationsManager();
            _assetsWarmUp = new AssetsWarmUp(new ResourceLoaderWrapper(), new CouroutineRunnerDefault());

            QLNetworkDiagnostics.Initialize();
            QLFirebaseAnalytics.Initialize();
            QLAchievements.Initialize();

            FileStorage.Default.OnDiskFullEvent += DefaultOnOnDiskFullEvent;

            if (ConsoleEnabled)
            {
                Application.logMessageReceived += Console.HandleDebugLog;
                Console.OnCustomCommand = cmd => { Network.SendRequest(new ConsoleCustomCommandRequest(cmd)); };
            }

            // The game world is created after the other managers it may depend on.
            _gameWorld = new GameWorld();
            if (_webRequestsInitializationException != null)
            {
                GLog.Error("Error while setting default WebRequestApi: " + QuestlandWebRequestApi.DotNet, _webRequestsInitializationException);
            }

            // Reads _optimizationsManager through Instance, which works because _instance was
            // already set above.
            Optimization.Initialize();
            RegisterURLActions();
            InitAndroid();

            // Uses the DI container that the static constructor initialized.
            Di.Resolve<ItemsIndex>().Initialize();
        }

        public static bool IsUsingLocalBundles()
        {
            return false;
        }

        /// <summary>
        /// Returns the editor loader only when local bundles are used. Otherwise it returns null,
        /// so ResourcesManager keeps its normal loading.
        /// </summary>
        public ResourcesManager.LoadAssetBundle GetAlternativeBundleLoading()
        {
            if (IsUsingLocalBundles())
            {
                return LoadAssetBundleEditor;
            }
            return null;
        }

        /// <summary>
        /// Runs when the object is garbage-collected. It sets the destroyed flag and unhooks the
        /// console only if the console was enabled.
        /// </summary>
        ~GameMaster()
        {
            _instanceDestroyed = true;
            if (!ConsoleEnabled)
            {
                return;
            }
            Console.OnCustomCommand = null;
            Application.logMessageReceived -= Console.HandleDebugLog;
        }

        /// <summary>
        /// Per-frame tick. The timestamp is regenerated before the timers update, so they see the
        /// current frame's time. Server time is advanced only when the ServerTimestampSync flag is
        /// on. Dispatcher.TickOnMainThread runs before the resource ticks in each frame.
        /// </summary>
        public void Update(double deltaTime, double realtimeSinceStartup)
        {
            ErrorLogger.Update(deltaTime);
            if (Flags.ServerTimestampSync)
            {
                ServerTimestamp.Tick(deltaTime, realtimeSinceStartup);
            }
            NotificationManager.CheckForNotifications();
            Timer.GenerateTimestamp();
            Timer.UpdateTimers();
            FaceCameraBehaviour.FaceCameraCalulation();

            Network.Update();
            if (_jobsManager != null)
            {
                _jobsManager.TickEveryFrame();
            }

            Dispatcher.TickOnMainThread();
            Resources.Tick();
            ResourceLoader.Tick();
            QuestlandBestHTTP.Update();
        }

        // Removes Popups, clears Controllers
        public static void CleanGUIElements()
        {
            // The Switcher getter may search the scene; the null check covers scenes with no
            // SceneSwitcher.
            PopupManager.Instance.Clear(true, true);
            if (Switcher != null)
            {
                Switcher.Clear(true);
            }
        }

        public void OnApplicationQuit()
        {
            if (_resourcesManager != null)
            {
                _resourcesManager.OnApplicationQuit();
            }
        }

        /// <summary>
        /// The first call creates the store, and each later call refreshes the existing one.
        /// </summary>
        public void FetchUnityStore()
        {
            if (_store != null)
            {
                _store.Refresh();
            }
            else
            {
                _store = new UnityStore();
            }
        }

        /// <summary>
        /// Repeated calls do nothing once the ads manager exists, so Initialize runs at most once
        /// per GameMaster instance.
        /// </summary>
        public void InitializeAdsManager()
        {
            if (_ads != null)
                return;

            _ads = new AdsManager();
            _ads.Initialize();
        }

        private static void LogInfo(object message)
        {
            LogMessage(UnityEngine.Debug.Log, message);
        }

        private static void LogWarning(object message)
        {
            LogMessage(UnityEngine.Debug.LogWarning, message);
        }

        private static void LogError(object message)
        {
            LogMessage(UnityEngine.Debug.LogError, message);
        }

        /// <summary>
        /// Calls the Unity logging method directly on the main thread. From any other thread it
        /// queues the call through Dispatcher.InvokeAsync, so a message from a worker thread is
        /// delayed rather than logged immediately.
        /// </summary>
        private static void LogMessage(Action<object> targetMethod, object message)
        {
            if (Dispatcher.IsMainThread)
            {
                targetMethod(message);
            }
            else
            {
                Dispatcher.InvokeAsync(() => targetMethod(message));
            }
        }

        /// <summary>
        /// Calls to this method are dropped at compile time unless the NEVER_DEFINED symbol is
        /// defined.
        /// </summary>
        [Conditional("NEVER_DEFINED")]
        private static void ProcessMessage(ref object message)
        {
        }

        /// <summary>
        /// Passed to ResourcesManager as its RefreshAssetsList callback; it reloads static data and
        /// graphics and invokes finished when done.
        /// </summary>
        private void RefreshAssetsList(Action finished)
        {
            ResourceLoader.UpdateStaticDataAndGraphics(finished, true);
        }

        private void RegisterURLActions()
        {
            InitializeLaunchUrl();
        }

        private void InitializeLaunchUrl()
        {
        }

        /// <summary>
        /// Game services wrapper setup happens only on Android.
        /// </summary>
        private void InitAndroid()
        {
            if (Application.platform != RuntimePlatform.Android)
                return;

            GPGWrapper.Initialize();
        }

        /// <summary>
        /// Returns early when Camera.main is null, for example while the application is closing.
        /// Production clears only depth; other builds fill the background with magenta.
        /// </summary>
        public static void SetDefaultCameraSetting()
        {
            if (Camera.main == null)
            {
                GLog.Info("Camera.main is null (is application closing?)");
                return;
            }
            if (GameplaySettings.IsProd())
            {
                Camera.main.clearFlags = CameraClearFlags.Depth;
            }
            else
            {
                Camera.main.clearFlags = CameraClearFlags.SolidColor;
                Camera.main.backgroundColor = Color.magenta;
            }
        }

        /// <summary>
        /// On Android devices whose model name starts with the checked prefix, the app's files
        /// directory is read through JNI as a canonical path and used instead of
        /// Application.persistentDataPath. Settings are copied there first, because this runs in
        /// the static constructor before FileStorage and the settings are initialized.
        /// </summary>
        private static string GetPersistentDataPath()
        {
            if (Device.Platform == Platform.Android && SystemInfo.deviceModel.ToLower().StartsWith("motorola"))
            {
                var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
                var context = activity.Call<AndroidJavaObject>("getApplicationContext");
                var filesDir = context.Call<AndroidJavaObject>("getFilesDir");
                var filesDirCanonicalPath = filesDir.Call<string>("getCanonicalPath");

                TransferOldSettings(filesDirCanonicalPath);

                return filesDirCanonicalPath;
            }
            return Application.persistentDataPath;
        }
        
        /// <summary>
        /// Uses its own FileStorage objects for the old and new roots, because the default storage
        /// is not initialized yet. Each of the two settings files is copied only when it is missing
        /// at the new path and present at the old one, so existing data is never overwritten. If
        /// both roots are the same directory, nothing is copied. Any exception is logged as a
        /// warning, so startup continues with whatever was transferred.
        /// </summary>
        private static void TransferOldSettings(string newStoragePath)
        {
            try
            {
                var fileSystem = new FileSystem();
                var oldFileStorage = new FileStorage(new ConcurrentFilesManager(fileSystem), fileSystem,
                    new TimestampGeneratorMock(), null, Application.persistentDataPath);
                var oldSettings = StoredSettings.CreateDefaultSettingsObject(oldFileStorage);

                var newFileStorage = new FileStorage(new ConcurrentFilesManager(fileSystem), fileSystem,
                    new TimestampGeneratorMock(), null, newStoragePath);
                var settings = StoredSettings.CreateDefaultSettingsObject(newFileStorage);

                if (!newFileStorage.FileExistsRelativePath(settings.FileName) &&
                    oldFileStorage.FileExistsRelativePath(oldSettings.FileName))
                {
                    var settingsBytes = oldFileStorage.LoadFile(oldSettings.FileName, false, false);
                    FileStorageExtensions.SaveFile(newFileStorage, settings.FileName, settingsBytes, null, false, false);
                    GLog.Info("New settings moved!");
                }

                if (!newFileStorage.FileExistsRelativePath(settings.OldFileName) &&
                    oldFileStorage.FileExistsRelativePath(oldSettings.OldFileName))
                {
                    var settingsBytes = oldFileStorage.LoadFile(oldSettings.OldFileName, false, false);
                    FileStorageExtensions.SaveFile(newFileStorage, settings.OldFileName, settingsBytes, null, false, false);
                    GLog.Info("Old settings moved!");
                }
            }
            catch (Exception e)
            {
                GLog.Warning($"Could not transfer old settings: {e}");
            }
        }

        /// <summary>
        /// A one-way flag; nothing shown here resets it to false after SetAppIsClosing.
        /// </summary>
        public static bool IsAppClosing()
        {
            return _isAppClosing;
        }

        public static void SetAppIsClosing()
        {
            _isAppClosing = true;
        }

        /// <summary>
        /// Calling this empty static method is enough to run the static constructor, if it has not
        /// run yet.
        /// </summary>
        public static void ForceInitialize()
        {
        }

/// <summary>
/// The fallback loader used only when IsUsingLocalBundles is true; it just warns and reports
/// failure by returning false.
/// </summary>
private bool LoadAssetBundleEditor(AssetBundleInfo info, Action<ResourceInfo> callback, Action<float> progress)
{
    GLog.Warning("Tried to use alternative bundle loading in non-editor environment");
    return false;
}

        /// <summary>
        /// Subscribed to FileStorage's disk-full event in the constructor; only critical events
        /// show the reload alert, and other events are ignored.
        /// </summary>
        private void DefaultOnOnDiskFullEvent(object sender, DiskFullEventArgs diskFullEventArgs)
        {
            if (diskFullEventArgs.IsCritical)
            {
                NetworkManager.ShowAlertAndReload("NOT ENOUGH SPACE", "Oops... Your disk is almost full." + Environment.NewLine + "Please make some free space on your device to continue playing.",
                    button: "RELOAD"
                );
            }
        }

        /// <summary>
        /// Maps the device memory class to download limits. High allows 15 graphics downloads and 2
        /// packs, Medium allows 3 and 2, and Low or any other value allows 1 and 1.
        /// </summary>
        private static class Settings
        {
            // Memory efficiency - High
            private const int MAX_CONCURRENT_DOWNLOADS_MEM_HIGH = 15;
            // Memory efficiency - Medium
            private const int MAX_CONCURRENT_DOWNLOADS_MEM_MED = 3;
            // Memory efficiency - Low
            private const int MAX_CONCURRENT_DOWNLOADS_MEM_LOW = 1;

            // Memory efficiency - High
            private const int MAX_CONCURRENT_PACKS_MEM_HIGH = 2;
            // Memory efficiency - Medium
            private const int MAX_CONCURRENT_PACKS_MEM_MED = 2;
            // Memory efficiency - Low
            private const int MAX_CONCURRENT_PACKS_MEM_LOW = 1;

            public static int GetConcurrentGraphicsDownloads()
            {
                var memoryEfficiency = Device.GetMemoryEfficiency();
                switch (memoryEfficiency)
                {
                    case Device.MemoryEfficiency.High:
                        return MAX_CONCURRENT_DOWNLOADS_MEM_HIGH;
                    case Device.MemoryEfficiency.Medium:
                        return MAX_CONCURRENT_DOWNLOADS_MEM_MED;
                    default:
                        return MAX_CONCURRENT_DOWNLOADS_MEM_LOW;
                }
            }

            public static int GetConcurrentPacksDownloads()
            {
                var memoryEfficiency = Device.GetMemoryEfficiency();
                switch (memoryEfficiency)
                {
                    case Device.MemoryEfficiency.High:
                        return MAX_CONCURRENT_PACKS_MEM_HIGH;
                    case Device.MemoryEfficiency.Medium:
                        return MAX_CONCURRENT_PACKS_MEM_MED;
                    default:
                        return MAX_CONCURRENT_PACKS_MEM_LOW;
                }
            }
        }
    }
}

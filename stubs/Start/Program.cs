// Stands in for the engine's part at launch: it builds the boot scene's objects (a GameMasterBehaviour
// and a SceneSwitcher), starts the stand-in game server on 127.0.0.1, points the game's server
// setting at it and runs the engine's frame loop for the given number of frames. The engine's log and
// the game's own log go to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameServerStandIn;
using Questland;
using UnityEngine;

namespace GameStart
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [frames] [data folder] [device folder]. Frames default to 600; the data folder
        /// defaults (when not given or empty) to the server's data files copied next to the program. The device folder holds
        /// the game's saved data of a device that played before, copied into the game's data folder.
        /// </summary>
        public static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 600;
            var dataFolder = args.Length > 1 && args[1].Length > 0 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");

            using (var server = new LocalGameServer(dataFolder))
            {
                server.Start();

                if (args.Length > 2)
                {
                    CopyFolder(args[2], Path.GetDirectoryName(Application.persistentDataPath));
                }
                // The program runs as the device that the game's Device maps this machine to.
                Application.platform = RuntimePlatform.Android;
                CreateBootScene(server.Address);

                EngineLoop.Run(frames);

                PrintWorld();
                EngineLoop.Quit();
            }
            return 0;
        }

        /// <summary>
        /// The screens' prefabs come from the asset bundles: the loading screen's (with its region
        /// list and the list's region slot), the world screen's and its buttons' badge are blank ones
        /// holding their scripts. The world screen's prefab is saved inactive: the switcher enables
        /// its copy once the screen is current. The other placeholders follow (Placeholders).
        /// </summary>
        public static void RegisterScreens()
        {
            if (Resources.Load<GameObject>("UUI/Panels/UUILoadingPanel") != null)
                return;
            var loading = Prefabs.Register("UUI/Panels/UUILoadingPanel", typeof(QLLoadingPanelBehaviour));
            var regions = Prefabs.Create(typeof(QLRegionSelectionBehaviour));
            regions.transform.SetParent(loading.transform, false);
            regions.SetActive(true);
            SetSceneReference(regions.GetComponent<QLRegionSelectionBehaviour>(), "_regionSlot", Prefabs.Create(typeof(QLRegionSlotBehaviour)));
            SetSceneReference(loading.GetComponent<QLLoadingPanelBehaviour>(), "_regionSelector", regions);
            Prefabs.Register("UUI/Panels/UUIWorldPanel", typeof(QLWorldPanelBehaviour), false);
            Placeholders.RegisterAll();
        }

        private static string _serverAddress;

        /// <summary>
        /// The game's own server setting: the worker lists the server may send ("workers_ips", used
        /// by address, and the worker hosts), and the content host lists (by address and by name);
        /// all hold only the stand-in's address. The lists are those of the region in use: a region
        /// set later gets the same setting (see CreateBootScene).
        /// </summary>
        public static void PointGameAtServer(string address)
        {
            _serverAddress = address;
            // The worker host list too, which the game falls back to after a failed request.
            NetworkSettings.UpdateFullWorkers(new List<string> { address });
            NetworkSettings.ForceWorkerIP();
            NetworkSettings.UpdateWorkersIPs(new List<string> { address });
            // The content host by name too, which the game uses after a reset of its network settings.
            NetworkSettings.ClearCdnDomains();
            NetworkSettings.AddCdnDomain(address);
            NetworkSettings.ClearCdnIPs();
            NetworkSettings.AddCdnIP(address);
            NetworkSettings.ForceCdnIP();
            Debug.Log("game server setting: " + NetworkSettings.GetWorkerURL());
        }

        /// <summary>
        /// The boot scene: the engine creates its objects and calls Awake on each as it is made. The
        /// game master comes first and the game's server setting is pointed at the address before
        /// any request; the managers that the scene holds beside it (tweens, alerts and the alert
        /// popup, popups, icon pools, avatars and the avatars manager, the profiler, hero bodies,
        /// the tutorial, the support desk, the root canvas with the interface loader, the screen
        /// switcher) follow, their scene references blank objects. The placeholders of the game's art are registered first.
        /// </summary>
        public static void CreateBootScene(string serverAddress)
        {
            RegisterScreens();
            var gameMaster = new GameObject("GameMasterBehaviour");
            gameMaster.AddComponent<GameMasterBehaviour>();

            PointGameAtServer(serverAddress);
            // Each region the player picks is pointed at the stand-in as its lists come in use.
            var regionSet = GameplaySettings.Region.AfterSet;
            GameplaySettings.Region.AfterSet = region => { regionSet(region); PointGameAtServer(_serverAddress); };
            // The game's own log in full (its verbose setting), beside the engine's.
            GameplaySettings.LogVerbose.Set(true);

            // The tweens' manager ("add it to the scene to be able to use tweens"); its class is
            // internal to the game, so the scene names it by type, as the engine does.
            var tweens = new GameObject("TweensManager");
            tweens.AddComponent(typeof(GameMaster).Assembly.GetType("Tornelia.Stone.TweensManager", true));

            var alerts = Prefabs.Create(typeof(AlertManager));
            SetSceneReference(alerts.GetComponent<AlertManager>(), "_alertPrefab",
                Prefabs.Create(typeof(QLAlertBehaviour)).GetComponent<RectTransform>());
            alerts.SetActive(true);
            // The alert popup (the game's alerts, a reload's too): its script on a canvas with a canvas group, which it fades in and out,
            // and its three buttons under its grid, each reporting its press.
            Placeholders.Popup<QLPopupBehaviour>(PopupType.Alert, popup => Placeholders.Set(popup, "_buttons",
                new UnityEngine.Events.UnityAction[] { popup.Button1Pressed, popup.Button2Pressed, popup.Button3Pressed }.Select(press =>
                {
                    var button = Placeholders.ChildOf<QLButtonLoader>((Component)Placeholders.Get(popup, "_grid"));
                    UnityEditor.Events.UnityEventTools.AddPersistentListener((UnityEngine.Events.UnityEvent)Placeholders.Get(button, "_onClick"), press);
                    return button;
                }).ToArray()));
            Prefabs.Create(typeof(PopupManager)).SetActive(true);
            // The item icons' pools, the heroes' avatars (a blank default picture) and the
            // session's profiler, which reads how the previous session ended.
            Prefabs.Create(typeof(PoolsManagerBehaviour)).SetActive(true);
            var avatars = Prefabs.Create(typeof(HeroAvatarGetter));
            SetSceneReference(avatars.GetComponent<HeroAvatarGetter>(), "_defaultHeroAvatar", new Texture2D(1, 1));
            avatars.SetActive(true);
            // The avatars manager composes the heroes' portraits on copies of its generator prefab,
            // which holds the body's, the hair's and the default material it tints and draws with.
            var avatarsManager = Prefabs.Create(typeof(AvatarsManager));
            var generator = Prefabs.Create(typeof(RuntimeAvatarGeneratorBehaviour)).GetComponent<RuntimeAvatarGeneratorBehaviour>();
            foreach (var field in new[] { "_bodyMaterial", "_hairMaterial", "_defaultMaterial" })
                SetSceneReference(generator, field, new Material((Shader)null));
            SetSceneReference(avatarsManager.GetComponent<AvatarsManager>(), "_avatarGenerator", generator);
            avatarsManager.SetActive(true);
            new GameObject("RuntimeProfiler").AddComponent<RuntimeProfiler>();
            var bodies = Prefabs.Create(typeof(HeroBodiesManager));
            // The hero's body renderer prefab holds no body: the body is loaded for the hero.
            var bodyRenderer = Prefabs.Create(typeof(HeroBodyBehaviour));
            SetSceneReference(bodyRenderer.GetComponent<HeroBodyBehaviour>(), "HeroBody", null);
            // Other heroes' bodies (an opponent's) come from the same renderer prefab.
            SetSceneReference(bodies.GetComponent<HeroBodiesManager>(), "_heroBodyPrefab", bodyRenderer.GetComponent<HeroBodyBehaviour>());
            SetSceneReference(bodies.GetComponent<HeroBodiesManager>(), "_heroBodyRendererPrefab", bodyRenderer);
            bodies.SetActive(true);
            // The tutorial's highlighter and dialogue fade in and out through their canvas groups.
            var tutorials = Prefabs.Create(typeof(QLTutorialManager));
            foreach (var field in new[] { "_widgetHighlighter", "_npcDialog" })
                ((Component)tutorials.GetComponent<QLTutorialManager>().GetType().GetField(field, System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic).GetValue(tutorials.GetComponent<QLTutorialManager>())).gameObject.AddComponent<CanvasGroup>();
            // The highlighter's background button: a tap beside a highlighted area closes the highlight.
            var highlighter = tutorials.GetComponentInChildren<QLTutorialHighlighter>(true);
            var background = new GameObject("background").AddComponent<UnityEngine.UI.Button>();
            background.transform.SetParent(highlighter.transform, false);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(background.onClick, highlighter.Close);
            ((List<UnityEngine.UI.Button>)Placeholders.Get(highlighter, "_bgButtons")).Add(background);
            tutorials.SetActive(true);
            new GameObject("Helpshift").AddComponent<QLHelpshiftBehaviour>();
            // The root canvas and, under it, the interface loader, which spawns the bottom and top
            // menus under its expanded canvas once they are loaded.
            var canvasRoot = Prefabs.Create(typeof(CanvasRootBehaviour));
            var interfaceLoader = Prefabs.Create(typeof(QLInterfaceLoader));
            interfaceLoader.transform.SetParent(canvasRoot.transform, false);
            interfaceLoader.SetActive(true);
            canvasRoot.SetActive(true);
            // The switcher's test decoration and skills stay empty in the scene.
            var switcher = Prefabs.Create(typeof(SceneSwitcher));
            foreach (var field in new[] { "TestBattleDecoration", "TestActiveSkill", "TestPassiveSkill" })
                SetSceneReference(switcher.GetComponent<SceneSwitcher>(), field, null);
            switcher.SetActive(true);
        }

        /// <summary>
        /// What the engine's scene loader does for a [SerializeField] reference of a scene object.
        /// </summary>
        private static void SetSceneReference(object component, string field, object value)
        {
            var info = component.GetType().GetField(field, System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            info.SetValue(component, value);
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private static void PrintWorld()
        {
            // How the previous session on this device ended (the game's check of its stored log), and the errors logged in this one.
            Debug.Log("previous session crashed: " + RuntimeProfiler.AppCrashedPreviousSession);
            Debug.Log("logged errors: " + ErrorLogger.LoggedErrorsCount);
            Debug.Log("screen: " + GameMaster.Switcher.CurrentScreen);
            var hero = GameMaster.World != null ? GameMaster.Hero : null;
            if (hero == null)
            {
                Debug.Log("no hero in the world");
                return;
            }
            Debug.Log(string.Format(CultureInfo.InvariantCulture, "hero: {0}, level {1}", hero.Stats.Name, hero.Stats.Level));
            foreach (var item in GameMaster.World.Items.GetAllItems())
            {
                Debug.Log(string.Format(CultureInfo.InvariantCulture, "item {0}: {1}, level {2}", item.ID, item.Name, item.Level));
            }
        }
    }
}

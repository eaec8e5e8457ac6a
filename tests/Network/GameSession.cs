using System;
using System.IO;
using System.Threading;
using GameServerStandIn;
using Questland;
using Tornelia.Stone.Network;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are one per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Network.Tests
{
    /// <summary>
    /// The game as the start program joins it: the boot scene's objects (made once), and the
    /// game's server setting pointed at a stand-in server on 127.0.0.1 answering from a data folder
    /// of the tests (relative to the test output, e.g. "Network/data").
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        /// <summary>Each test run saves the game's data in a folder of its own.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void OwnDataFolder()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>A copy of an area's data folder whose answer to the path a test changes (a long list of its own).</summary>
        internal static string DataWith(string folder, string answer, Action<System.Text.Json.Nodes.JsonNode> change)
        {
            var root = Path.Combine(AppContext.BaseDirectory, folder);
            var copy = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(copy, Path.GetRelativePath(root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(root, answer + ".json")));
            change(json["data"]);
            File.WriteAllText(Path.Combine(copy, answer + ".json"), json.ToJsonString());
            return copy;
        }

        public readonly LocalGameServer Server;

        public GameSession(string dataFolder)
        {
            Server = new LocalGameServer(Path.Combine(AppContext.BaseDirectory, dataFolder)) { Log = _ => { } };
            Server.Start();
            if (UnityEngine.Object.FindObjectOfType<GameMasterBehaviour>() == null)
            {
                GameStart.Program.CreateBootScene(Server.Address);
                // The boot's loading screen is shown before the test's own requests: its flow starts
                // on the device's settings as they are at launch, not on a token the test's init saves.
                WaitFor("the boot's loading screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Loading && !GameMaster.Switcher.DuringTransition());
            }
            else
                GameStart.Program.PointGameAtServer(Server.Address);
            // What the loading screen does for the world before the hero is loaded: the hero's body.
            HeroBodiesManager.Instance.Initialize();
            // Requests an earlier test left queued or retrying went to its server: they are dropped,
            // as a reload drops them.
            GameMaster.Network.ClearRequestQueue();
            // So are the heroes' avatars its screens asked for, whose next batch would go out a
            // frame or two on, to this test's server.
            typeof(HeroAvatars).GetMethod("Clear", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Di.Resolve<HeroAvatars>(), null);
            EngineLoop.RunFrame();
            if (Questland.NetworkManager.IsReloading)
            {
                // A reload that an earlier test left waiting on its alert goes on as the alert's
                // button would take it: to the loading screen, the alert closed.
                typeof(Questland.NetworkManager).GetMethod("ReloadInternal", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
                PopupManager.Instance.CloseAllPopups();
                WaitFor("the reload to end", () => !Questland.NetworkManager.IsReloading);
            }
        }

        /// <summary>Sends the request through the game's network and runs frames until it ends.</summary>
        public T Send<T>(T request) where T : HTTPRequest
        {
            var answered = false;
            GameMaster.Network.SendRequest(request, r => answered = true);
            WaitFor("the answer to " + request.URL(), () => answered || request.Parsed || !request.IsSucces());
            return request;
        }

        /// <summary>Runs the engine's frames until the condition holds (ten seconds at most).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                EngineLoop.RunFrame();
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>
        /// Runs the engine's frames until the condition holds, giving a slow or busy machine room
        /// (thirty seconds); a wait that runs out fails the test, naming what it waited for.
        /// </summary>
        public static void WaitFor(string what, Func<bool> condition, double seconds = 30)
        {
            Assert.True(RunUntil(condition, seconds), "waited " + seconds + " s for " + what);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}

/*
 * Loads text assets through ResourceLoader from files written under the Resources folder and
 * streaming assets, then drives engine frames until the callbacks arrive. ResourceLoader keeps its
 * own cache above the engine's. Only after ClearFileCache does Resources.UnloadUnusedAssets let an
 * edited file be read again. The last test also sets a layer on a tree of objects.
 */
using System;
using System.Collections;
using System.IO;
using Questland;
using UnityEngine;
using Xunit;

namespace GameFramework.Tests
{
    public class CoroutineHost : MonoBehaviour
    {
    }

    [Collection("Framework engine frames")]
    public class ResourceTests
    {
        /// <summary>
        /// GAME_RESOURCES_DIR, when set and not empty, takes the place of the Resources folder
        /// beside the test binaries.
        /// </summary>
        private static string ResourcesRoot()
        {
            var env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
            return string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "Resources") : env;
        }

        [Fact]
        public void AnAssetIsLoadedByItsPathCachedAndAMissingOneGivesNull()
        {
            var folder = Path.Combine(ResourcesRoot(), "framework_tests");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "greeting.txt"), "hello from the resources");

            TextAsset first = null, second = null, missing = null;
            var missingCalled = false;
            // Two loads of the same path end with the same TextAsset instance.
            ResourceLoader.LoadAsync<TextAsset>("framework_tests/greeting", a => first = a);
            ResourceLoader.LoadAsync<TextAsset>("framework_tests/greeting", a => second = a);
            // A path with no file still calls back, with null.
            ResourceLoader.LoadAsync<TextAsset>("framework_tests/nothing_here", a => { missing = a; missingCalled = true; });
            // As an asynchronous load, the asset comes on a later frame.
            Assert.Null(first);
            // One frame is enough for all three callbacks.
            EngineLoop.Run(1);

            Assert.Equal("hello from the resources", first.text);
            Assert.Same(first, second);
            Assert.True(missingCalled);
            Assert.Null(missing);
        }

        [Fact]
        public void AnAssetTheGameLetsGoIsUnloadedAndReadAfreshOnItsNextLoad()
        {
            var folder = Path.Combine(ResourcesRoot(), "framework_tests");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "motd.txt");
            File.WriteAllText(file, "first words");
            Assert.Equal("first words", LoadText("framework_tests/motd"));

            // While the game's cache holds it, neither a changed file nor an unload reaches it.
            File.WriteAllText(file, "second words");
            // The first load is still held by the loader's cache, so the unload leaves it and the
            // edited text is not seen.
            Resources.UnloadUnusedAssets();
            Assert.Equal("first words", LoadText("framework_tests/motd"));

            // Released by the game's cache, the unload drops it.
            ResourceLoader.ClearFileCache();
            Resources.UnloadUnusedAssets();
            Assert.Equal("second words", LoadText("framework_tests/motd"));
        }

        /// <summary>
        /// Runs one frame and returns null if the callback has not run by then.
        /// </summary>
        private static string LoadText(string path)
        {
            string text = null;
            ResourceLoader.LoadAsync<TextAsset>(path, a => text = a.text);
            EngineLoop.Run(1);
            return text;
        }

        [Fact]
        public void AStreamingAssetsTextIsReadOverFramesAndLayersReachEveryChild()
        {
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "framework_listing.txt"), "a.bundle\nb.bundle");
            var host = new GameObject("host").AddComponent<CoroutineHost>();
            string listing = null;
            // The coroutine reads the file over several frames. Three frames of 0.1 s are enough
            // for it.
            host.StartCoroutine(ResourceLoader.LoadTextFromStreamingAssets("framework_listing.txt", t => listing = t));

            EngineLoop.FrameTime = 0.1f;
            EngineLoop.Run(3);
            Assert.Equal("a.bundle\nb.bundle", listing);

            var root = new GameObject("root");
            var child = new GameObject("child");
            var grandChild = new GameObject("grand child");
            child.transform.SetParent(root.transform);
            grandChild.transform.SetParent(child.transform);
            // SetLayer reaches every level below root, down to the grandchild.
            ResourceLoader.SetLayer(root, 5);

            Assert.Equal(5, grandChild.layer);
            Assert.Equal(5, child.layer);
        }
    }
}

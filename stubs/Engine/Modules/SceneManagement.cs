// Stands in for the engine's UnityEngine.SceneManagement. No scene files exist here: a scene is a
// name (or build index) with no content of its own. Loading one in Single mode destroys, at the end
// of the frame, every root object not kept with DontDestroyOnLoad, as the engine does; loads finish
// at once and raise sceneLoaded. No build settings exist, so the build lists no scenes and a scene
// loaded by build index has no name.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name, bool isLoaded)
        {
            this.name = name;
            this.isLoaded = isLoaded;
        }

        public string name { get; }
        public bool isLoaded { get; }
    }

    public static class SceneManager
    {
        private static readonly List<Scene> LoadedScenes = new List<Scene>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The scenes in the build settings; there are none on this machine.</summary>
        public static int sceneCountInBuildSettings
        {
            get { return 0; }
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (Scene scene in LoadedScenes)
                if (scene.name == name)
                    return scene;
            return new Scene(name, false);
        }

        public static void LoadScene(string sceneName)
        {
            Load(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Load(string.Empty, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Load(sceneName, mode);
            return Finished();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Load(string.Empty, LoadSceneMode.Single);
            return Finished();
        }

        /// <summary>Null when the scene is not loaded, as the engine answers.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            int index = LoadedScenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
                return null;
            LoadedScenes.RemoveAt(index);
            return Finished();
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in SceneRegistry.GameObjects.ToArray())
                {
                    if (go != null && go.transform.parent == null && !go.dontDestroyOnLoad)
                        Object.Destroy(go);
                }
                LoadedScenes.Clear();
            }
            var scene = new Scene(name, true);
            LoadedScenes.Add(scene);
            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers != null)
                handlers(scene, mode);
        }

        private static AsyncOperation Finished()
        {
            var operation = new AsyncOperation();
            operation.Finish();
            return operation;
        }
    }

    public static class SceneUtility
    {
        /// <summary>The path of a scene in the build settings; empty, as the build lists none.</summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return string.Empty;
        }
    }
}

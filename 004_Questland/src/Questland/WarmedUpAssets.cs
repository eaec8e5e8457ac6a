/*
 * Preloads popup and gameplay-screen prefabs ahead of use, then hands each loaded object to a
 * single claimer. StartWarmUp runs once. On high-memory devices it parses ';'-separated enum names
 * into WarmedUpAsset entries and starts a coroutine that loads them one at a time; otherwise it
 * marks warm-up finished with nothing registered. Callers look up an unclaimed entry with GetAsset
 * and Claim it, getting the GameObject at once if it is loaded or after waiting. A claimed entry
 * that is still loading is loaded ahead of the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// One preload slot that can be claimed once; FinishLoading stores the object its claimer
    /// receives.
    /// </summary>
    public class WarmedUpAsset
    {
        public string GraphicsName { get; set; }
        public string PrefabName { get; set; }
        
        public bool IsLoaded { get; private set; }
        public bool IsClaimed { get; private set; }
        public bool IsWaiting { get; private set; }
        
        private GameObject _loadedGameObject;

        public void FinishLoading(GameObject loadedObject)
        {
            IsLoaded = true;
            _loadedGameObject = loadedObject;
        }

        /// <summary>
        /// Returns false when already claimed. Otherwise the callback runs immediately if loading
        /// finished, or from a coroutine that polls once per frame until it has.
        /// </summary>
        public bool Claim(Action<GameObject> loaded)
        {
            if (IsClaimed)
            {
                return false;
            }
            
            IsClaimed = true;
            
            if (IsLoaded)
            {
                loaded(_loadedGameObject);
                return true;
            }
            
            CoroutineRunner.Run(WaitForFinish(loaded));
            return true;
        }

        private IEnumerator WaitForFinish(Action<GameObject> loaded)
        {
            GLog.Info("Waiting warming up asset to be loaded...");
            
            // Marks the asset as awaited, so WarmUpWorker loads it before the unclaimed ones.
            IsWaiting = true;
            
            while (!IsLoaded)
            {
                yield return null;
            }
            
            loaded(_loadedGameObject);
        }
    }
    
    public class AssetsWarmUp
    {
        private readonly IResourceLoader _resourceLoader;
        private readonly ICouroutineRunner _coroutineRunner;
        
        private readonly List<WarmedUpAsset> _warmedUpAssets = new List<WarmedUpAsset>();

        public bool IsWarmUpStarted { get; private set; }
        public bool IsWarmupFinished { get; private set; }
        
        public AssetsWarmUp(IResourceLoader resourceLoader, ICouroutineRunner coroutineRunner)
        {
            _resourceLoader = resourceLoader;
            _coroutineRunner = coroutineRunner;
        }
        
        public void StartWarmUp(string popups, string gameScreens, bool isHighMemoryEfficiency)
        {
            if (IsWarmUpStarted)
            {
                return;
            }

            IsWarmUpStarted = true;

            if (isHighMemoryEfficiency)
            {
                ParseString<PopupType>(popups, AddPopup);
                ParseString<SceneSwitcher.GameplayScreen>(gameScreens, AddScreen);
                
                GLog.Info("Starting warm up...");
                _coroutineRunner.Run(WarmUpWorker());
            }
            else
            {
                GLog.Info("Skipping warm up");
                IsWarmupFinished = true;
            }
        }

        /// <summary>
        /// Maps ';'-separated names to enum values case-insensitively, by index into Enum.GetNames,
        /// whose order matches Enum.GetValues. "Foo;;bar" splits into "foo", "" and "bar": the
        /// empty part is skipped, and an unmatched name only logs a warning. A repeated name is
        /// added once per occurrence.
        /// </summary>
        private void ParseString<T>(string listString, Action<T> addAction)
        {   
            if (string.IsNullOrEmpty(listString))
            {
                return;
            }
            
            var namesToAdd = listString.Split(';').Select(x => x.ToLower()).ToArray();
            var names = Enum.GetNames(typeof(T)).Select(x => x.ToLower()).ToList();
            var values = Enum.GetValues(typeof(T));

            foreach (var asset in namesToAdd)
            {
                if (string.IsNullOrEmpty(asset))
                {
                    continue;
                }
                
                var index = names.FindIndex(x => x == asset);
                if (index == -1)
                {
                    GLog.Warning("Could not find asset to warm up: " + asset);
                }
                else
                {
                    var enumValue = (T)values.GetValue(index);
                    GLog.Info("Adding asset to warm up: " + enumValue);
                    addAction(enumValue);
                }
            }
        }
        
        /// <summary>
        /// Returns the first unclaimed entry with both names equal, or null when none is registered
        /// or every match is already claimed.
        /// </summary>
        public WarmedUpAsset GetAsset(string graphicsName, string prefabName)
        {
            var index = _warmedUpAssets.FindIndex(x => x.GraphicsName == graphicsName && x.PrefabName == prefabName && !x.IsClaimed);
            if (index == -1)
            {
                return null;
            }

            return _warmedUpAssets[index];
        }

        private IEnumerator WarmUpWorker()
        {
            try
            {
                while (true)
                {
                    // Unloaded assets with a waiting claimer come first; OrderBy is stable, so the
                    // rest keep their registration order.
                    var nextAsset = _warmedUpAssets.Where(x => !x.IsLoaded).OrderBy(x => x.IsWaiting ? 0 : 1).FirstOrDefault();
                    if (nextAsset == null)
                    {
                        GLog.Info("AssetsWarmUp finished");
                        yield break;
                    }

                    // The worker yields each frame until the loader's callback sets this flag, so
                    // only one load is in flight at a time.
                    var isLoaded = false;

                    _resourceLoader.LoadFromMixedGraphics(nextAsset.GraphicsName, nextAsset.PrefabName, x =>
                    {
                        GLog.Info("Warmed up asset: " + nextAsset.GraphicsName + " : " + nextAsset.PrefabName);
                        nextAsset.FinishLoading(x);
                        isLoaded = true;
                    }, true, true);

                    while (!isLoaded)
                    {
                        yield return null;
                    }
                }
            }
            finally
            {
                // Runs whenever the loop ends, including through an exception, so the finished
                // flag is then set.
                IsWarmupFinished = true;
            }
        }
        
        private void AddPopup(PopupType popupType)
        {
            string graphicsName, prefabName;
            if (_resourceLoader.GetPopupAssetName(popupType, out graphicsName, out prefabName))
            {
                _warmedUpAssets.Add(new WarmedUpAsset()
                {
                    GraphicsName = graphicsName,
                    PrefabName = prefabName
                });
            }
        }
        
        private void AddScreen(SceneSwitcher.GameplayScreen screen)
        {
            string graphicsName, prefabName;
            // For this loader call the out arguments come in prefab-name, graphics-name order.
            if (_resourceLoader.GetGamePanelPrefabName(screen, out prefabName, out graphicsName))
            {
                _warmedUpAssets.Add(new WarmedUpAsset()
                {
                    GraphicsName = graphicsName,
                    PrefabName = prefabName
                });
            }
        }
    }
}

/*
 * Loads a prefab from a named graphics set and delivers the GameObject to a callback, optionally
 * asynchronously or without warm-up. It also maps gameplay screens and popup types to asset and
 * prefab names through out parameters.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Questland
{
    public interface IResourceLoader
    {
        void LoadFromMixedGraphics(string graphicsName, string prefabName, Action<GameObject> onLoaded, bool loadAsync = false, bool forceSkipWarmUp = false);

        bool GetGamePanelPrefabName(SceneSwitcher.GameplayScreen screen, out string panelName, out string assetName);

        bool GetPopupAssetName(PopupType popupType, out string assetName, out string prefabName);
    }
}

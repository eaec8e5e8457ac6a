/*
 * Adapts static resource loading and the popup manager singleton to IResourceLoader, forwarding
 * each call and its arguments unchanged.
 */
using UnityEngine;

namespace Questland
{
    public class ResourceLoaderWrapper : IResourceLoader
    {
        public void LoadFromMixedGraphics(string graphicsName, string prefabName, System.Action<GameObject> onLoaded, bool loadAsync = false, bool forceSkipWarmUp = false)
        {
            ResourceLoader.LoadFromMixedGraphics(graphicsName, prefabName, onLoaded, loadAsync, forceSkipWarmUp);
        }

        public bool GetGamePanelPrefabName(SceneSwitcher.GameplayScreen screen, out string panelName, out string assetName)
        {
            return ResourceLoader.GetGamePanelPrefabName(screen, out panelName, out assetName);
        }

        /// <summary>
        /// The asset name is the first out parameter here, unlike GetGamePanelPrefabName. This call
        /// goes through PopupManager.Instance, read when it is called, rather than through
        /// ResourceLoader.
        /// </summary>
        public bool GetPopupAssetName(PopupType popupType, out string assetName, out string prefabName)
        {
            return PopupManager.Instance.GetPopupAssetName(popupType, out assetName, out prefabName);
        }
    }
}

/*
 * A scene singleton that owns a PoolsManager and adapts it to Unity, supplying callbacks that
 * re-parent pooled objects under a serialized UI RectTransform, destroy them and clone them. Its
 * static methods create, hand out and take back QLItemIcon instances. Each pool is named from the
 * icon's removable-element setting, so every setting has its own pool. The static methods read
 * _instance without checking it, so an instance must have run Awake before any of them is called.
 */
using UnityEngine;
using System;
using Tornelia.Stone;
using Tornelia.Stone.PoolingSystem;
using Tornelia.Stone.Extensions;

namespace Questland {
    public class PoolsManagerBehaviour : MonoBehaviour {
        [SerializeField]
        private RectTransform _uuiRectTransform;

        /// <summary>
        /// {0} is filled with the integer value of the RemovableElement setting; value 3 gives
        /// "questland_icon_3".
        /// </summary>
        private const string QUESTLAND_ICON_POOL_NAME = "questland_icon_{0}";

        private PoolsManager _poolsManager;

        private static PoolsManagerBehaviour _instance;

        /// <summary>
        /// A second instance destroys its own GameObject and leaves the first as _instance. Only
        /// the first instance ever creates a PoolsManager.
        /// </summary>
        private void Awake() {
            if (_instance != null) {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            _poolsManager = new PoolsManager(SetParentPrefab, Destroy, Instantiate);
        }

        /// <summary>
        /// Moves a pooled object under _uuiRectTransform. An object that is not a MonoBehaviour, or
        /// has no RectTransform, is logged and left where it is.
        /// </summary>
        private void SetParentPrefab(IPoolObject obj) {
            var prefab = obj as MonoBehaviour;
            if (prefab == null) {
                GLog.Error("Can't cast prefab to unity MonoBehaviour");
                return;
            }

            var rectTransform = prefab.GetComponent(typeof(RectTransform)) as RectTransform;
            if (rectTransform == null) {
                GLog.Error("Can't get rect transform from given pool object");
                return;
            }

            rectTransform.SetParent(_uuiRectTransform);
        }

        /// <summary>
        /// Destroys the whole GameObject the pooled component sits on, not just the component.
        /// </summary>
        private void Destroy(IPoolObject obj) {
            var prefab = obj as MonoBehaviour;

            if (prefab == null) {
                GLog.Error("Can't cast prefab to unity MonoBehaviour");
                return;
            }

            Destroy(prefab.gameObject);
        }

        /// <summary>
        /// Clones the prefab's whole GameObject and returns the IPoolObject found on the clone's
        /// root. It logs and returns null if the prefab is not a MonoBehaviour or the clone lacks
        /// that component.
        /// </summary>
        private IPoolObject Instantiate(IPoolObject prefab) {
            var mb = prefab as MonoBehaviour;

            if (mb == null) {
                GLog.Error("Can't cast prefab to unity MonoBehaviour");
                return null;
            }
            var obj = UnityEngine.Object.Instantiate(mb.gameObject);

            if (obj == null) {
                GLog.Error("spawned pool object is null");
                return null;
            }
            var component = obj.GetComponent(typeof(IPoolObject)) as IPoolObject;

            if (component == null) {
                GLog.Error("Can't get IPoolObject component from spawned object.");
                return null;
            }

            return component;
        }

        /// <summary>
        /// Builds the template for one pool: a fresh icon under the UI root, disabled, marked as
        /// pooled and set to the given removable elements. It then registers that template under
        /// the setting's pool name with the requested capacity.
        /// </summary>
        public static void InitializeIconPool(QLItemIcon.RemovableElement setting, int poolCapacity) {
            if (!_instance._poolsManager.IsInitialized) {
                GLog.Error("Can't initialize icons pool, because poolsManager is not initialized");
                return;
            }

            var spawnedIcon = InitialAssetsPreloader.CreateIcon(_instance._uuiRectTransform);

            if (spawnedIcon == null) {
                GLog.Error("Can't prepare icon prefab to initialize icon pool, spawned is null");
                return;
            }
            spawnedIcon.enabled = false;
            spawnedIcon.IsPooledIcon = true;
            spawnedIcon.RemovedElements = setting;

            _instance._poolsManager.InitializePool(GetIconPoolName(setting), spawnedIcon, poolCapacity);
        }

        /// <summary>
        /// The setting decides which pool receives the icon by name alone, so it has to match the
        /// setting the icon was taken with.
        /// </summary>
        public static void ReturnIcon(QLItemIcon qlItemIcon, QLItemIcon.RemovableElement setting) {
            if (!_instance._poolsManager.IsInitialized) {
                GLog.Error("Can't initialize icons pool, because poolsManager is not initialized");
                return;
            }

            _instance._poolsManager.ReturnToPool(GetIconPoolName(setting), qlItemIcon);
        }

        static string GetIconPoolName(QLItemIcon.RemovableElement setting) {
            return string.Format(QUESTLAND_ICON_POOL_NAME, (int)setting);
        }

        /// <summary>
        /// Takes an icon from the pool for removableElement. With a parent, the icon is re-parented
        /// keeping its local values (worldPositionStays false) and centred on the parent's origin.
        /// Without a parent it stays wherever PoolsManager left it.
        /// </summary>
        public static QLItemIcon GetIcon(QLItemIcon.RemovableElement removableElement, Transform parent = null) {
            if (!_instance._poolsManager.IsInitialized) {
                GLog.Error("Can't get icon because pools manager is not initialize");
                return null;
            }

            var icon = _instance._poolsManager.GetPrefab<QLItemIcon>(GetIconPoolName(removableElement));
            if (parent != null) {
                icon.transform.SetParent(parent, false);
                icon.transform.localPosition = Vector3.zero;
            }
            return icon;
        }


        /// <summary>
        /// Does not go through ReturnIcon: each icon is told its parent is about to be destroyed,
        /// then the caller's dictionary is emptied.
        /// </summary>
        public static void ReturnIcons(System.Collections.Generic.Dictionary<int, QLItemIcon> spawnedIcons) {
            foreach(var icon in spawnedIcons) {
                icon.Value.OnParentIsAboutToDestroy();
            }
            spawnedIcons.Clear();
        }
    }
}

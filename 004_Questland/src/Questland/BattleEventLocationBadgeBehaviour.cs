/*
 * Shows a battle event badge on the location screen. On each enable it hides the whole canvas
 * group when no event is available; otherwise it sets the title and loads the event's badge art.
 * The art comes through ResourceLoader as either a prefab, instantiated under _gameObjectParent,
 * or a texture shown in _image. The loading indicator stays on until one of them arrives.
 * _lastGraphicId, _texture and _prefab together act as a cache, so re-enabling with the same
 * graphics id skips the load. Clicking opens the battle event screen, or shows an alert when no
 * event is active.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventLocationBadgeBehaviour : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _wholeCanvasGroup;
        [SerializeField]
        private RawImage _image;
        [SerializeField]
        private RectTransform _gameObjectParent;
        [SerializeField]
        private SwitchBehaviour _loadingIndicator;
        [SerializeField]
        private TMPro.TextMeshProUGUI _eventName;
        /// <summary>
        /// Graphics id of the last finished load, set in the load callback. It stays null while a
        /// load is pending and is cleared when the event is gone.
        /// </summary>
        int? _lastGraphicId;
        Texture2D _texture;
        GameObject _prefab;
        private void OnEnable()
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                _wholeCanvasGroup.Disable();
                return;
            }
            _wholeCanvasGroup.Enable();
            Setup();
        }
        private void Setup()
        {
            SetupEventName();
            LoadImage();
        }
        private void SetupEventName()
        {
            _eventName.text = "EVENT BATTLE";
        }
        void LoadImage()
        {
            // With no available event the cache is cleared, so the next enable that finds an event
            // always starts a fresh load.
            if (GameMaster.World.BattleEvent == null || !GameMaster.World.BattleEvent.IsEventAvailable())
            {
                _lastGraphicId = null;
                _texture = null;
                _prefab = null;
                return;
            }
            var bundle = GameMaster.World.BattleEvent.GetIconBadgeInfo();
            // Badge info is not known yet: the indicator stays on and the next enable tries again.
            if (bundle == null)
            {
                _loadingIndicator.Value = true;
                return;
            }
            // A cache hit needs both the same id and a loaded result. A load that produced neither
            // a texture nor a prefab leaves both null, so the next enable retries it.
            if (_lastGraphicId != null && _lastGraphicId.Value == bundle.GraphicsId && (_texture != null || _prefab != null))
            {
                _loadingIndicator.Value = false;
                return;
            }
            // Clearing the cache before the request means a second enable during the load does not
            // count as a hit.
            _lastGraphicId = null;
            _texture = null;
            _prefab = null;
            _loadingIndicator.Value = true;
            ResourceLoader.LoadGameObjectOrTexture(bundle, (obj, texture) =>
            {
                _lastGraphicId = bundle.GraphicsId;
                // The callback can run after this component is destroyed; Unity's overloaded ==
                // makes this == null true in that case, and the fields must not be touched.
                if (this == null || this.Destroyed())
                {
                    return;
                }
                // When both are passed, the prefab is used and the texture is ignored.
                if (obj != null)
                {
                    OnGameObjectLoaded(obj);
                }
                else if (texture != null)
                {
                    OnTextureLoaded(texture);
                }
                else
                {
                    GLog.Error($"No texture nor GameObject was loaded");
                }
            });
        }
        private void OnTextureLoaded(Texture2D texture)
        {
            if (texture == null)
            {
                return;
            }
            _texture = texture;
            _loadingIndicator.SetValue(false, true);
            _image.texture = texture;
        }
        private void OnGameObjectLoaded(GameObject o)
        {
            if (o == null)
            {
                return;
            }
            _prefab = Instantiate(o, _gameObjectParent, false);
            if (_prefab == null)
            {
                GLog.Warning("Couldnt instantiate event badge prefab");
                return;
            }
            _loadingIndicator.SetValue(false, true);
        }
        public void OnClick()
        {
            if (GameMaster.World.BattleEvent == null || !GameMaster.World.BattleEvent.IsEventAvailable())
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
                return;
            }
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleEvent, null, null, false);
        }
    }
}

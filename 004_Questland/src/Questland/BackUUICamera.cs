/*
 * Freezes the background UI as a still image. On a FreezeBackUI event it records the current panel
 * and requests a grab; on the camera's next post-render it copies the screen into a texture shown
 * on a raw image, then disables that panel. UnFreezeBackUI or any screen change hides the image,
 * turns the post effect off and re-enables whichever panel is current. The camera is fetched in
 * Start, and a freeze before then is refused.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [RequireComponent(typeof(Camera))]
    public class BackUUICamera : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour _postProcessEffect;
        [SerializeField] private RawImage _screenImage;
        [SerializeField] private int _backLayer = 23;
        [SerializeField] private bool _isFreezeEnabled = true;

        private bool _isShowingRenderTexture;
        private Camera _camera;
        private bool _grab;
        private GenericPanel _panelToHide;
        
        
        private void Start()
        {
            _camera = GetComponent<Camera>();
        }

        private void OnEnable()
        {
            GameMaster.Events.AddDelegate(GameEventType.FreezeBackUI, FreezeUI);
            GameMaster.Events.AddDelegate(GameEventType.UnFreezeBackUI, UnFreezeUI);
            GameMaster.Events.AddDelegate(GameEventType.ScreenChanged, UnFreezeUI);
        }

        private void OnDisable()
        {
            GameMaster.Events.RemoveDelegate(GameEventType.ScreenChanged, UnFreezeUI);
            GameMaster.Events.RemoveDelegate(GameEventType.UnFreezeBackUI, UnFreezeUI);
            GameMaster.Events.RemoveDelegate(GameEventType.FreezeBackUI, FreezeUI);
        }

        private void FreezeUI(GameEvent gameEvent)
        {
            // Refuses when the feature flag is off, a freeze is already showing, freezing is
            // disabled, or the camera or image is missing.
            if (!GameMaster.Flags.UseBackUUI.Get() || _isShowingRenderTexture || _isFreezeEnabled == false || _camera == null || _screenImage == null  )
            {
                return;
            }

            var panel = GameMaster.Switcher.GetCurrentPanel();
            // Only panels on the back layer, 23 by default, are frozen, and battle panels never.
            if (panel == null || panel.gameObject.layer != _backLayer || panel is QLBattleBehaviour)
            {
                return;
            }
            _panelToHide = panel;
            _isShowingRenderTexture = true;
            // The capture waits for OnPostRender, so the panel is still drawn in the grabbed
            // frame.
            _grab = true;
            if (_postProcessEffect != null)
            {
                _postProcessEffect.enabled = true;
            }
        }

        private void UnFreezeUI(GameEvent gameEvent)
        {
            if (!_isShowingRenderTexture)
            {
                return;
            }

            _isShowingRenderTexture = false;
            _grab = false;
            if (_postProcessEffect != null)
            {
                _postProcessEffect.enabled = false;
            }
            _screenImage.gameObject.Deactivate();
            var currentPanel = GameMaster.Switcher.GetCurrentPanel();
            if (currentPanel != null)
            {
                currentPanel.Enable();
            }
        }

        /// <summary>
        /// Runs after the camera has rendered, so ReadPixels copies the finished frame; the flag is
        /// cleared first so each freeze grabs one frame.
        /// </summary>
        private void OnPostRender()
        {
            if (_grab == false)
            {
                return;
            }
            _grab = false;
            if (_screenImage.texture == null)
            {
                // The texture is created once at the screen size of that moment and reused by
                // later freezes.
                _screenImage.texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            }

            var tex = _screenImage.texture as Texture2D;
            if (tex == null)
            {
                return;
            }
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            tex.Apply();
            _screenImage.gameObject.Activate();
            // The panel is disabled only after the still image is shown, so the image already
            // stands in for it.
            if (_panelToHide != null)
            {
                _panelToHide.Disable();
            }
        }
    }
}

/*
 * Base for popup panels that keeps every nested canvas and renderer stacked at one chosen sorting
 * depth, can spawn an exit button, and can deactivate listed objects for a while. On Awake it
 * spawns the exit button, saves each nested canvas's and renderer's starting sortingOrder as a
 * base, then applies the stored depth. SetDepth writes depth plus base each time, so repeated
 * calls replace the depth rather than add to it. Closing goes through PopupManager by this popup's
 * PopupType, and Show and Hide return the panel's animation tweens.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
    public abstract class GenericPopupBehaviour : GenericPanel
    {
        [HideInInspector]
        public PopupType PopupType;

        public bool CloseOnPanelSwitch;
        public bool ForceStayOnScreen;
        public bool UncoverTopMenu;
        public bool UncoverBottomMenu;
        public int ShowPrioryty;
        public bool DoNotOpenOtherPopups;
        public bool HideOtherPopups = true;
        public List<GameObject> ObjectsToMoveFromCameraOnHide;
        public bool HideBlackBackground;
       
        [SerializeField]
        private GameObject _exitButtonParent;

        [SerializeField]
        private UnityEvent _onClickExitButton;

        [SerializeField]
        private bool _changeChildCanvasSortingOrder;

        private int _setupDepth;

        /// <summary>
        /// Holds each listed object's activeSelf from the last HideObjects call, so
        /// ShowHiddenObjects can restore it.
        /// </summary>
        private readonly Dictionary<GameObject, bool> _hiddenObjectStates = new Dictionary<GameObject, bool>();
        /// <summary>
        /// Base sorting order per renderer, with RenderersDepthOffset already added when captured.
        /// It stays null if the popup had no renderers at setup, which also makes AddRenderers do
        /// nothing.
        /// </summary>
        private Dictionary<Renderer, int> _renderers;
        /// <summary>
        /// Read only when an entry is captured, so changing it later affects only renderers
        /// captured or added afterwards.
        /// </summary>
        protected int RenderersDepthOffset;

        /// <summary>
        /// Original sortingOrder of each nested canvas other than MainCanvas; built only when
        /// MainCanvas exists.
        /// </summary>
        private Dictionary<Canvas, int> _canvases;

        public virtual float BackgroundAlpha
        {
            get { return 0.6f; }
        }   
        
        protected bool BlockQuitByExitButton { get; set; }

        public bool HaveExitButton
        {
            get { return _exitButtonParent != null; }
        }

        protected override void Awake()
        {
            base.Awake();
            SpawnExitButton();
            // The bases must be captured before SetDepth runs, or its loops would find nothing to
            // update. The depth reapplied is zero unless SetDepth stored one before Awake.
            SetupRenderers();
            SetDepth(_setupDepth);
        }

        public override void Disable()
        {
            // Cleared before the base disable runs, so that path always sees it false.
            DisableColliders = false;
            base.Disable();
        }

        public void HideObjects()
        {
            foreach (var obj in ObjectsToMoveFromCameraOnHide.Each())
            {
                // Saving before deactivating means an already inactive object stays inactive on
                // restore. A second call without a show in between records false for all of them.
                _hiddenObjectStates[obj] = obj.activeSelf;
                obj.ChangeActive(false);
            }
        }

        public void ShowHiddenObjects()
        {
            foreach (var obj in ObjectsToMoveFromCameraOnHide.Each())
            {
                // An object with no recorded state gets false from TryGetValue and ends up
                // inactive.
                _hiddenObjectStates.TryGetValue(obj, out var value);
                obj.ChangeActive(value);
            }
        }

        protected void SetupRenderers()
        {
            if (MainCanvas != null)
            {
                var canvases = GetComponentsInChildren<Canvas>(true);
                _canvases = new Dictionary<Canvas, int>();
                if (canvases != null)
                {
                    for (int i = 0; i < canvases.Length; i++)
                    {
                        Canvas canvas = canvases[i];
                        if (canvas != MainCanvas)
                        {
                            _canvases[canvas] = canvas.sortingOrder;
                        }
                    }
                }
            }
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            if (renderers != null && renderers.Length > 0)
            {
                _renderers = new Dictionary<Renderer, int>();
                for (int i = 0; i < renderers.Length; i++)
                {
                    // Example: a renderer at order 3 with offset 10 stores 13, and SetDepth(100)
                    // then sets it to 113.
                    _renderers[renderers[i]] = renderers[i].sortingOrder + RenderersDepthOffset;
                }
            }
        }

        public void AddRenderers(Renderer[] renderers, int initialRendererDepth = 0)
        {
            // Accepts renderers only on popups without a MainCanvas, and only once SetupRenderers
            // has built the map. Renderers already known keep their base, and new bases take
            // effect at the next SetDepth call.
            if (MainCanvas == null)
            {
                if (_renderers != null && renderers != null && renderers.Length > 0)
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (!_renderers.ContainsKey(renderers[i]))
                        {
                            _renderers[renderers[i]] = initialRendererDepth + RenderersDepthOffset;
                        }
                    }
                }
            }
        }

        public virtual void SetDepth(int depth)
        {
            _setupDepth = depth;
            if (MainCanvas != null)
            {
                // overrideSorting makes the canvas use its own order instead of inheriting its
                // parent canvas's.
                MainCanvas.overrideSorting = true;
                MainCanvas.sortingOrder = depth;
                if (_canvases != null)
                {
                    foreach (var item in _canvases.Each())
                    {
                        if (item.Key != null)
                        {
                            if (item.Key != MainCanvas)
                            {
                                // Example: a child canvas that started at order 2 gets 102 at
                                // depth 100 and 52 at depth 50, because the saved base is reused.
                                item.Key.sortingOrder = depth + item.Value;
                            }
                        }
                    }
                }
            }
            if (_renderers == null)
            {
                return;
            }
            foreach (var item in _renderers.Each())
            {
                // Skips renderers destroyed since capture; Unity's overloaded null check catches
                // them.
                if (item.Key == null || item.Key.transform == null)
                {
                    continue;
                }
                item.Key.sortingOrder = depth + item.Value;
            }
        }

        public virtual void CloseSelf()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }

        public virtual TweenBase Show(object parameter)
        {
            return ShowAnimation();
        }

        public virtual TweenBase Hide()
        {
            return HideAnimation();
        }

        public virtual GameObject MainObject()
        {
            return gameObject;
        }

        private void SpawnExitButton()
        {
            if (_exitButtonParent == null)
            {
                return;
            }
            if (MainCanvas != null)
            {
                Button btn = SpawnUUIButton(_exitButtonParent, ResourceLoader.CustomButtons.Exit);
                if (btn == null)
                {
                    return;
                }
                btn.onClick.AddListener(() =>
                {
                    if (BlockQuitByExitButton)
                    {
                        return;
                    }
                    // GetPersistentEventCount counts only listeners set in the inspector.
                    // Inspector wiring therefore replaces the default close, while listeners added
                    // from code alone don't stop CloseSelf.
                    if (_onClickExitButton.GetPersistentEventCount() > 0)
                    {
                        _onClickExitButton.Invoke();
                    }
                    else
                    {
                        CloseSelf();
                    }
                });
            }
        }

        /// <summary>
        /// Each failing step logs a warning naming this object and the button type, then returns
        /// null. On success the copy takes this popup's layer and goes under the given parent with
        /// zero anchored position, unit scale and no rotation.
        /// </summary>
        private Button SpawnUUIButton(GameObject parent, ResourceLoader.CustomButtons type)
        {
            if (parent == null)
            {
                Log.Message(MessageType.Warning, "no parent for " + type + " button in gameObject  : " + gameObject.name);
                return null;
            }
            GameObject template = ResourceLoader.LoadPopupButton(type, true);
            if (template == null)
            {
                Log.Message(MessageType.Warning, "button to spawn null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }
            GameObject buttonObject = Instantiate(template);
            if (buttonObject == null)
            {
                Log.Message(MessageType.Warning, "spawned button is null, in gameObject  : " + gameObject.name+", button type: "+type);
                return null;
            }
            ResourceLoader.SetLayer(buttonObject.transform, gameObject.layer);
            buttonObject.transform.SetParent(parent.transform);
            buttonObject.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            buttonObject.transform.localScale = Vector3.one;
            buttonObject.transform.localEulerAngles = Vector3.zero;
            Button btn = buttonObject.GetComponent<Button>();
            if (btn != null)
            {
                return buttonObject.GetComponent<Button>();
            }

            Log.Message(MessageType.Warning, "button component is null, in gameObject  : " + gameObject.name + ", button type: " + type);

            return null;
        }

        public int GetDepth()
        {
            return _setupDepth;
        }
    
        public void OnClickCloseButtonGenericPopup()
        {
            CloseSelf();
        }
    }

}

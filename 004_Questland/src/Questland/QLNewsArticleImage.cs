/*
 * Loads a news image asset that may arrive either as a prefab or as a texture, places it inside a
 * target frame, and fits the image or the frame. Load destroys any earlier spawned object and tags
 * each request with an increasing version. Callbacks from superseded requests are ignored, so only
 * the latest load spawns anything. A texture becomes a RawImage child. A prefab is instantiated
 * and fitted one way when a LayoutElement and an Image are present, and another way otherwise.
 * Setting OnClick adds a transparent raycast Image when none exists, so the object can receive the
 * click.
 */
using System;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewsArticleImage : ExtendedMonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private RectTransform _targetFrame;
        
        private Action _onClick;

        public Action OnClick
        {
            get => _onClick;
            set
            {
                _onClick = value; 
                // A clear Image with raycastTarget enabled makes the object hit-testable without
                // drawing anything. It is added at most once, and setting null later leaves it in
                // place.
                if (_onClick != null && GetComponent<Image>()  == null)
                {
                    Image ret = gameObject.AddComponent<Image>();
                    ret.raycastTarget = true;
                    ret.color = Color.clear;
                }
            }
        }

        private GameObject _spawnedGameObject { get; set; }

        private int _loadVersion;
        
        public void Load(AssetBundleInfo url, bool raycast = true)
        {
            // Unity's overloaded == makes this == null true for a destroyed component as well.
            if( this == null || this.Destroyed())
                return;
            
            if (_targetFrame == null)
            {
                _targetFrame = (RectTransform)this.GetComponent<RectTransform>();
            }

            // Old content is destroyed when a request starts, not when its result arrives, so the
            // frame stays empty while loading.
            if (_spawnedGameObject != null && !_spawnedGameObject.Destroyed())
            {
                Destroy(_spawnedGameObject);
            }
            
            // This only warns; the load still proceeds without a frame.
            if (_targetFrame == null)
            {
                Log.Message(MessageType.Warning, "QLNewsArticleImage without target frame!");
            }
            
            // Example: two calls in a row raise the version to 1, then 2. When the first result
            // arrives, its captured 1 no longer matches 2, so it is dropped.
            int loadVersion = ++_loadVersion;
            ResourceLoader.LoadGameObjectOrTexture(url, delegate(GameObject obj, Texture2D texture)
            {
                if (loadVersion != _loadVersion)
                {
                    return;
                }
                if (obj != null)
                {
                    OnGameObjectLoaded(obj, raycast);
                }
                else if (texture != null)
                {
                    OnTextureLoaded(texture, raycast, url.GraphicsId.ToString());
                }
                else
                {
                    GLog.Error("No texture nor GameObject was loaded");
                }
            });
        }
        
        private void OnTextureLoaded(Texture2D texture, bool raycast, string goName)
        {
            if( this == null || this.Destroyed() || texture == null)
            {
                GLog.Info("OnTextureLoaded canceled");
                return;
            }
            
            _spawnedGameObject = new GameObject($"DownloadedTexture_ID_{goName}");
            _spawnedGameObject.transform.SetParent(_targetFrame, false);
            
            RawImage image      = _spawnedGameObject.AddComponent<RawImage>();
            image.texture       = texture;
            image.raycastTarget = raycast;
            // Native size is applied first, then the anchors are centred so the image sits in the
            // middle of the frame.
            image.SetNativeSize();
            image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            
            LayoutElement layoutElement = GetComponent<LayoutElement>();
            if (layoutElement != null)
            {
                // Under a layout, the row height becomes the texture's pixel height.
                layoutElement.preferredHeight = image.texture.height;
            }
            else
            {
                //no layoutElement, probably used for modals, fit to the container
                _spawnedGameObject.transform.position = _targetFrame.transform.position;
                _spawnedGameObject.GetComponent<RectTransform>().SetUISize(_targetFrame.rect.width, _targetFrame.rect.height);
            }   
        }

        private void OnGameObjectLoaded(GameObject obj, bool raycast)
        {
            if( this == null || this.Destroyed() || obj == null)
            {
                return;
            }

            // worldPositionStays is false, so the prefab keeps its local layout under the frame.
            _spawnedGameObject = Instantiate(obj, _targetFrame, false);

            if (_spawnedGameObject != null && _targetFrame != null)
            {
                Image img = _spawnedGameObject.GetComponent<Image>();
                float imageWidth = img ? img.preferredWidth : 0f;
                float imageHeight = img ? img.preferredHeight : 0f;
                
                // Without an Image component, width and height stay 0 and the else branch below
                // does the fitting.
                if (img)
                {
                    img.raycastTarget = raycast;
                    img.preserveAspect = true;
                }

                LayoutElement layoutElement = GetComponent<LayoutElement>();
                if (layoutElement && img)
                {
                    img.rectTransform.anchorMin = Vector2.zero;
                    img.rectTransform.anchorMax = Vector2.one;
                    
                    //Resize and set it inside the container
                    img.rectTransform.sizeDelta = new Vector2(Mathf.Min(imageWidth, _targetFrame.rect.width), imageHeight);
                    // Both axes are clamped to the frame. For example, an 800×600 image in a
                    // 500×400 frame gets a sizeDelta of 500×400.
                    img.rectTransform.sizeDelta = new Vector2(Mathf.Min(_targetFrame.rect.width, imageWidth), Mathf.Min(_targetFrame.rect.height, imageHeight));
                    
                    //and resize container to best fit
                    _targetFrame.sizeDelta = new Vector2(img.rectTransform.sizeDelta.x, img.rectTransform.sizeDelta.y);
                    // The frame now matches the clamped size, so this branch runs only when the
                    // image was wider than the frame. Zeroing sizeDelta under full-stretch anchors
                    // makes the image exactly fill the frame, and the layout height follows the
                    // frame.
                    if (imageWidth > _targetFrame.sizeDelta.x)
                    {
                        img.rectTransform.sizeDelta = Vector2.zero;
                        layoutElement.preferredHeight = _targetFrame.sizeDelta.y;
                    }
                }
                else
                {
                    // With no layout element or no Image, the object is centred on the frame and
                    // sized to the frame's rect.
                    _spawnedGameObject.transform.position = _targetFrame.transform.position;
                    RectTransform child = (RectTransform) _spawnedGameObject.transform;
                    if (child != null)
                    {
                        child.anchorMin = new Vector2(0.5f, 0.5f);
                        child.anchorMax = new Vector2(0.5f, 0.5f);
                    }

                    _spawnedGameObject.GetComponent<RectTransform>().SetUISize(_targetFrame.rect.width, _targetFrame.rect.height);
                }    
            }    
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClick != null)
            {
                OnClick.Invoke();
            }
        }
        
        private void OnDestroy()
        {
            // Clearing through the setter only stores null; no Image is added.
            OnClick = null;
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// An image that shows the sprite of a graphic ID, loaded from the game's graphics; only the
    /// latest requested graphic is put on the image, and the image stays hidden until it arrives.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SpriteLoader : MonoBehaviour
    {
        [SerializeField] private Image _image;

        private int _requestedGraphicsId;

        public Image ImageComponent
        {
            get
            {
                if (_image == null)
                    _image = GetComponent<Image>();
                return _image;
            }
        }

        public void LoadSprite(int graphicsId)
        {
            ClearImage();
            _requestedGraphicsId = graphicsId;
            if (graphicsId <= 0)
                return;

            ResourceLoader.LoadSpriteWithCache(graphicsId, sprite =>
            {
                // The loader may be gone, or asked for another graphic, by the time this one arrives.
                if (this == null || _requestedGraphicsId != graphicsId || sprite == null)
                    return;

                ImageComponent.sprite = sprite;
                ImageComponent.enabled = true;
            });
        }

        public void ClearImage()
        {
            _requestedGraphicsId = 0;
            ImageComponent.sprite = null;
            ImageComponent.enabled = false;
        }
    }
}

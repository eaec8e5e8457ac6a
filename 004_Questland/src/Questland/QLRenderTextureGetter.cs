/*
 * Shows a render texture of the configured type in a RawImage and keeps the image disabled while
 * no texture is available. For the Hero type, when the animating-avatar setting is off, the static
 * hero avatar from HeroRenderGetter is used instead. The texture is cleared and fetched again on
 * enable and, for the Hero type, on every screen change. Update keeps retrying every frame until a
 * texture is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [RequireComponent(typeof(RawImage))]
    public class QLRenderTextureGetter : ExtendedMonoBehaviour
    {
        [SerializeField]
        private RenderTextureGenerator.TextureType _type;

        private RawImage _rawImage;

        protected override void OnEnable()
        {
            ClearTexture();
            InsertTexture();
            base.OnEnable();
        }

        private void InsertTexture()
        {
            // this == null uses Unity's overload, which reports a destroyed component as null; the
            // method can run from an event or from Update.
            if (this == null || Tornelia.Stone.Extensions.UnityObjectExtensions.Destroyed(this))
                return;

            _rawImage = GetComponent<RawImage>();
            if (_rawImage == null)
                return;

            if (GameplaySettings.AnimatingHeroAvatar.Get() || _type != RenderTextureGenerator.TextureType.Hero)
            {
                _rawImage.texture = RenderTextureGenerator.GetRenderTexture(_type);
            }
            else
            {
                _rawImage.texture = HeroRenderGetter.GetHeroAvatar();
            }

            // The image stays disabled while the texture is null, and Update keeps calling this
            // until one arrives.
            _rawImage.enabled = _rawImage.texture != null;
        }

        private void ClearTexture()
        {
            if (_rawImage != null)
            {
                _rawImage.texture = null;
                _rawImage.enabled = false;
            }
        }

        protected override void Awake()
        {
            // Subscribing in Awake means the screen-change listener exists before the first
            // OnEnable.
            ListenToEvents(GameEventType.ScreenChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.ScreenChanged:
                    if(_type == RenderTextureGenerator.TextureType.Hero)
                    {
                        ClearTexture();
                        InsertTexture();
                    }
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        //it fixes the issue, when the hero avatar is not properly loaded at first time because it has not been ready yet (templates not downloaded etc)
        private void Update()
        {
            // Retrying stops once a texture is set; _rawImage is null until InsertTexture has run
            // once.
            if (_rawImage != null && _rawImage.texture != null)
                return;
            
            InsertTexture();
        }
    }
}

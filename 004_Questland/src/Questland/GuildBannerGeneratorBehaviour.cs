/*
 * Renders a guild banner into one Texture2D off screen. Awake keeps the object across scene loads,
 * registers RenderBanner as GuildBannerGetter's generator delegate and makes a private copy of the
 * material. RenderBanner builds a layer list from the stick plus each given graphic, each with a
 * sorting order derived from its name. It sorts the layers, blits each one onto a temporary render
 * texture with its layer colour, reads the result into a new texture and hands that texture to the
 * callback. If preparation fails, the callback receives null instead. All of this runs
 * synchronously within the one call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class GuildBannerGeneratorBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Material _defaultMaterial;

        [SerializeField] 
        private Texture2D _stick;

        /// <summary>
        /// The copy of _defaultMaterial whose _TexColor changes for each layer, so the shared asset
        /// is never modified.
        /// </summary>
        private Material _modifiedMaterial;

        private CustomRenderSettings _settings;
        private GeneratedDelegate _onRenderFinished;

        /// <summary>
        /// The layers for the current render; it is cleared at the start of preparation and again
        /// after a finished blit.
        /// </summary>
        private readonly List<TextureConfig> _textureConfigs = new List<TextureConfig>();

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            GuildBannerGetter.Instance.BannerGeneratorDelegate = RenderBanner;
            _modifiedMaterial = new Material(_defaultMaterial);
        }

        private void RenderBanner(CustomRenderSettings settings, List<TextureGraphic> textureGraphics,
            GeneratedDelegate onRenderFinished)
        {
            _settings = settings;
            _onRenderFinished = onRenderFinished;

            // Without a callback the render would have no receiver, so nothing is prepared.
            if (onRenderFinished == null)
            {
                GLog.Warning("onRenderFinished callback must be delivered");
                return;
            }

            if (!TryPrepareTextureGraphics(textureGraphics))
            {
                onRenderFinished(null);
                return;
            }

            BlitAndReturn();
        }

        private bool TryPrepareTextureGraphics(List<TextureGraphic> textureGraphics)
        {
           
            // Cleared first so layers left by an earlier failed preparation are not blitted.
            _textureConfigs.Clear();

            if (textureGraphics == null || textureGraphics.Count <= 0)
                return false;
            
            // The stick is always a layer, and its sort position comes from the name of the
            // serialized texture.
            _textureConfigs.Add(new TextureConfig
            {
                Texture2D = _stick,
                SortingOrder = Guild.GetBannerPartSortingOrder(_stick.name)
            });
            
            for (int i = 0, total = textureGraphics.Count; i < total; i++)
            {
                // A single null entry or null texture aborts the whole banner rather than
                // rendering it with a layer missing.
                if (textureGraphics[i] == null)
                {
                    GLog.Warning("Cannot prepare graphics for the guild banner because texture is null");
                    return false;
                }

                var texture = textureGraphics[i].Texture2D;
                var name = textureGraphics[i].Name;
                
                if (texture == null)
                {
                    GLog.Error("Cannot set texture graphic of the avatar because:",
                        "Texture name:" + name);
                    return false;
                }

                // The texture is renamed because BlitAndReturn looks up the layer colour by the
                // texture's name.
                texture.name = name;
                _textureConfigs.Add(new TextureConfig
                {
                    Texture2D = texture,
                    SortingOrder = Guild.GetBannerPartSortingOrder(name)
                });
            }

            return true;
        }

        private void BlitAndReturn()
        {
            if (_textureConfigs == null || _textureConfigs.Count <= 0)
            {
                GLog.Error("TextureConfigs are null or empty");
                return;
            }

            // Sorting through TextureConfig.CompareTo puts the layers in ascending SortingOrder,
            // which is the order they are blitted.
            _textureConfigs.Sort();

            var renderTexture = RenderTexture.GetTemporary(_settings.Size, _settings.Size, 0, RenderTextureFormat.ARGB32);
            // ReadPixels reads from RenderTexture.active, so the render texture is made active and
            // the previous one is restored after the read.
            var lastActive = RenderTexture.active;
            RenderTexture.active = renderTexture;
            // Clears to fully transparent so stale contents of the pooled temporary texture do not
            // show through.
            GL.Clear(true, true, new Color(0, 0, 0, 0));

            for (int i = 0, total = _textureConfigs.Count; i < total; i++)
            {
                var config = _textureConfigs[i];
                if (config == null)
                    continue;
              
                var color = Guild.GetBannerLayerColor(config.Texture2D.name, _settings.Colors);
                _modifiedMaterial.SetColor("_TexColor", color);
                Graphics.Blit(config.Texture2D, renderTexture, _modifiedMaterial);
            }

            var size = _settings.Size;
            // The result is a new texture sized Size by Size; the callback receives it.
            var sizeTexture = new Texture2D(size, size, TextureFormat.ARGB32, false);
            sizeTexture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            sizeTexture.Apply();

            RenderTexture.active = lastActive;

            if (_onRenderFinished != null)
                _onRenderFinished(sizeTexture);

            // Released only after the pixels are copied and the callback has run.
            renderTexture.DiscardContents();
            RenderTexture.ReleaseTemporary(renderTexture);

            _textureConfigs.Clear();
        }

        /// <summary>
        /// Orders layers by SortingOrder, and any object that is not a TextureConfig compares as
        /// -1.
        /// </summary>
        private class TextureConfig : System.IComparable
        {
            public Texture2D Texture2D;
            public int SortingOrder;

            public int CompareTo(object obj)
            {
                var c = obj as TextureConfig;
                if (c == null)
                    return -1;

                if (c == this)
                    return 0;
                
                return SortingOrder.CompareTo(c.SortingOrder);
            }
        }
    }
}

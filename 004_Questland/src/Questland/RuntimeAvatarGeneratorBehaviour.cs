/*
 * Composes a 128x128 avatar texture from layered graphics in one synchronous call. RenderAvatar
 * stores the hair and body tints and creates its material copies once. It then turns each named
 * texture into a TextureConfig holding its sorting order and coloring type. BlitAndReturn sorts
 * those layers, blits each onto a cleared temporary RenderTexture through the material matching
 * its coloring type, copies the pixels into a new Texture2D and passes it to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class RuntimeAvatarGeneratorBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Orders layers for List.Sort by ascending SortingOrder, so lower orders are blitted first
        /// and higher ones are drawn after them; orders 2, 0, 1 blit as 0, 1, 2. Entries without a
        /// Config sort last, and a null comparand sorts after this one.
        /// </summary>
        private class TextureConfig : IComparable
        {
            public Texture2D Texture2D;
            public AvatarTextureGraphicSetup Config;

            public int CompareTo(object obj)
            {
                var otherTextureConfig = obj as TextureConfig;

                if (otherTextureConfig == null)
                {
                    return -1;
                }

                if (otherTextureConfig == this)
                {
                    return 0;
                }
                
                if (Config == null)
                {
                    return 1;
                }
                
                if (otherTextureConfig.Config == null)
                {
                    return -1;
                }

                return Config.SortingOrder.CompareTo(otherTextureConfig.Config.SortingOrder);
            }
        }

        private const int AVATAR_WIDTH_AND_HEIGHT = 128;

        [SerializeField] private Material _bodyMaterial;
        [SerializeField] private Material _hairMaterial;
        [SerializeField] private Material _defaultMaterial;

        private Material _bodyMaterialInstance;
        private Material _hairMaterialInstance;
        private Material _defaultMaterialInstance;

        private Color _hairColor;
        private Color _bodyColor;

        public bool IsRendering { get; private set; }

        /// <summary>
        /// Layers of the render in progress; rebuilt by TryPrepareTextureGraphics and cleared after
        /// each blit.
        /// </summary>
        private readonly List<TextureConfig> _textureConfigs = new List<TextureConfig>();

        private Action<Texture2D> _onAvatarRendered;

        /// <summary>
        /// The callback runs before this method returns, with the new texture or with null when
        /// preparation fails.
        /// </summary>
        public void RenderAvatar(List<TextureGraphic> textureGraphics, Color hairColor, Color bodyColor,
            Action<Texture2D> onAvatarRendered)
        {
            _bodyColor = bodyColor;
            _hairColor = hairColor;

            // Material copies are made on first use and reused, so setting their colors leaves the
            // serialized source materials unchanged.
            if (_bodyMaterialInstance == null)
            {
                _bodyMaterialInstance = new Material(_bodyMaterial);
            }

            if (_hairMaterialInstance == null)
            {
                _hairMaterialInstance = new Material(_hairMaterial);
            }

            if (_defaultMaterialInstance == null)
            {
                _defaultMaterialInstance = new Material(_defaultMaterial);
            }

            _onAvatarRendered = onAvatarRendered;

            if (onAvatarRendered == null)
            {
                GLog.Error("OnAvatarRendered callback must be delivered");
                return;
            }

            if (!TryPrepareTextureGraphics(textureGraphics))
            {
                GLog.Error("Tried to prepare settings for rendering of the avatar, but preparation failed");
                onAvatarRendered(null);
                return;
            }

            BlitAndReturn();
        }

        /// <summary>
        /// Skips null entries and entries without a texture, and returns true even if every entry
        /// was skipped; BlitAndReturn's empty check then stops the render.
        /// </summary>
        private bool TryPrepareTextureGraphics(List<TextureGraphic> textureGraphics)
        {
            _textureConfigs.Clear();

            if (textureGraphics == null || textureGraphics.Count <= 0)
            {
                GLog.Info("Texture graphics given to prepare hero profile avatar are null or empty!");
                return false;
            }

            for (int i = 0, count = textureGraphics.Count; i < count; i++)
            {
                if (textureGraphics[i] == null)
                {
                    continue;
                }

                var texture = textureGraphics[i].Texture2D;
                var name = textureGraphics[i].Name;
                var config = new AvatarTextureGraphicSetup(name);

                if (texture == null)
                {
                    GLog.Warning(
                        "Cannot set texture graphic of the avatar because", "Texture name:" + name);
                    continue;
                }

                _textureConfigs.Add(new TextureConfig()
                {
                    Texture2D = texture,
                    Config = config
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

            _bodyMaterialInstance.color = _bodyColor;
            _hairMaterialInstance.color = _hairColor;
            _defaultMaterialInstance.color = Color.white;

            _textureConfigs.Sort();

            // Temporary 128x128 ARGB32 texture from Unity's pool with no depth buffer, released at
            // the end of this method.
            var renderTexture = RenderTexture.GetTemporary(AVATAR_WIDTH_AND_HEIGHT, AVATAR_WIDTH_AND_HEIGHT, 0, 
                RenderTextureFormat.ARGB32);

            // The previously active target is saved and restored after ReadPixels, which reads
            // from whichever render texture is active.
            RenderTexture currentRenderTexture = RenderTexture.active;

            RenderTexture.active = renderTexture;

            GL.Clear(true, true, new Color(0, 0, 0, 0)); //to clear the background

            for (int i = 0, count = _textureConfigs.Count; i < count; i++)
            {
                var textureConfig = _textureConfigs[i];

                if (textureConfig == null)
                {
                    continue;
                }

                // Coloring types other than None, Body and Hair are not drawn.
                switch (textureConfig.Config.ColoringType)
                {
                    case AvatarColoringType.None:
                        Graphics.Blit(textureConfig.Texture2D, renderTexture, _defaultMaterial);
                        break;
                    case AvatarColoringType.Body:
                        Graphics.Blit(textureConfig.Texture2D, renderTexture, _bodyMaterialInstance);
                        break;
                    case AvatarColoringType.Hair:
                        Graphics.Blit(textureConfig.Texture2D, renderTexture, _hairMaterialInstance);
                        break;
                }
            }

            // A new texture is created on every render and handed to the callback; Apply uploads
            // the read pixels to the GPU.
            Texture2D result = new Texture2D(AVATAR_WIDTH_AND_HEIGHT, AVATAR_WIDTH_AND_HEIGHT);
            result.ReadPixels(new Rect(0, 0, AVATAR_WIDTH_AND_HEIGHT, AVATAR_WIDTH_AND_HEIGHT), 0, 0);
            result.Apply();

            RenderTexture.active = currentRenderTexture;

            _onAvatarRendered?.Invoke(result);

            IsRendering = false;

            renderTexture.DiscardContents();
            RenderTexture.ReleaseTemporary(renderTexture);

            _textureConfigs.Clear();
        }
    }
}

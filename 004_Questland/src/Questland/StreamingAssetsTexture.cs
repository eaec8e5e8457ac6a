/*
 * Loads a texture named in the inspector from streaming assets into a RawImage when asked to.
 * Optionally, it clears the image when the component is disabled.
 */
using System;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class StreamingAssetsTexture : MonoBehaviour
    {
        [SerializeField]
        private string _fileName;

        [SerializeField]
        private RawImage _rawImage;

        [SerializeField]
        private bool _clearOnDisable = true;

        private void OnDisable()
        {
            if (_rawImage != null && _clearOnDisable)
                _rawImage.texture = null;
        }

        /// <summary>
        /// Returns at once if the file name or target image is missing, and in that case onFinished
        /// is never called.
        /// </summary>
        public void Preload(Action onFinished = null)
        {
            if (string.IsNullOrEmpty(_fileName) || _rawImage == null) 
                return;

            CoroutineRunner.Run(ResourceLoader.LoadTextureFromStreamingAssets(_fileName, (texture) =>
            {
                // The load completes later, so the component may already be destroyed. In that
                // case the texture is dropped and onFinished is skipped.
                if (this == null || this.Destroyed() || _rawImage == null)
                    return;

                _rawImage.texture = texture;
                onFinished?.Invoke();
            }));
        }
    }
}

/*
 * Renders a pet through a dedicated camera into a render texture that UI can display. The texture
 * is static, so all instances share one, created on first use at the size of whichever instance
 * asks first. Release returns it to Unity's temporary pool, clears the field so the next request
 * allocates again, and turns the camera off.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class UUIPetBahaviour : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private Vector2 _renderTextureSize;

        private static RenderTexture _renderTexture;

        private RenderTexture RenderTexture
        {
            get
            {
                return _renderTexture ??
                       (_renderTexture =
                           RenderTexture.GetTemporary(
                               _renderTextureSize.x.Round(),
                               _renderTextureSize.y.Round(), 0, RenderTextureFormat.ARGB32));
            }
        }

        public RenderTexture GetPetTexture()
        {
            _camera.gameObject.Activate();
            _camera.targetTexture = RenderTexture;

            return RenderTexture;
        }

        public void Release()
        {
            if (_renderTexture != null)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
                _renderTexture = null;
            }
            _camera.gameObject.Deactivate();
        }

        private void OnDestroy()
        {
            Release();
        }
    }
}

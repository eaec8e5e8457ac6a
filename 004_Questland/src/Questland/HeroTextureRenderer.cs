/*
 * Lazily creates a render texture and makes the attached camera render into it, so the hero can be
 * drawn offscreen and shown elsewhere.
 */
using UnityEngine;

namespace Questland
{
	[RequireComponent(typeof(Camera))]
	public class HeroTextureRenderer : MonoBehaviour
	{
		private RenderTexture _heroTexture;
		private Camera _camera;

		[SerializeField]
		private Vector2 _resolution = new Vector2(640f, 800f);
		[SerializeField]
		private bool _scaleToScreenWidth = true;
		[SerializeField]
		private float _scaleMultiplier = 1f;

		public RenderTexture GetRenderTexture()
		{
			if (_heroTexture == null)
			{
				CreateRenderTexture();
			}

			if (_heroTexture == null)
			{
				Log.Message(MessageType.Warning,"Was expecting render texture after CreateRenderTexture() but it's still null");
			}

			return _heroTexture;
		}

		/// <summary>
		/// With the defaults (640x800, multiplier 1) on a screen 1080 wide, the scale is 1.6875 and
		/// the texture is 1080x1350. A zero width returns before any texture is created, so
		/// GetRenderTexture logs its warning and returns null.
		/// </summary>
		private void CreateRenderTexture()
		{
			_camera = GetComponent<Camera>();

			if (_camera != null)
			{
				_camera.depth = -5;
				
				if (_resolution.x == 0f)
				{
					return;
				}
				
				var resolution = _resolution;
				if (_scaleToScreenWidth)
				{
					float scaleMultiplier = _scaleMultiplier * Screen.width / resolution.x;
					resolution = new Vector2(_resolution.x * scaleMultiplier, _resolution.y * scaleMultiplier);
				}

				var texture = new RenderTexture((int)resolution.x, (int)resolution.y, 16, RenderTextureFormat.ARGB32)
				{
					antiAliasing = 2,
					filterMode = FilterMode.Trilinear,
					autoGenerateMips = false
				};

				_camera.targetTexture = texture;
				
				if (_heroTexture != null)
				{
					Log.Message(MessageType.Info,"Overriding hero render texture");
				}

				_heroTexture = texture;
			}
		}
	}
}

using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Renders the main hero's body, through the camera of his body object, into the hero texture
	/// that the avatars of the screens show. The picture is rendered again when the hero changes
	/// (gear, look) and cached between.
	/// </summary>
	public class HeroRenderGetter : MonoBehaviour
	{
		private static HeroRenderGetter _instance;
		private static bool _dirty = true;

		private Camera _camera;

		private void Awake()
		{
			_instance = this;
		}

		private void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}

		/// <summary>Takes the camera of the hero's body object.</summary>
		public void Initialize(Camera heroCamera)
		{
			_instance = this;
			_camera = heroCamera;
			if (_camera != null)
			{
				_camera.targetTexture = RenderTextureGenerator.GetRenderTexture(RenderTextureGenerator.TextureType.Hero);
				_camera.enabled = false;
			}
			_dirty = true;
		}

		/// <summary>The hero's texture, rendered again first when the hero changed.</summary>
		public static Texture GetHeroAvatar()
		{
			if (_dirty)
				ForceRefreshTexutre();
			return RenderTextureGenerator.GetRenderTexture(RenderTextureGenerator.TextureType.Hero);
		}

		/// <summary>The hero changed: his picture is rendered again when next asked for.</summary>
		public static void RefreshHeroBody()
		{
			_dirty = true;
		}

		/// <summary>Renders the hero's picture now.</summary>
		public static void ForceRefreshTexutre()
		{
			if (_instance == null || _instance._camera == null)
				return;
			// The camera draws into the hero texture on its next frame.
			_instance._camera.enabled = true;
			_dirty = false;
		}

		/// <summary>Drops the cached picture, as when the player signs in again.</summary>
		public static void ClearCachedRenderTexture()
		{
			_dirty = true;
		}
	}
}

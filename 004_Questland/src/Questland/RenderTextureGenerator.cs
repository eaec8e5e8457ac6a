using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The textures that cameras render models into for the screens (the hero on his panels). One
	/// texture per kind is made on first use and kept. A camera renders into it only while the
	/// screen showing it is enabled, and lets it go when that screen is destroyed.
	/// </summary>
	public static class RenderTextureGenerator
	{
		public enum TextureType
		{
			Hero,
		}

		private const int TEXTURE_SIZE = 512;
		private const int DEPTH_BITS = 16;

		private static readonly Dictionary<TextureType, RenderTexture> _textures = new Dictionary<TextureType, RenderTexture>();

		public static RenderTexture GetRenderTexture(TextureType type)
		{
			RenderTexture texture;
			if (!_textures.TryGetValue(type, out texture) || texture == null)
			{
				texture = new RenderTexture(TEXTURE_SIZE, TEXTURE_SIZE, DEPTH_BITS, RenderTextureFormat.ARGB32);
				_textures[type] = texture;
			}
			return texture;
		}

		/// <summary>The screen's camera starts rendering the hero into his texture.</summary>
		public static void OnParentEnable(Camera camera)
		{
			if (camera == null)
				return;
			camera.targetTexture = GetRenderTexture(TextureType.Hero);
			camera.enabled = true;
		}

		/// <summary>The screen is hidden: its camera stops rendering.</summary>
		public static void OnParentDisable(Camera camera)
		{
			if (camera == null)
				return;
			camera.enabled = false;
		}

		/// <summary>The screen goes away: its camera lets the texture go.</summary>
		public static void OnParentDestroy(Camera camera)
		{
			if (camera == null)
				return;
			camera.enabled = false;
			camera.targetTexture = null;
		}
	}
}

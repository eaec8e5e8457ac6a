using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Questland
{
	/// <summary>
	/// The game's way to assets shipped with it: assets loaded by their path under the resources,
	/// kept in a cache until the cache is cleared, and files read from the streaming assets.
	/// Tablets (a screen ratio under 1.5) first look for a "_tablet" variant of an asset.
	/// </summary>
	public static partial class ResourceLoader
	{
		private const string TabletSuffix = "_tablet";
		private const float TabletMaxRatio = 1.5f;

		private static readonly Dictionary<string, Object> LoadedAssets = new Dictionary<string, Object>();

		/// <summary>
		/// Loads the asset of that path (its tablet variant first on tablets, unless told not to),
		/// from the cache when it was loaded before, and hands it to onLoaded on a later frame; null when
		/// there is no such asset.
		/// </summary>
		public static void LoadAsync<T>(string path, Action<T> onLoaded, bool forceNonTablet = false) where T : Object
		{
			var asset = LoadVariant<T>(path, forceNonTablet);
			if (onLoaded != null)
				Tornelia.Stone.Utils.CoroutineRunner.Run(CallBack(onLoaded, asset));
		}

		private static T LoadVariant<T>(string path, bool forceNonTablet) where T : Object
		{
			T asset = null;
			if (!string.IsNullOrEmpty(path))
			{
				if (!forceNonTablet && IsTablet())
					asset = Load<T>(path + TabletSuffix);
				if (asset == null)
					asset = Load<T>(path);
			}
			return asset;
		}

		private static IEnumerator CallBack<T>(Action<T> onLoaded, T asset)
		{
			yield return null;
			onLoaded(asset);
		}

		/// <summary>
		/// Forgets every cached asset, so the next load reads it again.
		/// </summary>
		public static void ClearFileCache()
		{
			LoadedAssets.Clear();
		}

		/// <summary>
		/// Puts the object and everything under it on the layer (so a spawned element is drawn by the
		/// camera of its new parent).
		/// </summary>
		public static void SetLayer(Transform root, int layer)
		{
			if (root == null)
				return;

			root.gameObject.layer = layer;
			for (int i = 0; i < root.childCount; i++)
				SetLayer(root.GetChild(i), layer);
		}

		public static void SetLayer(GameObject root, int layer)
		{
			if (root != null)
				SetLayer(root.transform, layer);
		}

		/// <summary>
		/// The memory a texture takes: four bytes a pixel, a third more with its mipmaps.
		/// </summary>
		public static long GetMemoryUsageBytes(Texture texture)
		{
			if (texture == null)
				return 0;

			long bytes = (long)texture.width * texture.height * 4;
			var texture2D = texture as Texture2D;
			if (texture2D != null && texture2D.mipmapCount > 1)
				bytes = bytes * 4 / 3;

			return bytes;
		}

		/// <summary>
		/// Reads a text file of the streaming assets; onLoaded gets null when there is none.
		/// </summary>
		public static IEnumerator LoadTextFromStreamingAssets(string path, Action<string> onLoaded)
		{
			string text = null;
			var fullPath = Path.Combine(Application.streamingAssetsPath, path ?? string.Empty);
			if (File.Exists(fullPath))
				text = File.ReadAllText(fullPath);

			yield return null;

			if (onLoaded != null)
				onLoaded(text);
		}

		/// <summary>
		/// Reads an image file of the streaming assets into a texture; onLoaded gets null when there is
		/// none or it is no image.
		/// </summary>
		public static IEnumerator LoadTextureFromStreamingAssets(string fileName, Action<Texture2D> onLoaded)
		{
			Texture2D texture = null;
			var fullPath = Path.Combine(Application.streamingAssetsPath, fileName ?? string.Empty);
			if (File.Exists(fullPath))
			{
				var candidate = new Texture2D(2, 2);
				if (candidate.LoadImage(File.ReadAllBytes(fullPath)))
					texture = candidate;
			}

			yield return null;

			if (onLoaded != null)
				onLoaded(texture);
		}

		private static T Load<T>(string path) where T : Object
		{
			var key = typeof(T).FullName + "|" + path;
			Object cached;
			if (LoadedAssets.TryGetValue(key, out cached) && cached != null)
				return cached as T;

			var asset = Resources.Load<T>(path);
			if (asset != null)
				LoadedAssets[key] = asset;

			return asset;
		}

		public static bool IsTablet()
		{
			float longSide = Mathf.Max(Screen.width, Screen.height);
			float shortSide = Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
			return longSide / shortSide < TabletMaxRatio;
		}
	}
}

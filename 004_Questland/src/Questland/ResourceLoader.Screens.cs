using System;
using System.Collections.Generic;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
	/// <summary>
	/// The loader's pieces for screens and popups: graphics named by a bundle (they live under
	/// Graphics/&lt;id&gt; like the other graphics of an ID), monster avatars and previews, chest and
	/// boost art, reward icons, and the clean-up of unused assets, which a running draw may hold off.
	/// </summary>
	public static partial class ResourceLoader
	{
		private static bool _cleaningSuppressed;

		/// <summary>The prefab of a bundle; the callback gets null when there is none.</summary>
		public static void LoadGameObjectFromBundle(AssetBundleInfo bundle, Action<GameObject> onLoaded)
		{
			if (onLoaded != null)
				onLoaded(bundle == null ? null : Load<GameObject>(GraphicsFolder + bundle.GraphicsId));
		}

		/// <summary>
		/// A bundle that holds either a prefab or a picture: the callback gets the prefab, or else the
		/// texture (both null when the bundle has neither).
		/// </summary>
		public static void LoadGameObjectOrTexture(AssetBundleInfo bundle, Action<GameObject, Texture2D> onLoaded)
		{
			if (onLoaded == null)
				return;

			GameObject prefab = bundle == null ? null : Load<GameObject>(GraphicsFolder + bundle.GraphicsId);
			Texture2D texture = bundle == null || prefab != null ? null : Load<Texture2D>(GraphicsFolder + bundle.GraphicsId);
			onLoaded(prefab, texture);
		}

		/// <summary>
		/// A prefab shipped with the game under resourcePath, or else the one of the named bundle;
		/// either source can be turned off.
		/// </summary>
		public static void LoadFromMixedGraphics(string resourcePath, string bundleName, Action<GameObject> onLoaded, bool loadFromResources = true, bool loadFromWeb = true)
		{
			GameObject prefab = null;
			if (loadFromResources && !string.IsNullOrEmpty(resourcePath))
				prefab = Load<GameObject>(resourcePath);
			if (prefab == null && loadFromWeb && !string.IsNullOrEmpty(bundleName))
				prefab = Load<GameObject>(GraphicsFolder + bundleName);

			if (onLoaded != null)
				onLoaded(prefab);
		}

		/// <summary>
		/// A monster's avatar by its graphic ID. The job is handed back so a caller can cancel it; a
		/// cancelled job does not call back.
		/// </summary>
		public static ResourceJob<Sprite> LoadMonsterAvatar(int graphicsId, Action<Sprite> onLoaded)
		{
			var job = new ResourceJob<Sprite> { OnResourceLoaded = onLoaded };
			if (!job.Start())
				return job;

			Sprite sprite = null;
			LoadSpriteWithCache(graphicsId, loaded => sprite = loaded);
			return job.Finish(sprite);
		}

		/// <summary>The full-size preview of a monster by its graphic ID.</summary>
		public static void LoadMonsterPreview(int graphicsId, Action<Sprite> onLoaded)
		{
			LoadSpriteWithCache(graphicsId, onLoaded);
		}

		/// <summary>The optimized item icon as reward lists show it: framed, with the amount.</summary>
		public static QLItemIcon CreateIconOptimizedRewardInfo(Transform parent)
		{
			return CreateIconOptimized(parent, QLItemIconElements.InventoryFrame | QLItemIconElements.Amount);
		}

		/// <summary>
		/// Frees what nothing uses any more: the cached assets (unless told to keep them), the
		/// engine's unused assets, and a garbage collection (unless told not to). Held off while a
		/// draw suppresses cleaning; onFinished is called either way.
		/// </summary>
		public static void Clean(Action onFinished = null, bool clearCache = true, bool collectGarbage = true)
		{
			if (!_cleaningSuppressed)
			{
				if (clearCache)
					ClearFileCache();
				Resources.UnloadUnusedAssets();
				if (collectGarbage)
					GC.Collect();
			}

			if (onFinished != null)
				onFinished();
		}

		public static void SuppressCleaning()
		{
			_cleaningSuppressed = true;
		}

		public static void ResumeCleaning()
		{
			_cleaningSuppressed = false;
		}

		/// <summary>Puts the two halves of a chest's art (Graphics/&lt;id&gt;_bottom, _top) on the images.</summary>
		public static void LoadChestBundleSprites(AssetBundleInfo bundle, Image bottom, Image top)
		{
			SetBundleSprite(bundle, "_bottom", bottom);
			SetBundleSprite(bundle, "_top", top);
		}

		/// <summary>Puts the strip of items rolling past a chest draw on both side images.</summary>
		public static void LoadChestRollSprite(AssetBundleInfo bundle, Image left, Image right)
		{
			SetBundleSprite(bundle, string.Empty, left);
			SetBundleSprite(bundle, string.Empty, right);
		}

		/// <summary>The icon of a pet's skill; the callback gets null when there is none.</summary>
		public static void LoadPetSkillIcon(AssetBundleInfo bundle, Action<Texture2D> onLoaded)
		{
			if (onLoaded != null)
				onLoaded(bundle == null ? null : Load<Texture2D>(GraphicsFolder + bundle.GraphicsId));
		}

		/// <summary>The animation shown on reaching a boost level.</summary>
		public static void LoadBoostAnimation(int level, Action<GameObject> onLoaded)
		{
			LoadAsync("UUI/Boosts/BoostAnimation_" + level, onLoaded);
		}

		/// <summary>The full-screen animation of a boost level.</summary>
		public static void LoadBigBoostAnimation(int level, Action<GameObject> onLoaded)
		{
			LoadAsync("UUI/Boosts/BigBoostAnimation_" + level, onLoaded);
		}

		/// <summary>The top bar of a barter shop, from its graphic, or the shop type's own when it has none.</summary>
		public static void LoadUUIBarterShopTopBar(int graphicsId, BarterShopType type, Action<GameObject> onLoaded)
		{
			GameObject prefab = graphicsId > 0 ? Load<GameObject>(GraphicsFolder + graphicsId) : null;
			if (prefab == null)
				prefab = Load<GameObject>("UUI/BarterShops/TopBar_" + type);
			if (onLoaded != null)
				onLoaded(prefab);
		}

		/// <summary>The prefab of an NPC by its type; the callback gets null when there is none.</summary>
		public static void LoadNPCBundlePrefab(NPCType type, Action<GameObject> onLoaded)
		{
			LoadAsync("UUI/NPCs/" + type, onLoaded);
		}

		/// <summary>
		/// A copy of the template under the container, on the container's layer; the copy starts
		/// hidden when asked. Null without a template.
		/// </summary>
		public static GameObject LoadTemplateItem(GameObject template, Transform container, bool hidden = false)
		{
			if (template == null)
				return null;

			GameObject copy = Object.Instantiate(template, container, false);
			if (container != null)
				SetLayer(copy.transform, container.gameObject.layer);
			if (hidden)
				copy.SetActive(false);
			return copy;
		}

		/// <summary>Gives every material under the root its shader again, found by name.</summary>
		public static void RefreshShaders(Transform root)
		{
			if (root == null)
				return;

			foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
			{
				foreach (var material in renderer.sharedMaterials)
				{
					if (material != null && material.shader != null)
						material.shader = Shader.Find(material.shader.name) ?? material.shader;
				}
			}
		}

		/// <summary>Loads the items' icon art ahead of showing them, then calls onFinished.</summary>
		public static void CacheItemIcons(List<GearItem> items, Action onFinished)
		{
			if (items != null)
			{
				foreach (var item in items)
				{
					if (item != null && item.AssetBundleInfo != null)
						LoadSpriteWithCache(item.AssetBundleInfo.GraphicsId, null);
				}
			}

			if (onFinished != null)
				onFinished();
		}

		private static void SetBundleSprite(AssetBundleInfo bundle, string suffix, Image target)
		{
			if (bundle == null || target == null)
				return;

			var sprite = Load<Sprite>(GraphicsFolder + bundle.GraphicsId + suffix);
			if (sprite != null)
				target.sprite = sprite;
		}
	}
}

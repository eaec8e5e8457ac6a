using System;
using System.Collections.Generic;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
	/// <summary>
	/// The loader's pieces for screens, popups and slots: templates, prefabs and pictures named by a
	/// graphics id, item, spin and chest sprites, monster, hero-look and pet art, reward icons and
	/// hero avatars, the sprite cache and the cached PNG pictures.
	/// A prefab of a graphics id is looked for under the resources (Graphics/&lt;id&gt;); a picture of
	/// a graphics id comes from the resources or, failing that, from the game's asset bundle
	/// manager. Every load answers through its callback, with null where nothing is found.
	/// </summary>
	public static partial class ResourceLoader
	{
		/// <summary>The icon sprites kept between screens.</summary>
		public static readonly SpriteCache SpriteCache = new SpriteCache();

		/// <summary>The loads and saves of cached PNG pictures.</summary>
		public static readonly PngHelper PngHelper = new PngHelper();

		#region Templates

		/// <summary>
		/// Puts an instance of the template under the container and gives it back (null for no
		/// template); with setLayer it takes the container's layer, to be drawn by its camera.
		/// </summary>
		public static GameObject LoadTemplateItem(GameObject template, Transform container, bool setLayer = false)
		{
			if (template == null)
				return null;

			var instance = Object.Instantiate(template, container, false);
			if (setLayer && instance != null && container != null)
				SetLayer(instance.transform, container.gameObject.layer);
			return instance;
		}

		/// <summary>
		/// Gives every material under the root its shader again by name (bundled materials come with
		/// shaders of their own build).
		/// </summary>
		public static void RefreshShaders(Transform root)
		{
			if (root == null)
				return;

			foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
			{
				foreach (var material in renderer.sharedMaterials)
				{
					if (material != null && material.shader != null)
						material.shader = Shader.Find(material.shader.name);
				}
			}
		}

		#endregion

		#region Prefabs and pictures of a graphics id

		/// <summary>The prefab of a graphics id; onLoaded gets null when there is none.</summary>
		public static void LoadGameObjectFromBundle(AssetBundleInfo info, Action<GameObject> onLoaded)
		{
			var prefab = info == null ? null : Load<GameObject>(GraphicsFolder + info.GraphicsId);
			if (onLoaded != null)
				onLoaded(prefab);
		}

		public static void LoadInfoNewsBackgroundFromBundle(AssetBundleInfo info, Action<GameObject> onLoaded)
		{
			LoadGameObjectFromBundle(info, onLoaded);
		}

		/// <summary>
		/// A graphic that is a prefab or a picture: the prefab when there is one, otherwise the
		/// picture; both null when there is neither.
		/// </summary>
		public static void LoadGameObjectOrTexture(AssetBundleInfo info, Action<GameObject, Texture2D> onLoaded)
		{
			if (onLoaded == null)
				return;

			LoadGameObjectFromBundle(info, prefab =>
			{
				if (prefab != null)
				{
					onLoaded(prefab, null);
					return;
				}

				LoadTexture(info, texture => onLoaded(null, texture));
			});
		}

		/// <summary>The top bar of a barter shop: its graphic, or the shop type's own when it has none.</summary>
		public static void LoadUUIBarterShopTopBar(int graphicsId, BarterShopType type, Action<GameObject> onLoaded)
		{
			var prefab = graphicsId > 0 ? Load<GameObject>(GraphicsFolder + graphicsId) : null;
			if (prefab == null)
				prefab = Load<GameObject>("UUI/BarterShop/TopBar" + type);
			if (onLoaded != null)
				onLoaded(prefab);
		}

		public static void LoadNPCBundlePrefab(NPCType type, Action<GameObject> onLoaded)
		{
			LoadAsync<GameObject>("UUI/NPC/" + type, onLoaded);
		}

		/// <summary>The glow animation of an item's boost level.</summary>
		public static void LoadBoostAnimation(int level, Action<GameObject> onLoaded)
		{
			LoadAsync<GameObject>("UUI/Boost/BoostAnimation" + level, onLoaded);
		}

		/// <summary>The boost animation of the big item icons.</summary>
		public static void LoadBigBoostAnimation(int level, Action<GameObject> onLoaded)
		{
			LoadAsync<GameObject>("UUI/Boost/BigBoostAnimation" + level, onLoaded);
		}

		/// <summary>
		/// The picture of a graphic: from the resources, or from its asset bundle (released once
		/// handed over, as the guild banners do). onLoaded gets null when there is none.
		/// </summary>
		private static void LoadTexture(AssetBundleInfo info, Action<Texture2D> onLoaded)
		{
			if (onLoaded == null)
				return;

			if (info == null)
			{
				onLoaded(null);
				return;
			}

			var texture = Load<Texture2D>(GraphicsFolder + info.GraphicsId);
			var bundles = BundleSource();
			if (texture != null || bundles == null)
			{
				onLoaded(texture);
				return;
			}

			bundles.GetAssetBundle(info, (resource, release) =>
			{
				onLoaded(resource != null ? resource.Texture : null);
				if (release != null)
					release();
			});
		}

		private static ResourcesManager BundleSource()
		{
			return GameMaster.IsInstanceCreated() ? GameMaster.Resources : null;
		}

		#endregion

		#region Sprites

		/// <summary>The icon of a pet skill.</summary>
		public static void LoadPetSkillIcon(AssetBundleInfo info, Action<Texture2D> onLoaded)
		{
			LoadTexture(info, onLoaded);
		}

		/// <summary>
		/// Puts the sprite of an item's graphic on the image (kept in the sprite cache); onLoaded runs
		/// when there was one, onFinished after every attempt. The image keeps its sprite otherwise.
		/// </summary>
		public static void CreateItemSpriteIcon(long itemId, AssetBundleInfo info, GearItem.EquipSlot slot, GearItem.ItemQuality quality,
			Image target, IconType iconType, Action onLoaded = null, Action onFinished = null)
		{
			LoadCachedSprite(info, sprite =>
			{
				if (sprite != null && target != null)
				{
					target.sprite = sprite;
					if (onLoaded != null)
						onLoaded();
				}

				if (onFinished != null)
					onFinished();
			});
		}

		/// <summary>Loads the icons of the items into the sprite cache, then calls onFinish.</summary>
		public static void CacheItemIcons(List<GearItem> items, Action onFinish)
		{
			int left = items == null ? 0 : items.Count;
			if (left == 0)
			{
				if (onFinish != null)
					onFinish();
				return;
			}

			foreach (var item in items)
			{
				LoadCachedSprite(item == null ? null : item.AssetBundleInfo, sprite =>
				{
					left--;
					if (left == 0 && onFinish != null)
						onFinish();
				});
			}
		}

		/// <summary>Puts the picture of a spin slot on the image.</summary>
		public static void CreateSpinSpriteIcon(AssetBundleInfo info, Image target)
		{
			LoadCachedSprite(info, sprite =>
			{
				if (sprite != null && target != null)
					target.sprite = sprite;
			});
		}

		/// <summary>The header picture of a special offer (its graphics id); nothing for 0.</summary>
		public static void LoadSpecialOfferHeader(int graphicsId, Image target)
		{
			if (graphicsId <= 0 || target == null)
				return;

			LoadSpriteWithCache(graphicsId, sprite =>
			{
				if (sprite != null && target != null)
					target.sprite = sprite;
			});
		}

		/// <summary>The jumping chest's halves: Graphics/&lt;id&gt;_bottom and _top.</summary>
		public static void LoadChestBundleSprites(AssetBundleInfo info, Image bottom, Image top)
		{
			if (info == null)
				return;

			SetSprite(bottom, Load<Sprite>(GraphicsFolder + info.GraphicsId + "_bottom"));
			SetSprite(top, Load<Sprite>(GraphicsFolder + info.GraphicsId + "_top"));
		}

		/// <summary>The strip of items rolling by on both sides of an opening chest.</summary>
		public static void LoadChestRollSprite(AssetBundleInfo info, Image left, Image right)
		{
			LoadCachedSprite(info, sprite =>
			{
				SetSprite(left, sprite);
				SetSprite(right, sprite);
			});
		}

		/// <summary>
		/// A monster's avatar; the returned job may be cancelled, and then onLoaded is not called.
		/// </summary>
		public static ResourceJob<Sprite> LoadMonsterAvatar(int graphicsId, Action<Sprite> onLoaded)
		{
			var job = new ResourceJob<Sprite> { OnResourceLoaded = onLoaded };
			job.Start();
			LoadSpriteWithCache(graphicsId, sprite => job.Finish(sprite));
			return job;
		}

		/// <summary>The big picture of a monster (bosses' previews).</summary>
		public static void LoadMonsterPreview(int graphicsId, Action<Sprite> onLoaded)
		{
			LoadSpriteWithCache(graphicsId, onLoaded);
		}

		private static void LoadCachedSprite(AssetBundleInfo info, Action<Sprite> onLoaded)
		{
			if (info == null)
			{
				onLoaded(null);
				return;
			}

			Sprite sprite;
			if (SpriteCache.TryGet(info.GraphicsId, out sprite))
			{
				onLoaded(sprite);
				return;
			}

			sprite = Load<Sprite>(GraphicsFolder + info.GraphicsId);
			SpriteCache.Add(info.GraphicsId, sprite);
			onLoaded(sprite);
		}

		private static void SetSprite(Image target, Sprite sprite)
		{
			if (target != null && sprite != null)
				target.sprite = sprite;
		}

		#endregion

		#region Monsters, battles, heroes and pets

		/// <summary>The decorations of a battle location's bundle (Battle/Locations/&lt;bundle&gt;).</summary>
		public static GameObject GetObjectFromBattleBundle(AssetBundle bundle)
		{
			return bundle == null ? null : Load<GameObject>("Battle/Locations/" + bundle.name);
		}

		/// <summary>The look of a body part of the barber shops; null for an unknown part.</summary>
		public static AssetBundleInfo LookItemBundleInfo(int lookId)
		{
			if (lookId <= 0 || GameMaster.World == null)
				return null;

			var part = GameMaster.World.BarberShop.GetBodyPartByID(lookId) ?? GameMaster.World.FemaleBarberShop.GetBodyPartByID(lookId);
			return part != null ? part.AssetBundleInfo : null;
		}

		/// <summary>The template of a body element's look.</summary>
		public static void LoadBodyElement(HeroBody.Element element, int lookId, Action<GameObject> onLoaded)
		{
			var info = LookItemBundleInfo(lookId);
			if (info != null)
			{
				LoadGameObjectFromBundle(info, onLoaded);
				return;
			}

			LoadAsync<GameObject>("Heroes/Looks/" + element + "_" + lookId, onLoaded);
		}

		/// <summary>The body template of a race, gender and class.</summary>
		public static void LoadHeroBody(HeroCharacteristics.Race race, HeroCharacteristics.Gender gender,
			HeroCharacteristics.FightingClass fightingClass, Action<GameObject> onLoaded)
		{
			LoadAsync<GameObject>("Heroes/Bodies/" + race + "_" + gender + "_" + fightingClass, onLoaded);
		}

		/// <summary>
		/// The prefab an item shows on a hero; onLoaded also gets an action to call once it is
		/// equipped (it releases nothing here).
		/// </summary>
		public static void GetItemPrefab(GearItem item, Action<GameObject, Action> onLoaded)
		{
			if (onLoaded == null)
				return;

			LoadGameObjectFromBundle(item == null ? null : item.AssetBundleInfo, prefab => onLoaded(prefab, null));
		}

		/// <summary>Spawns a pet's figure under the parent; null when the pet has none.</summary>
		public static void LoadPetGraphic(GearItem pet, Transform parent, Action<UUIPetBahaviour> onLoaded)
		{
			LoadGameObjectFromBundle(pet == null ? null : pet.GetPetGraphic(), prefab =>
			{
				UUIPetBahaviour behaviour = null;
				if (prefab != null)
				{
					var instance = Object.Instantiate(prefab, parent, false);
					behaviour = instance != null ? instance.GetComponent<UUIPetBahaviour>() : null;
				}

				if (onLoaded != null)
					onLoaded(behaviour);
			});
		}

		/// <summary>Spawns a pet's background under the parent; null when the pet has none.</summary>
		public static void LoadPetBackgroundGraphic(GearItem pet, RectTransform parent, Action<QLPetBackgroundBehaviour> onLoaded)
		{
			LoadGameObjectFromBundle(pet == null ? null : pet.GetPetBackgroundGraphic(), prefab =>
			{
				QLPetBackgroundBehaviour behaviour = null;
				if (prefab != null)
				{
					var instance = Object.Instantiate(prefab, parent, false);
					behaviour = instance != null ? instance.GetComponent<QLPetBackgroundBehaviour>() : null;
				}

				if (onLoaded != null)
					onLoaded(behaviour);
			});
		}

		#endregion

		#region Icons and avatars

		/// <summary>An item icon for rewards: frame, amount and level.</summary>
		public static QLItemIcon CreateIconOptimizedRewardInfo(Transform parent)
		{
			return CreateIconOptimized(parent, QLItemIconElements.InventoryFrame | QLItemIconElements.Amount | QLItemIconElements.Level);
		}

		/// <summary>A hero avatar of the given size at the position under the parent, from its prefab; null without the prefab.</summary>
		public static QLHeroInfoAvatarBehaviour CreateHeroAvatar(Transform parent, Vector2 localPosition, int size)
		{
			var gameObject = LoadTemplateItem(Load<GameObject>("UUI/HeroAvatar"), parent, true);
			if (gameObject == null)
				return null;

			var rect = gameObject.GetComponent<RectTransform>();
			rect.anchoredPosition = localPosition;
			rect.sizeDelta = new Vector2(size, size);
			return gameObject.GetComponent<QLHeroInfoAvatarBehaviour>();
		}

		#endregion

		#region Cleaning

		/// <summary>Forgets every cached sprite.</summary>
		public static void ForceClearSpriteCache()
		{
			SpriteCache.ForceClearAll();
			SpritesByGraphicsId.Clear();
		}

		#endregion
	}
}

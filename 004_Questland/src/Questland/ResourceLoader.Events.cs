using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// The loader's pieces for events, quests, the map and the shared popup parts: the NPC, badge,
	/// button and event marker prefabs, quest place and location icons, stage icons, sub-event panels
	/// and feature-unlock widgets. They are loaded by their path under the resources, with the cache of
	/// <see cref="Load{T}"/>; graphics named by an ID live under Graphics/&lt;id&gt;.
	/// </summary>
	public static partial class ResourceLoader
	{
		/// <summary>
		/// The buttons popups spawn on their own (close and info).
		/// </summary>
		public enum CustomButtons
		{
			Exit,
			Info
		}

		private const string GraphicsFolder = "Graphics/";
		private static readonly Dictionary<int, Sprite> SpritesByGraphicsId = new Dictionary<int, Sprite>();

		public static GameObject LoadNPCPrefab()
		{
			return Load<GameObject>("UUI/NPC");
		}

		public static GameObject LoadQLBadgeDone()
		{
			return Load<GameObject>("UUI/Badges/QLBadgeDone");
		}

		public static GameObject LoadQLBadgeChat()
		{
			return Load<GameObject>("UUI/Badges/QLBadgeChat");
		}

		public static GameObject LoadQLBadgeNew()
		{
			return Load<GameObject>("UUI/Badges/QLBadgeNew");
		}

		public static GameObject LoadQLBadgeNewInactive()
		{
			return Load<GameObject>("UUI/Badges/QLBadgeNewInactive");
		}

		public static GameObject LoadQLBadgeNewText()
		{
			return Load<GameObject>("UUI/Badges/QLBadgeNewText");
		}

		public static GameObject LoadQLButton()
		{
			return Load<GameObject>("UUI/QLButton");
		}

		public static GameObject GameObjectLoadUUIEventMarkerNew()
		{
			return Load<GameObject>("UUI/UUIEventMarkerNew");
		}

		/// <summary>
		/// A popup's own close or info button; the tablet variant is skipped when asked.
		/// </summary>
		public static GameObject LoadPopupButton(CustomButtons type, bool forceNonTablet = false)
		{
			return LoadVariant<GameObject>("UUI/Buttons/" + type, forceNonTablet);
		}

		/// <summary>
		/// Puts the icon of a quest's target on the image: the battle location's icon for battles,
		/// otherwise the place's icon. The image keeps its sprite when there is no icon.
		/// </summary>
		public static void GetQuestIcon(Place place, BattleLocationType location, Image target)
		{
			if (target == null)
				return;

			Sprite icon = null;
			if (location != BattleLocationType.Unknown)
				icon = Load<Sprite>("Quests/Locations/" + location);
			if (icon == null)
				icon = Load<Sprite>("Quests/Places/" + place);

			if (icon != null)
				target.sprite = icon;
		}

		/// <summary>
		/// Puts the background of the place an NPC stands in on the image.
		/// </summary>
		public static void GetQuestPlace(NPCBackgroundTypes background, Image target)
		{
			if (target == null)
				return;

			var sprite = Load<Sprite>("Quests/Backgrounds/" + background);
			if (sprite != null)
				target.sprite = sprite;
		}

		/// <summary>
		/// The sprite of a graphic ID, kept once loaded; the callback gets null when there is none.
		/// </summary>
		public static void LoadSpriteWithCache(int graphicsId, Action<Sprite> onLoaded)
		{
			Sprite sprite;
			if (!SpritesByGraphicsId.TryGetValue(graphicsId, out sprite) || sprite == null)
			{
				sprite = Load<Sprite>(GraphicsFolder + graphicsId);
				if (sprite != null)
					SpritesByGraphicsId[graphicsId] = sprite;
			}

			if (onLoaded != null)
				onLoaded(sprite);
		}

		/// <summary>
		/// The icon of a stage from its image's graphic; the callback also gets the location it was
		/// asked for (slots check it is still theirs) and whether the sprite came from the cache.
		/// </summary>
		public static void LoadStageIcon(AssetBundleInfo image, int locationID, Action<Sprite, int, bool> onLoaded)
		{
			if (onLoaded == null)
				return;

			if (image == null)
			{
				onLoaded(null, locationID, false);
				return;
			}

			bool fromCache = SpritesByGraphicsId.ContainsKey(image.GraphicsId);
			LoadSpriteWithCache(image.GraphicsId, sprite => onLoaded(sprite, locationID, fromCache));
		}

		/// <summary>
		/// The panel prefab of a sub-event, by its type; null when the game has none for it.
		/// </summary>
		public static void LoadUuiSubEventPanel(SubEvent subEvent, Action<GameObject> onLoaded)
		{
			if (onLoaded == null)
				return;

			onLoaded(subEvent == null ? null : Load<GameObject>("UUI/SubEvents/" + subEvent.Type));
		}

		public static bool HasFeatureUnlockGraphic(FeatureType feature)
		{
			return Load<GameObject>(FeatureUnlockPath(feature)) != null;
		}

		/// <summary>
		/// The widget shown when a feature unlocks; null when the feature has none.
		/// </summary>
		public static void LoadFeatureUnlockWidget(FeatureType feature, Action<GameObject> onLoaded)
		{
			LoadAsync<GameObject>(FeatureUnlockPath(feature), onLoaded);
		}

		private static string FeatureUnlockPath(FeatureType feature)
		{
			return "UUI/FeatureUnlock/" + feature;
		}
	}
}

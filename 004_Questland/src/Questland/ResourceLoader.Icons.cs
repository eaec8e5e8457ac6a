using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The loader's item icons: each call makes a new icon under the given parent, on the parent's
	/// layer. The small icons' art comes from the asset bundles: an icon is a copy of its prefab,
	/// or without one its component alone. The big icon is a prefab of its own.
	/// </summary>
	public static partial class ResourceLoader
	{
		/// <summary>A plain item icon under the parent.</summary>
		public static QLItemIcon CreateIcon(Transform parent)
		{
			return CreateUnder<QLItemIcon>(parent, "ItemIcon");
		}

		/// <summary>An item icon that spawns only the parts asked for.</summary>
		public static QLItemIconOptimized CreateIconOptimized(Transform parent, QLItemIconElements elements = QLItemIconElements.None)
		{
			var icon = CreateUnder<QLItemIconOptimized>(parent, "ItemIconOptimized");
			if (elements != QLItemIconElements.None)
				icon.AddElements(elements);
			return icon;
		}

		private const string IconsFolder = "UUI/Icons/";
		private const string BigIconPath = IconsFolder + "ItemIconBig";

		/// <summary>The big icon of the item details and upgrade popups, made from its prefab.</summary>
		public static QlItemIconBig CreateBigIcon(Transform parent)
		{
			var icon = Object.Instantiate(Load<GameObject>(BigIconPath), parent, false);
			if (parent != null)
				SetLayer(icon.transform, parent.gameObject.layer);
			return icon.GetComponent<QlItemIconBig>();
		}

		private static T CreateUnder<T>(Transform parent, string name) where T : Component
		{
			// An icon is a copy of its prefab where the art gives one (its image, frame and labels).
			var prefab = Load<GameObject>(IconsFolder + name);
			if (prefab != null)
			{
				var icon = Object.Instantiate(prefab, parent, false);
				icon.name = name;
				if (parent != null)
					SetLayer(icon.transform, parent.gameObject.layer);
				return icon.GetComponent<T>();
			}
			// Else a user interface object: the grids place it by its rect.
			var gameObject = new GameObject(name);
			gameObject.AddComponent<RectTransform>();
			if (parent != null)
			{
				gameObject.transform.SetParent(parent, false);
				gameObject.layer = parent.gameObject.layer;
			}
			return gameObject.AddComponent<T>();
		}
	}
}

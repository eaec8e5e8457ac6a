/*
 * Reads a hero's body element IDs and its skin and hair colours. Instance methods reach the hero
 * through a HeroWeakReference and read its Data on each call, so they see current values. Static
 * helpers look up the skin palette named by PaletteColors.Hero_Skin and the Hero_Hair palette once
 * each. They cache the palette index and colour count in static fields and use them to wrap or
 * clamp colour indices.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using PygmyMonkey.ColorPalette;
using UnityEngine;

namespace Questland
{
	public class HeroBody
	{
		/// <summary>
		/// Values are used as integer keys in the hero's BodyElements data. Unknown comes last: it
		/// bounds the loop over real elements and is filtered out by GetAllBodyElementsByElements.
		/// </summary>
		public enum Element
		{
			Hair,
			Eyes,
			Eyebrows,
			Mouth,
			FaceSpecial,
			FacialHair,
			Body,
			Ears,
			Nose,
			Unknown
		}

		private static int _skinCustomPaletteIndex;

		private static int _skinMaxColors;

		private static bool _skinDataReceived;

		private static int _hairCustomPaletteIndex;

		private static int _hairMaxColors;

		private static bool _hairDataReceived;

		private readonly HeroWeakReference _heroRef;

		public HeroBody(Hero hero)
		{
			_heroRef = new HeroWeakReference(hero);
		}

		/// <summary>
		/// An element missing from the hero's data reads as 0.
		/// </summary>
		public int GetElementIndex(Element type)
		{
			Dictionary<int, int> bodyElements = _heroRef.Get().Data.BodyElements;
			if (!bodyElements.ContainsKey((int)type))
			{
				return 0;
			}
			return bodyElements[(int)type];
		}

		/// <summary>
		/// Returns a copy, so changes to the result do not reach the hero's data.
		/// </summary>
		public Dictionary<int, int> GetAllBodyElements()
		{
			return new Dictionary<int, int>(_heroRef.Get().Data.BodyElements);
		}

		/// <summary>
		/// Null body data gives null. Only the Unknown key is dropped; other integer keys are cast
		/// to Element as they are.
		/// </summary>
		public Dictionary<Element, int> GetAllBodyElementsByElements()
		{
			Dictionary<int, int> bodyElements = _heroRef.Get().Data.BodyElements;
			if (bodyElements == null)
			{
				return null;
			}
			Dictionary<Element, int> elementIndexes = new Dictionary<Element, int>();
			foreach (KeyValuePair<int, int> item in bodyElements.Each())
			{
				Element element = (Element)item.Key;
				if (element != Element.Unknown)
				{
					elementIndexes[element] = item.Value;
				}
			}
			return elementIndexes;
		}

		/// <summary>
		/// Looks the palette up only once. The colour count is cached, so later palette edits are
		/// not reflected in the wrapping and clamping below.
		/// </summary>
		private static void GetSkinData()
		{
			if (!_skinDataReceived)
			{
				_skinCustomPaletteIndex = ColorPaletteData.Singleton.getPaletteIndexFromName(PaletteColors.Hero_Skin.ToString());
				_skinMaxColors = ColorPaletteData.Singleton.colorPaletteList[_skinCustomPaletteIndex].colorInfoList.Count;
				_skinDataReceived = true;
			}
		}

		public static Color DefaultBodyColor()
		{
			GetSkinData();
			return GetBodyColor(0);
		}

		public static List<Color> GetAllBodyColors()
		{
			GetSkinData();
			List<ColorInfo> colorInfoList = ColorPaletteData.Singleton.colorPaletteList[_skinCustomPaletteIndex].colorInfoList;
			List<Color> colors = new List<Color>();
			if (colorInfoList == null)
			{
				return colors;
			}
			for (int i = 0; i < colorInfoList.Count; i++)
			{
				colors.Add(colorInfoList[i].color);
			}
			return colors;
		}

		/// <summary>
		/// Steps forward and wraps: with 5 colours, index 4 becomes 0. The new index is written
		/// back through ref.
		/// </summary>
		public static Color GetNextBodyColor(ref int colorIndex)
		{
			GetSkinData();
			if (++colorIndex >= _skinMaxColors)
			{
				colorIndex = 0;
			}
			return GetBodyColor(colorIndex);
		}

		/// <summary>
		/// Steps back and wraps: with 5 colours, index 0 becomes 4.
		/// </summary>
		public static Color GetPrevBodyColor(ref int colorIndex)
		{
			GetSkinData();
			if (--colorIndex < 0)
			{
				colorIndex = _skinMaxColors - 1;
			}
			return GetBodyColor(colorIndex);
		}

		public Color GetBodyColor()
		{
			return GetBodyColor(_heroRef.Get().Data.BodyColor);
		}

		/// <summary>
		/// An out-of-range index falls back to colour 0 without changing the caller's value; with 5
		/// colours, index 7 returns colour 0.
		/// </summary>
		public static Color GetBodyColor(int colorIndex)
		{
			GetSkinData();
			if (colorIndex < 0 || colorIndex >= _skinMaxColors)
			{
				colorIndex = 0;
			}
			return ColorPaletteData.Singleton.colorPaletteList[_skinCustomPaletteIndex].colorInfoList[colorIndex].color;
		}

		private static void GetHairData()
		{
			if (!_hairDataReceived)
			{
				_hairCustomPaletteIndex = ColorPaletteData.Singleton.getPaletteIndexFromName("Hero_Hair");
				_hairMaxColors = ColorPaletteData.Singleton.colorPaletteList[_hairCustomPaletteIndex].colorInfoList.Count;
				_hairDataReceived = true;
			}
		}

		public static Color DefaultHairColor()
		{
			GetHairData();
			return GetHairColor(0);
		}

		public static List<Color> GetAllHairColors()
		{
			GetHairData();
			List<ColorInfo> colorInfoList = ColorPaletteData.Singleton.colorPaletteList[_hairCustomPaletteIndex].colorInfoList;
			List<Color> colors = new List<Color>();
			if (colorInfoList == null)
			{
				return colors;
			}
			for (int i = 0; i < colorInfoList.Count; i++)
			{
				colors.Add(colorInfoList[i].color);
			}
			return colors;
		}

		public static Color GetNextHairColor(ref int colorIndex)
		{
			GetHairData();
			if (++colorIndex >= _hairMaxColors)
			{
				colorIndex = 0;
			}
			return GetHairColor(colorIndex);
		}

		public static Color GetPrevHairColor(ref int colorIndex)
		{
			GetHairData();
			if (--colorIndex < 0)
			{
				colorIndex = _hairMaxColors - 1;
			}
			return GetHairColor(colorIndex);
		}

		public Color GetHairColor()
		{
			return GetHairColor(_heroRef.Get().Data.HairColor);
		}

		public static Color GetHairColor(int colorIndex)
		{
			GetHairData();
			if (colorIndex < 0 || colorIndex >= _hairMaxColors)
			{
				colorIndex = 0;
			}
			return ColorPaletteData.Singleton.colorPaletteList[_hairCustomPaletteIndex].colorInfoList[colorIndex].color;
		}

		/// <summary>
		/// Collects bundle info for elements Hair through Nose. The IDs are read from
		/// GameMaster.Hero's body rather than from this instance, and IDs without bundle info are
		/// skipped.
		/// </summary>
		public List<AssetBundleInfo> GetAllEquippedItems()
		{
			Dictionary<Element, int> elementIndexes = new Dictionary<Element, int>();
			for (int i = 0; i < (int)Element.Unknown; i++)
			{
				elementIndexes[(Element)i] = GameMaster.Hero.Body.GetElementIndex((Element)i);
			}
			List<AssetBundleInfo> bundleInfos = new List<AssetBundleInfo>();
			foreach (KeyValuePair<Element, int> item in elementIndexes.Each())
			{
				AssetBundleInfo assetBundleInfo = ResourceLoader.LookItemBundleInfo(item.Value);
				if (assetBundleInfo != null)
				{
					bundleInfos.Add(assetBundleInfo);
				}
			}
			return bundleInfos;
		}

		/// <summary>
		/// Returns the first exact match, or -1 for a null list or no match.
		/// </summary>
		public static int IndexOfColor(List<ColorInfo> colorInfoList, Color color)
		{
			if (colorInfoList == null)
			{
				return -1;
			}
			for (int i = 0; i < colorInfoList.Count; i++)
			{
				if (colorInfoList[i].color == color)
				{
					return i;
				}
			}
			return -1;
		}

		public int GetHairColorIndex()
		{
			return _heroRef.Get().Data.HairColor;
		}

		public int GetBodyColorIndex()
		{
			return _heroRef.Get().Data.BodyColor;
		}
	}
}

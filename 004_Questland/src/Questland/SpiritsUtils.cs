/*
 * Holds spirit display settings: text tags for one or several spirits, and for each of red, blue
 * and white a color code and an inline sprite tag. SpiritsUtils creates one SpiritProperties with
 * these defaults and exposes that instance.
 */
using System;
using JetBrains.Annotations;

namespace Questland
{
	[Serializable]
	public class SpiritProperties
	{
		public string SingleSpiritTextTag = "T_SINGLE_SPIRIT";
		public string MultipleSpiritsTextTag = "T_MULTIPLE_SPIRITS";


		public SpiritColorProperties RedSpiritProperties = new SpiritColorProperties
		{
			ColorTextTag = "#ff5400",
			SymbolTextTag = "<sprite=\"skill_atlas\" name=\"r\">"
		};
		
		public SpiritColorProperties BlueSpiritProperties = new SpiritColorProperties
		{
			ColorTextTag = "#35cbfc",
			SymbolTextTag = "<sprite=\"skill_atlas\" name=\"b\">"
		};

		public SpiritColorProperties WhiteSpiritProperties = new SpiritColorProperties
		{
			ColorTextTag = "#ffffff",
			SymbolTextTag = "<sprite=\"skill_atlas\" name=\"w\">"
		};

		/// <summary>
		/// Colors other than the three listed, Unknown included, return null, so callers handle
		/// that case.
		/// </summary>
		[CanBeNull]
		public SpiritColorProperties GetPropertiesForSpiritColor(SpiritColor color)
		{
			switch (color)
			{
				case SpiritColor.Red:
					return RedSpiritProperties;
				case SpiritColor.Blue:
					return BlueSpiritProperties;
				case SpiritColor.White:
					return WhiteSpiritProperties;
			}

			return null;
		}
	}

	[Serializable]
	public class SpiritColorProperties
	{
		public string ColorTextTag;
		public string SymbolTextTag;
	}
	
	public class SpiritsUtils
	{
		private readonly SpiritProperties _propertiesObject;
		
		public SpiritsUtils()
		{
			_propertiesObject = new SpiritProperties();
		}
	
		/// <summary>
		/// Returns the same instance every time, so changes made through it are seen by every
		/// caller of this SpiritsUtils.
		/// </summary>
		public SpiritProperties SpiritProperties => _propertiesObject;
	}
}

/*
 * Serializable per-level boost settings: the level reported back as ReturnLevel, plus glow, light
 * and effect colours, where Colors is indexed by a quality's position in Qualities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	[Serializable]
	public class BoostConfig
	{
		public int ReturnLevel = 1;
		public List<QualityColors> Colors;
		public List<GearItem.ItemQuality> Qualities;

		[Serializable]
		public class QualityColors
		{
			public Color Glow;
			public Color Light;
			public Color Effect;
		}
	}
}

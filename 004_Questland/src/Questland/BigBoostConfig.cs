/*
 * Serializable data pairing a list of per-quality colour sets for frame lightning, frame edges and
 * particles with a list of gear qualities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	[Serializable]
	public class BigBoostConfig
	{
		public List<QualityColors> Colors;
		public List<GearItem.ItemQuality> Qualities;

		[Serializable]
		public class QualityColors
		{
			public Color FrameLightning;
			public Color FrameTop;
			public Color FrameBottom;
			public Color ParticleEnergy;
			public Color ParticleLighting;
		}
	}
}

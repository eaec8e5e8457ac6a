/*
 * Colours the light, glow and effect images of a spawned boost for a given quality. Set stores the
 * config and quality and queues ApplyColors to run two frames later as a job. ApplyColors takes
 * the colour set at the quality's position in the config's Qualities list.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLBoostAnimation : MonoBehaviour
	{
		[SerializeField]
		private RawImage _imageLight;
		[SerializeField]
		private RawImage _imageGlow;
		[SerializeField]
		private RawImage _imageEffect;

		private BoostConfig _config;
		private GearItem.ItemQuality _quality;

		public void Set(BoostConfig config, GearItem.ItemQuality quality)
		{
			_config = config;
			_quality = quality;
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, ApplyColors, this));
		}

		private void ApplyColors()
		{
			// Skips when destroyed by then, unconfigured or given an unknown quality.
			if (this == null || this.Destroyed() || _config == null || _quality == GearItem.ItemQuality.Unknown)
			{
				return;
			}

			int index = _config.Qualities.IndexOf(_quality);
			BoostConfig.QualityColors colors = _config.Colors[index];

			if (_imageLight != null)
			{
				_imageLight.color = colors.Light;
			}
			if (_imageGlow != null)
			{
				_imageGlow.color = colors.Glow;
			}
			if (_imageEffect != null)
			{
				_imageEffect.color = colors.Effect;
			}
		}
	}
}

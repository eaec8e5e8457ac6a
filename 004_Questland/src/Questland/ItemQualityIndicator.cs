/*
 * Unity component that lists the item qualities it should appear for; a missing or empty list
 * means it appears for every quality.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class ItemQualityIndicator : MonoBehaviour
	{
		[SerializeField]
		private List<GearItem.ItemQuality> _qualities;

		public void AddQuality(GearItem.ItemQuality quality)
		{
			if (_qualities == null)
			{
				_qualities = new List<GearItem.ItemQuality>();
			}

			_qualities.AddUnique(quality);
		}

		public void ClearQualities()
		{
			if (_qualities != null)
			{
				_qualities.Clear();
			}
		}

		/// <summary>
		/// Empty or null list means show for any quality; otherwise only for listed ones.
		/// </summary>
		public bool ShowForQuality(GearItem.ItemQuality quality)
		{
			if (_qualities == null || _qualities.Count == 0)
			{
				return true;
			}
			
			return _qualities.Contains(quality);
		}
	}
}

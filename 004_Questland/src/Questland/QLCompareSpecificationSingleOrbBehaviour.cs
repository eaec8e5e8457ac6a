/*
 * Fills one orb column of the comparison. Given its own orb and the orb on the opposite side, it
 * shows the orb's icon, name and orb stat, and colors the stat by whether it is at least the other
 * orb's. A missing orb hides the icon, blanks the name and shows 0. One icon is created lazily
 * under the icon parent and reused on later Setup calls.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLCompareSpecificationSingleOrbBehaviour : MonoBehaviour
	{
		[SerializeField] private RectTransform _iconParent;
		[SerializeField] private TextMeshProUGUI _orbName;
		[SerializeField] private TextMeshProUGUI _stat;
		
		[Header("Colors")]
		[SerializeField] private Color _betterStatColor = new Color(169, 212, 86, 255);
		[SerializeField] private Color _worseStatColor = new Color(199, 93, 64, 255);
		[SerializeField] private Color _normalStatColor = new Color(199, 93, 64, 255);
		
		private QLItemIcon _spawnedIcon;
		
		private GearItem _orb;
		private GearItem _comparedOrb;
		public void Setup(GearItem orb, GearItem comparedOrb)
		{
			_orb = orb;
			_comparedOrb = comparedOrb;
			
			SetupIcon();
			SetupName();
			SetupStat();
		}

		private void SetupStat()
		{
			if (_orb == null)
			{
				_stat.text = "0";
				_stat.color = _normalStatColor;
				return;
			}

			int currentOrbStat = _orb.GetOrbStat();
			int compareOrbStat = 0;
			if (_comparedOrb != null)
			{
				compareOrbStat = _comparedOrb.GetOrbStat();
			}
			
			// Ties count as better, and a missing compared orb counts as 0, so 120 against 120, or
			// 120 against no orb, both get the better color.
			Color statColor = currentOrbStat >= compareOrbStat ? _betterStatColor : _worseStatColor;
			_stat.color = statColor;
			
			_stat.text = StringFormatter.StatNumber(currentOrbStat);
		}

		private void SetupName()
		{
			if (_orb == null)
			{
				_orbName.text = string.Empty;
				return;
			}

			_orbName.text = _orb.Name;
		}

		
		private void SetupIcon()
		{
			if (_orb == null)
			{
				_iconParent.gameObject.Deactivate();
				return;
			}
	
			QLItemIcon icon = GetIcon();
			if (icon == null)
			{
				_iconParent.gameObject.Deactivate();
				return;
			}
	
			QLItemIcon.Config config = new QLItemIcon.Config
			{
				Item = _orb,
				IconSize = (int)_iconParent.sizeDelta.x, 
				HoldActionEnabled = true,
				ElementsToRemove = QLItemIcon.RemovableElement.Price |
				                   QLItemIcon.RemovableElement.Selected |
				                   QLItemIcon.RemovableElement.Amount |
				                   QLItemIcon.RemovableElement.New,
				IconType = IconType.IconMini,
			};
			icon.Set(config);
			
			_iconParent.gameObject.Activate();
		}
		public QLItemIcon GetIcon()
		{
			// The icon is created once; later calls return the same icon instead of spawning
			// another under _iconParent.
			if (_spawnedIcon != null) return _spawnedIcon;
			
			_spawnedIcon = ResourceLoader.CreateIcon(_iconParent);
			return _spawnedIcon;
		}
	}
}

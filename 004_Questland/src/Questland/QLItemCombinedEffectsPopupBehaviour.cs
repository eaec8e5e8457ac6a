/*
 * Popup showing the combined effects of the gear item passed to Show. A null or non-GearItem
 * parameter hides the icon container, the icon title and every effect slot. Otherwise it fills the
 * title, the quality text with its palette colour, and the info text. It shows one slot per
 * combined effect, hides the spare slots, and reuses a single item icon created on first use.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLItemCombinedEffectsPopupBehaviour : GenericPopupBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _labelTitle;
		[SerializeField]
		private List<QLEffectRequiredItemSlotBehaviour> _effects;
		[SerializeField]
		private Transform _iconContainer;
		[SerializeField]
		private TextMeshProUGUI _iconTitle;
		[SerializeField]
		private TextMeshProUGUI _quality;
		[SerializeField]
		private TextMeshProUGUI _info;
		[SerializeField]
		private UUITextMeshProColorPalette _colorPalette;

		private QLItemIcon _itemIcon;
		
		public override TweenBase Show(object parameter)
		{
			Setup(parameter as GearItem);
			return base.Show(parameter);
		}

		private void Setup(GearItem item)
		{
			if (item == null)
			{
				_iconContainer.gameObject.SetActive(false);
				_iconTitle.text = string.Empty;
				for (int i = 0; i < _effects.Count; i++)
				{
					_effects[i].gameObject.SetActive(false);
				}
				return;
			}

			_iconContainer.gameObject.SetActive(true);
			_iconTitle.text = string.IsNullOrEmpty(item.Name) ? string.Empty : item.Name.ToUpper();
			_quality.text = Lexicon.GetItemQuality(item.Quality).ToUpper();
			_labelTitle.text = Lexicon.Get(LexiconTags.T_BONUS_SETS);
			_info.text = Lexicon.Get(LexiconTags.I_BONUS_SET_INFO);
			_colorPalette.ColorIndex = GearItem.GetQualityColorIndex(item.Quality);
			_colorPalette.updateColor();

			List<CombinedEffect> effects = item.GetCombinedEffects();
			// Only as many effects as there are serialized slots appear; for example, 3 effects
			// with 5 slots fills the first three, while 7 effects shows only five.
			for (int i = 0; i < _effects.Count; i++)
			{
				if (i >= effects.Count)
				{
					_effects[i].gameObject.SetActive(false);
				}
				else
				{
					_effects[i].gameObject.SetActive(true);
					_effects[i].SetEffect(effects[i], item.Slot);
				}
			}
			// The icon is created once and kept for later calls; if creation returns null, the
			// icon step is skipped.
			if (_itemIcon == null)
			{
				_itemIcon = ResourceLoader.CreateIcon(_iconContainer);
			}
			if (_itemIcon != null)
			{
				_itemIcon.gameObject.Activate();
				_itemIcon.Set(new QLItemIcon.Config
				{
					Item = item,
					IconSize = 100,
					ShowLevel = false,
					ShowBoost = true
				});
			}
		}
	}
}

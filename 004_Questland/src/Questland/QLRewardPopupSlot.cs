/*
 * Shows one item reward in a popup slot: an item icon plus name and quality labels. Setup creates
 * the icon once and reuses it, configures it for the given item, and records the item as an
 * Items-type reward. SetupName then clears the labels and fills them according to the reward type.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLRewardPopupSlot : ExtendedMonoBehaviour
	{
		[SerializeField]
		private Transform _rewardIconContainer;

		[SerializeField]
		private TextMeshProUGUI _nameLabel;

		[SerializeField]
		private TextMeshProUGUI _itemNameLabel;

		[SerializeField]
		private TextMeshProUGUI _qualityLabel;

		[SerializeField]
		private UUITextMeshProColorPalette _qualityIndex;

		private QLItemIcon _rewardIcon;

		private Reward.RewardType _rewardType;

		private GearItem _itemToShow;

		public void Setup(GearItem item)
		{
			// The icon is created only on first use and then reused for later Setup calls on the
			// same slot.
			if (_rewardIcon == null)
			{
				_rewardIcon = ResourceLoader.CreateIcon(_rewardIconContainer);
			}
			_rewardIcon.gameObject.Activate();
			// At size 100, with the level hidden and collider and hold action on, the icon can be
			// touched and held.
			_rewardIcon.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = 100,
				ShowLevel = false,
				ColliderEnabled = true,
				HoldActionEnabled = true
			});
			// Setup always records the Items type, so SetupName takes the Items branch for
			// anything set here.
			_rewardType = Reward.RewardType.Items;
			_itemToShow = item;
			SetupName();
		}

		protected virtual void SetupName()
		{
			// The labels are cleared first so a reused slot shows no leftover name or quality
			// text.
			_nameLabel.text = string.Empty;
			_itemNameLabel.text = string.Empty;
			_qualityLabel.text = string.Empty;
			switch (_rewardType)
			{
			case Reward.RewardType.Items:
				// A usable item shows only its name in the main label. Other items show the name
				// in the item label plus a quality text.
				if (_itemToShow.IsUsable())
				{
					_nameLabel.text = _itemToShow.Name;
					break;
				}
				_itemNameLabel.text = _itemToShow.Name;
				_qualityLabel.text = Lexicon.GetItemQuality(_itemToShow.Quality);
				_qualityIndex.ColorIndex = _itemToShow.GetQualityColorIndex();
				// After the palette index changes, updateColor is called to apply the new color.
				_qualityIndex.updateColor();
				break;
			case Reward.RewardType.Premium:
			case Reward.RewardType.Gold:
				_nameLabel.text = _itemToShow.Name;
				break;
			}
		}
	}
}

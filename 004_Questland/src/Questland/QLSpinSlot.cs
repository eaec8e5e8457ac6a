/*
 * Displays one numbered reward slot of a spin (slot machine) configuration from GameMaster's world
 * data. The slot is looked up on each enable and cached. An item reward becomes an item icon
 * placed over the slot graphic, which is then hidden. Any other reward shows a sprite loaded from
 * its URL and an "x" amount label.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLSpinSlot : ExtendedMonoBehaviour
	{
		private List<SpinInfo.Slot> Slots
		{
			get
			{
				SpinInfo spin;

				// A beginner slot machine has no slot data read under its own type; it shows the
				// event or standard machine's slots, chosen by IsEventSlot.
				if (spinType == SpinType.SLOTMACHINE_BEGINNER)
				{
					spin = GameMaster.World.Spins.GetSpin(IsEventSlot ? SpinType.SLOTMACHINE_EVENT : SpinType.SLOTMACHINE_STANDARD);
				}
				else
				{
					spin = GameMaster.World.Spins.GetSpin(spinType);
				}

				if (spin == null)
				{
					return null;
				}

				return spin.Slots;
			}
		}

		private SpinInfo.Slot SlotToSetup
		{
			get
			{
				if (_cachedSlot != null)
				{
					return _cachedSlot;
				}

				List<SpinInfo.Slot> slots = Slots;

				if (slots == null)
				{
					return null;
				}

				// _slotNumber is 1-based: for example, slot 3 needs at least 3 entries and reads
				// slots[2]. A missing entry gives null.
				if (slots.Count > _slotNumber - 1)
				{
					// The cache lasts until the next OnEnable clears it, so data changes appear
					// only after re-enabling.
					_cachedSlot =  slots[_slotNumber - 1];
					return _cachedSlot;
				}

				return null;
			}
		}

		/// <summary>
		/// Editor range 1–8 keeps the index _slotNumber - 1 from going negative.
		/// </summary>
		[Range(1, 8)]
		[SerializeField]
		private int _slotNumber;

		[SerializeField]
		private Image _slotGraphic;

		[SerializeField]
		private TMPro.TextMeshProUGUI _amountLabel;

		[SerializeField]
		private bool IsEventSlot;

		[SerializeField]
		private SpinType spinType;
		
		private QLItemIcon _itemIcon;
		private SpinInfo.Slot _cachedSlot;

		protected override void OnEnable()
		{
			_cachedSlot = null;
			Setup();
			base.OnEnable();
		}

		private void Setup()
		{
			SetupSlotAmount();
			SetupSlotAsset();
			SetupItemIcon();
		}

		private void SetupItemIcon()
		{
			// Without an item reward, any icon made earlier is hidden rather than destroyed, so it
			// can be reused.
			if (SlotToSetup == null || SlotToSetup.Item == null)
			{
				if (_itemIcon != null)
				{
					_itemIcon.gameObject.Deactivate();
				}

				return;
			}

			if (_itemIcon == null)
			{
				// Created once, under the same parent as the slot graphic, and reused on later
				// enables.
				_itemIcon = ResourceLoader.CreateIcon(_slotGraphic.transform.parent);
			}

			QLItemIcon.Config config = new QLItemIcon.Config
			{
				Item = SlotToSetup.Item,
				IconSize = 75
			};

			_itemIcon.Set(config);
			// The icon copies the graphic's local position and rotation so it takes the graphic's
			// place.
			_itemIcon.transform.localPosition = _slotGraphic.transform.localPosition;
			_itemIcon.transform.localRotation = _slotGraphic.transform.localRotation;
			_itemIcon.gameObject.Activate();
		}

		private void SetupSlotAsset()
		{
			// The sprite is cleared first, so a slot with no data shows no stale image.
			_slotGraphic.sprite = null;

			if (SlotToSetup == null)
			{
				return;
			}

			if (SlotToSetup.Item != null)
			{
				_slotGraphic.gameObject.Deactivate();
				return;
			}

			ResourceLoader.CreateSpinSpriteIcon(SlotToSetup.Url, _slotGraphic);
			_slotGraphic.gameObject.Activate();
		}

		private void SetupSlotAmount()
		{
			// Item rewards and non-positive amounts leave the label blank.
			if (SlotToSetup == null || SlotToSetup.Amount <= 0 || SlotToSetup.Item != null)
			{
				_amountLabel.text = string.Empty;
				return;
			}

			_amountLabel.text = "x" + StringFormatter.BigNumberSymbolicated(SlotToSetup.Amount);
		}
	}
}

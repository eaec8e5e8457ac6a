/*
 * Shows one gear item's collection bonus: a title, an item icon that opens the item's popup when
 * picked, a slot or stat label with an optional matching icon, and a grid of effect rows. Setup is
 * the single entry point. It creates the item icon and a fixed pool of effect rows on first use
 * and reuses them on later calls. In collection-list mode the label and icon come from the item's
 * collection stat type, otherwise from its equip slot. The grid is repositioned last, after the
 * effect rows have been shown or hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLCollectionBonusSetBehaviour : MonoBehaviour
	{
		[SerializeField] private bool _setSlotIcon;
		[SerializeField] private RectTransform _iconParent;
		[SerializeField] private TMPro.TextMeshProUGUI _iconTitle;
		[SerializeField] private TMPro.TextMeshProUGUI _slotName;
		[SerializeField] private Image _slotIcon;
		[SerializeField] private Image _statIcon;
		[SerializeField] private List<Sprite> _slotIcons;
		[SerializeField] private List<Sprite> _statIcons;

		[SerializeField] private QLGrid _effectsGrid;
		[SerializeField] private GameObject _effectPrefab;
		/// <summary>
		/// Size of the effect-row pool; SetEffects only walks pooled rows, so combined effects past
		/// the seventh get no row.
		/// </summary>
		private const int SPAWNED_EFFECTS_COUNT = 7;

		private QLItemIcon _icon;

		/// <summary>
		/// An entry's position here selects the sprite in _slotIcons, so the serialized sprite list
		/// must use the same order, e.g. Head is index 3 and shows _slotIcons[3].
		/// </summary>
		private List<GearItem.EquipSlot> _iconOrder = new List<GearItem.EquipSlot>
		{
			GearItem.EquipSlot.Chest,
			GearItem.EquipSlot.Hands,
			GearItem.EquipSlot.Amulet,
			GearItem.EquipSlot.Head,
			GearItem.EquipSlot.MainHand,
			GearItem.EquipSlot.OffHand,
			GearItem.EquipSlot.Ring,
			GearItem.EquipSlot.Legs,
			GearItem.EquipSlot.Talisman,
		};

		/// <summary>
		/// Same index mapping for _statIcons, e.g. Magic is index 3 and shows _statIcons[3].
		/// </summary>
		private List<GearItem.StatType> _statIconOrder = new List<GearItem.StatType>
		{
			GearItem.StatType.Attack,
			GearItem.StatType.Defence,
			GearItem.StatType.Health,
			GearItem.StatType.Magic,
		};

		private List<QLEffectRequiredItemSlotBehaviour> _effects = new List<QLEffectRequiredItemSlotBehaviour>();

		private void ResetEffects()
		{
			for (int i = 0; i < _effects.Count; i++)
			{
				_effects[i].gameObject.Deactivate();
			}
		}

		public void Setup(GearItem item, bool collectionList)
		{
			// A null item only clears the icon area and title; the label and effect rows keep
			// whatever the previous call set.
			if (item == null)
			{
				_iconParent.gameObject.Deactivate();
				_iconTitle.text = string.Empty;
				return;
			}

			GearItem.StatType type = item.GetCollectionStatType();

			// Only one of the two icons is hidden here; the other is switched on only by the
			// helpers below, and only when _setSlotIcon is set.
			if (collectionList)
			{
				_slotName.text = Lexicon.GetStatShortcut(type).ToUpper();
				_slotIcon.gameObject.SetActive(false);
			}
			else
			{
				_slotName.text = Lexicon.GetEquipSlot(item.Slot).ToUpper();
				_statIcon.gameObject.SetActive(false);
			}

			_iconParent.gameObject.Activate();
			_iconTitle.text = string.IsNullOrEmpty(item.Name) ? string.Empty : item.Name.ToUpper();
			_iconParent.gameObject.Activate();
			_iconTitle.text = string.IsNullOrEmpty(item.Name) ? string.Empty : item.Name.ToUpper();
			SpawnEffects();
			SetEffects(item);

			// The icon is created once and reconfigured on every later Setup.
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}

			_icon.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = (int) _iconParent.rect.width,
				OnItemSelected = (id) =>
				{
					// The callback can run after this behaviour is destroyed, so the check stops
					// the popup in that case.
					if (this == null || this.Destroyed() || item == null)
					{
						return;
					}

					item.ShowPopup();
				},
			});

			if (_setSlotIcon)
			{
				if (collectionList)
				{
					SetSlotCollectionSlotStatIcon(type);
				}
				else
				{
					SetSlotGearIcon(item.Slot);
				}
			}

			// Runs after rows were toggled so the grid lays out only the rows that are now active.
			_effectsGrid.Reposition(false);
		}

		private void SpawnEffects()
		{
			// The pool is filled once; later calls return here because the count stays at
			// SPAWNED_EFFECTS_COUNT.
			if (_effects.Count >= SPAWNED_EFFECTS_COUNT)
			{
				return;
			}

			for (int i = 0; i < SPAWNED_EFFECTS_COUNT; i++)
			{
				GameObject spawned = Instantiate(_effectPrefab);
				// Puts the spawned row on this panel's layer.
				ResourceLoader.SetLayer(spawned.transform, gameObject.layer);

				_effectsGrid.AddChild(spawned.transform);
				spawned.transform.localScale = Vector3.one;
				spawned.transform.localPosition = Vector3.zero;

				_effects.Add(spawned.GetComponent<QLEffectRequiredItemSlotBehaviour>());
			}
		}

		private void SetEffects(GearItem item)
		{
			// ResetEffects hides every row first; the loop then activates one row per effect, e.g.
			// 3 effects show rows 0–2 and leave rows 3–6 hidden.
			ResetEffects();

			List<CombinedEffect> combinedEffects = item.GetCombinedEffects();
			for (int i = 0; i < _effects.Count; i++)
			{
				if (i >= combinedEffects.Count)
				{
					_effects[i].gameObject.SetActive(false);
				}
				else
				{
					_effects[i].gameObject.Activate();
					_effects[i].SetEffect(combinedEffects[i], item.Slot);
				}
			}
		}

		#region helpers
		private void SetSlotGearIcon(GearItem.EquipSlot slot)
		{
			if (_slotIcons == null || _slotIcons.Count <= 0)
			{
				_slotIcon.gameObject.SetActive(false);
				return;
			}

			_slotIcon.gameObject.SetActive(true);
			// SetNativeSize resizes the image to the new sprite; the saved local scale is written
			// back afterwards so the icon keeps its authored scale.
			Vector3 currentScale = _slotIcon.transform.localScale;

			_slotIcon.sprite = _slotIcons[_iconOrder.IndexOf(slot)];
			_slotIcon.SetNativeSize();

			_slotIcon.transform.localScale = currentScale;
		}

		private void SetSlotCollectionSlotStatIcon(GearItem.StatType type)
		{
			if (_statIcons == null || _statIcons.Count <= 0)
			{
				_statIcon.gameObject.SetActive(false);
				return;
			}

			_statIcon.gameObject.SetActive(true);
			Vector3 currentScale = _statIcon.transform.localScale;

			_statIcon.sprite = _statIcons[_statIconOrder.IndexOf(type)];
			_statIcon.SetNativeSize();

			_statIcon.transform.localScale = currentScale;
		}
		#endregion
	}
}

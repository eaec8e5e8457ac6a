/*
 * Drives one component slot of a merge screen, turning a slot's requirements into UI state. Setup
 * stores the requirements, a delegate that returns the candidate item list and an optional
 * selection callback, then runs a fixed sequence of Setup steps that show or hide content, frames,
 * icons, stars and labels. The chosen item's id lives in SelectedItem: slots tied to a fixed item
 * pick one from the candidate list during setup, while quality-based slots wait for OnClick, whose
 * inventory popup routes the player's choice into SetItem. Items placed in a slot are removed from
 * the list the delegate returns, and a replaced choice is added back, so the list works as a pool
 * of unplaced items when the delegate hands back the same list each call. Refresh clears the
 * selection and redraws most visuals, but it skips SetupInsertedItemId, SetupUpgrade,
 * SetupLabelColors and SetupNotActiveOrb.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLMergeComponentSlotBehaviour : ExtendedMonoBehaviour
	{
		#region Properties

		[SerializeField]
		private RectTransform					_iconParent;

		[SerializeField]
		private GameObject						_disabledContent;

		[SerializeField]
		private GameObject						_addItemContent;

		[SerializeField]
		private GameObject						_button;

		[SerializeField]
		private GameObject						_notActiveOrbBackground;

		[SerializeField]
		private TextMeshProUGUI					_amountLabel;

		[SerializeField]
		private TextMeshProUGUI					_itemTypeLabel;
		
		[SerializeField]
		private TextMeshProUGUI					_upgradeLevel;

		[SerializeField]
		private TextMeshProUGUI					_requiredLabel;
		
		[SerializeField]
		private QLItemQualityStarsBehaviour		_stars;

		[SerializeField]
		private List<GameObject>				_listOfSlotIcons;

		[SerializeField]
		private List<GameObject>				_orbFrames;

		[SerializeField]
		private List<GameObject>				_partFrames;

		[SerializeField]
		private List<GameObject>				_frames;

		[SerializeField]
		private Color 							_enoughAmountLabelColor;

		[SerializeField]
		private Color 							_notEnoughItemsLabelColor;

		[SerializeField]
		private Color 							_notEnoughItemsRequairedLabelColor;

		[SerializeField]
		private Color 							_requiredColorWhenNotActive;

		[SerializeField]
		private Color 							_requiredColorWhenActive;

		/// <summary>
		/// Icon instance under _iconParent; GetIconBehaviour destroys and recreates it on every
		/// call, and Reset destroys it.
		/// </summary>
		private QLItemIcon						_spawnedIcon;
		private CraftSlotRequirements			_slotRequirements;
		
		/// <summary>
		/// Called each time candidates are needed; the code removes and re-adds entries in the
		/// returned list, so changes persist only if the same list instance comes back.
		/// </summary>
		private GetAvailableItemsForMergeComponent _getItemsDelegate;

		/// <summary>
		/// Invoked by SetItem after a newly chosen item is placed and drawn, before the merge event
		/// is raised.
		/// </summary>
		public System.Action<IItemModel>				_itemSelected;
		/// <summary>
		/// Set while the inventory popup from OnClick is open so repeated taps don't open another;
		/// the popup's close callback clears it.
		/// </summary>
		private bool											_inSelectionMode;
		
		/// <summary>
		/// Id of the item placed in the slot, 0 when none; IsValidated, SetupAmount and
		/// SetupUpgrade all read it.
		/// </summary>
		public long 				SelectedItem { get; private set; }
		#endregion
		
		#region Initialization

		public void Setup(CraftSlotRequirements slotRequirements, GetAvailableItemsForMergeComponent getItemsDelegate,System.Action<IItemModel> onItemSelected = null)
		{
			// Clears earlier requirements, selection and icon first, so nothing from a previous
			// Setup carries over.
			Reset();
			
			_getItemsDelegate = getItemsDelegate;
			_slotRequirements = slotRequirements;
			_itemSelected = onItemSelected;
			
			// With null requirements none of the Setup steps run, so the slot's objects keep their
			// earlier state apart from the icon Reset destroyed.
			if (_slotRequirements == null)
			{
				Log.Message(MessageType.Error, "_slotRequirements is null");
				return;
			}

			// Must run first: it fills SelectedItem, which IsValidated and therefore the icon,
			// amount, upgrade, colour and orb steps depend on.
			SetupInsertedItemId();
			SetupDisabled();
			SetupSelectItemContent();
			SetupItemIcon();
			SetupAmount();
			SetupUpgrade();
			SetupCollider();
			SetupType();
			SetupRequiredText();
			SetupFrame();
			SetupOrbFrame();
			SetupSlotTypeIcon();
			SetupQualityStarsObject();
			SetupPartFrame();
			SetupLabelColors();
			SetupNotActiveOrb();
		}

		/// <summary>
		/// The inactive-orb background shows only when the slot requires a fixed orb and the
		/// selected item fails IsValidated.
		/// </summary>
		private void SetupNotActiveOrb()
		{
			if (_notActiveOrbBackground == null)
			{
				return;
			}
			
			if (_slotRequirements == null ||
			    _slotRequirements.Item == null ||
			    _slotRequirements.Item.IsOrb == false || 
			    IsValidated())
			{
				_notActiveOrbBackground.Deactivate();
				return;
			}
			
			_notActiveOrbBackground.Activate();
		}

		private void SetupLabelColors()
		{
			// A slot without a fixed item counts as validated here, so quality-based slots keep
			// the active colours even before a choice.
			var isValidated = _slotRequirements.Item == null  || IsValidated();
			
			if (_requiredLabel != null)
			{
				_requiredLabel.color = isValidated ? _requiredColorWhenActive : _requiredColorWhenNotActive;
			}

			if (_itemTypeLabel != null)
			{
				_itemTypeLabel.color = isValidated ? Color.white : _requiredColorWhenNotActive;
			}
		}

		/// <summary>
		/// For a fixed-item slot, takes a matching item out of the candidate list and records its
		/// id; with no match SelectedItem stays 0 and IsValidated fails.
		/// </summary>
		private void SetupInsertedItemId()
		{
			if (_slotRequirements == null || _slotRequirements.Item == null)
			{
				return;
			}
			
			var item = FindFirstItemByTemplate(_slotRequirements.Item.TemplateID, _slotRequirements.BoostLevel, _slotRequirements.EnhanceLevel);
			if (item == null)
			{
				return;
			}

			var items = _getItemsDelegate();
			items.Remove(item);

			SelectedItem = item.ID;
		
		}

		/// <summary>
		/// Empty slots report 0 even if SelectedItem is set.
		/// </summary>
		public long GetItemId()
		{
			if (_slotRequirements == null || _slotRequirements.IsEmpty)
			{
				return 0;
			}

			return SelectedItem;
		}

		/// <summary>
		/// Checks either the given candidate (OnClick uses this to filter the popup) or the
		/// currently selected item; null requirements fail, an empty slot always passes, and a
		/// selection not found in the world items fails.
		/// </summary>
		public bool IsValidated(IItemModel itemToForceCheck = null)
		{
			if (_slotRequirements == null)
			{
				return false;
			}
			
			if (_slotRequirements.IsEmpty)
			{
				return true;
			}

			var checkingItem = itemToForceCheck ?? GameMaster.World.Items.GetItem(SelectedItem);
			if (checkingItem == null)
			{
				return false;
			}
			
			return _slotRequirements.IsMeetingRequirements(checkingItem, true);
		}

		private void SetupCollider()
		{
			if (_slotRequirements == null)
			{
				return;
			}
			// The clickable button exists only for non-empty slots.
			_button.SetActive(!_slotRequirements.IsEmpty);
		}

		private void SetupDisabled()
		{
			if (_slotRequirements == null)
			{
				// Null requirements show the disabled content.
				_disabledContent.gameObject.SetActive(true);
				return;
			}
			_disabledContent.SetActive(_slotRequirements.IsEmpty);
		}
		
		/// <summary>
		/// Popup callback for quality-based slots; choosing the item already selected does nothing.
		/// </summary>
		public void SetItem(long id)
		{
			if (SelectedItem == id)
			{
				return;
			}
			
			// Returns the previous selection to the candidate list so it can be offered again,
			// before the checks below run.
			if (SelectedItem > 0 && SelectedItem != id)
			{
				var prevSelectedItem = GameMaster.World.Items.GetItem(SelectedItem);
				if (prevSelectedItem == null)
				{
					Log.Message(MessageType.Error, "Can't find selected item, id: " + id);
					return;
				}
				var itemsList = _getItemsDelegate();
				itemsList.Add(prevSelectedItem);
			}
			
			// Only non-empty slots without a fixed item accept a chosen item; fixed-item slots get
			// theirs from SetupInsertedItemId.
			if (_slotRequirements == null)
				return;
				
			if (_slotRequirements.IsEmpty)
				return;
			
			if (_slotRequirements.Item != null)
				return;
			
			var item = GameMaster.World.Items.GetItem(id);
			if (item == null)
			{
				Log.Message(MessageType.Error, "Can't find selected item, id: " + id);
				return;
			}
			
			// Commits the choice and takes the item out of the candidate list so no other slot
			// offers it.
			SelectedItem = id;

			var itemsListHero = _getItemsDelegate();
			
			itemsListHero.Remove(item);

			_addItemContent.SetActive(false);
			
			// The icon is rebuilt at the parent's width with level, boost and enhance badges
			// hidden.
			var iconBehaviour = GetIconBehaviour();

			iconBehaviour.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = (int)_iconParent.sizeDelta.x,
				ColliderEnabled = false,
				ShowLevel = false,
				ShowBoost = false,
				ShowEnhance = false
			});
				
			// Amount and upgrade are recomputed because both read the new SelectedItem.
			SetupAmount();

			if (_itemSelected != null)
			{
				_itemSelected(item);
			}
			
			GameMaster.Events.Rise(GameEventType.MergeComponentItemSelected);

			SetupUpgrade();
		}

		/// <summary>
		/// Draws an icon only for fixed-item slots with QualityToChoose Unknown; every other case
		/// destroys any existing icon.
		/// </summary>
		private void SetupItemIcon()
		{
			if (_slotRequirements == null || _slotRequirements.QualityToChoose != GearItem.ItemQuality.Unknown)
			{
				if (_spawnedIcon != null)
				{
					Destroy(_spawnedIcon.gameObject);
				}
				return;
			}

			var item = _slotRequirements.Item;
			if (item == null)
			{
				if (_spawnedIcon != null)
				{
					Destroy(_spawnedIcon.gameObject);
				}
				return;
			}
			
			_addItemContent.SetActive(false);
			
			var iconBehaviour = GetIconBehaviour();
			
			// Orbs that pass validation are enlarged by 1.2, e.g. a parent width of 100 gives 120,
			// while orbs that fail use the mini icon at 100.
			iconBehaviour.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = (int)(_iconParent.sizeDelta.x * (item.IsOrb && IsValidated() ? 1.2f : 1f)),
				ColliderEnabled = true,
				ShowLevel = false,
				ShowBoost = false,
				ShowEnhance = false,
				IconType = item.IsOrb && IsValidated() == false ? IconType.IconMini : IconType.Icon,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount
			});
		}

		/// <summary>
		/// The add-item prompt appears only on non-empty slots that ask for a quality rather than a
		/// fixed item.
		/// </summary>
		private void SetupSelectItemContent()
		{
			if (_slotRequirements == null || _slotRequirements.IsEmpty)
			{
				_addItemContent.SetActive(false);
				return;
			}

			_addItemContent.SetActive(_slotRequirements.Item == null && _slotRequirements.QualityToChoose != GearItem.ItemQuality.Unknown);
		}

		/// <summary>
		/// Frames are hidden first, then one is shown only for non-orb, non-part slots chosen by
		/// quality.
		/// </summary>
		private void SetupFrame()
		{
			if (_frames == null)
			{
				return;
			}
			
			for (int i = 0, imax = _frames.Count; i < imax; i++)
			{
				GameObject frame = _frames[i];
				frame.SetActive(false);
			}
			
			if (_slotRequirements == null || _slotRequirements.QualityToChoose == GearItem.ItemQuality.Unknown || _slotRequirements.OrbOnly ||
				_slotRequirements.PartOnly || _slotRequirements.Item != null)
			{
				return;
			}
			
			var targetFrameIndex = 0;
			
			// Index is the quality enum value minus one, clamped at 0 and skipped past the list
			// end; an enum value of 3 shows frame 2.
			targetFrameIndex = ((int) _slotRequirements.QualityToChoose - 1);

			if (targetFrameIndex < 0)
			{
				targetFrameIndex = 0;
			}
			
			if (targetFrameIndex < _frames.Count)
			{
				_frames[targetFrameIndex].SetActive(true);
			}
		}

		/// <summary>
		/// Orb frames use an offset of two, so an enum value of 3 shows orb frame 1 and values 1
		/// and 2 both show frame 0.
		/// </summary>
		private void SetupOrbFrame()
		{
			if (_orbFrames == null || _orbFrames.Count <= 0)
			{
				return;
			}
			
			for (int i = 0, imax = _orbFrames.Count; i < imax; i++)
			{
				_orbFrames[i].SetActive(false);	
			}
			
			if (_slotRequirements == null || _slotRequirements.QualityToChoose == GearItem.ItemQuality.Unknown || _slotRequirements.OrbOnly == false ||
			    _slotRequirements.Item != null)
			{
				return;
			}

			var frameToShowId	= 0;
			
				frameToShowId	= ((int) _slotRequirements.QualityToChoose - 2);

			if (frameToShowId < 0)
			{
				frameToShowId = 0;
			}
			
			if (frameToShowId < _orbFrames.Count)
			{
				_orbFrames[frameToShowId].SetActive(true);
			}
		}
		
		/// <summary>
		/// The label takes the first matching rule in this order, so a gear-only slot with both a
		/// required equip slot and a boost shows the slot name, not the boost.
		/// </summary>
		private void SetupType()
		{
			_itemTypeLabel.text = string.Empty;
			if (_slotRequirements == null || _slotRequirements.IsEmpty)
			{
				return;
			}
			
			if (_slotRequirements.Item != null && _slotRequirements.BoostLevel > 0)
			{
				_itemTypeLabel.text = Lexicon.Get(LexiconTags.B_BOOST) + " +" + _slotRequirements.BoostLevel;
				return;	
			}
			if (_slotRequirements.Item != null && _slotRequirements.EnhanceLevel > 0)
			{
				_itemTypeLabel.text = Lexicon.Get(LexiconTags.B_ENHANCE) + " +" + _slotRequirements.EnhanceLevel;
				return;	
			}	
			if (_slotRequirements.Item != null)
			{
				_itemTypeLabel.text = _slotRequirements.Item.Name.ToUpper();
				return;
			}
			if (_slotRequirements.GearOnly && _slotRequirements.RequairedSlot != GearItem.EquipSlot.Unknown)
			{
				_itemTypeLabel.text = Lexicon.GetEquipSlot(_slotRequirements.RequairedSlot).ToUpper();
				return;
			}	
			if (_slotRequirements.BoostLevel > 0 && _slotRequirements.GearOnly)
			{
				_itemTypeLabel.text = Lexicon.Get(LexiconTags.B_BOOST) + " +" + _slotRequirements.BoostLevel;
				return;	
			}	
			if (_slotRequirements.GearOnly)
			{
				// When the quality is Unknown the text starts with a single space before the type
				// word.
				string typeText = string.Empty;
				if (_slotRequirements.QualityToChoose != GearItem.ItemQuality.Unknown)
				{
					typeText += Lexicon.GetItemQuality(_slotRequirements.QualityToChoose);
				}

				typeText = typeText + " " + Lexicon.Get(LexiconTags.B_GEAR);
					
				_itemTypeLabel.text = typeText;
				return;	
			}
			if (_slotRequirements.OrbOnly && _slotRequirements.EnhanceLevel > 0)
			{
				_itemTypeLabel.text = Lexicon.Get(LexiconTags.B_ENHANCE) + " +" + _slotRequirements.EnhanceLevel;
				return;	
			}
			if (_slotRequirements.OrbOnly)
			{
				string typeText = string.Empty;
				if (_slotRequirements.QualityToChoose != GearItem.ItemQuality.Unknown)
				{
					typeText += Lexicon.GetItemQuality(_slotRequirements.QualityToChoose);
				}

				typeText = typeText + " " + Lexicon.Get(LexiconTags.T_ORB);

				_itemTypeLabel.text = typeText;
				return;	
			}
			if (_slotRequirements.PartOnly)
			{
				string typeText = string.Empty;
				if (_slotRequirements.QualityToChoose != GearItem.ItemQuality.Unknown)
				{
					typeText += Lexicon.GetItemQuality(_slotRequirements.QualityToChoose);
				}

				typeText = typeText + " " + Lexicon.Get(LexiconTags.T_PART);

				_itemTypeLabel.text = typeText;
				return;	
			}
			
			// Fallback for slots with no gear, orb or part restriction.
			_itemTypeLabel.text = Lexicon.Get(LexiconTags.B_GEAR)+"/" + Lexicon.Get(LexiconTags.T_ORB) + "/" + Lexicon.Get(LexiconTags.T_PART);
		}

		/// <summary>
		/// An empty slot returns before the icons are hidden, so they keep their earlier state.
		/// </summary>
		private void SetupSlotTypeIcon()
		{
			if (_slotRequirements == null || 
			    _slotRequirements.IsEmpty ||
			    _listOfSlotIcons == null ||
			    _listOfSlotIcons.Count <= 0)
			{
				return;
			}

			for (int i = 0, imax = _listOfSlotIcons.Count; i < imax; i++)
			{
				_listOfSlotIcons[i].SetActive(false);
			}

			if (_slotRequirements.GearOnly == false || 
			    _slotRequirements.RequairedSlot == GearItem.EquipSlot.Unknown)
			{
				return;
			}

			// Indices follow the serialized list order, not the enum: Chest 0, Hands 1, Head 2,
			// MainHand 3, OffHand 4, Ring 5, Legs 6, Talisman 7, Amulet 8, so the list needs nine
			// entries.
			switch (_slotRequirements.RequairedSlot)
			{
				case GearItem.EquipSlot.Head:
					_listOfSlotIcons[2].SetActive(true);
					break;
				case GearItem.EquipSlot.Chest:
					_listOfSlotIcons[0].SetActive(true);
					break;
				case GearItem.EquipSlot.Hands:
					_listOfSlotIcons[1].SetActive(true);
					break;
				case GearItem.EquipSlot.Legs:
					_listOfSlotIcons[6].SetActive(true);
					break;
				case GearItem.EquipSlot.Ring:
					_listOfSlotIcons[5].SetActive(true);
					break;
				case GearItem.EquipSlot.Amulet:
					_listOfSlotIcons[8].SetActive(true);
					break;
				case GearItem.EquipSlot.MainHand:
					_listOfSlotIcons[3].SetActive(true);
					break;
				case GearItem.EquipSlot.OffHand:
					_listOfSlotIcons[4].SetActive(true);
					break;
				case GearItem.EquipSlot.Talisman:
					_listOfSlotIcons[7].SetActive(true);	
					break;
			}
		}
		
		/// <summary>
		/// Visible only for non-empty slots; the text is set either way.
		/// </summary>
		private void SetupRequiredText()
		{
			if (_requiredLabel == null)
			{
				return;
			}
			
			_requiredLabel.gameObject.SetActive(_slotRequirements != null && _slotRequirements.IsEmpty == false);
			_requiredLabel.text = Lexicon.Get(LexiconTags.I_REQUAIRED).ToUpper();
		}
		
		/// <summary>
		/// Shows "+level" for a selected item when the slot asks for boost or enhance; a selected
		/// orb with enhance 3 shows "+3".
		/// </summary>
		private void SetupUpgrade()
		{
			if (_slotRequirements == null ||
			    (_slotRequirements.BoostLevel == 0 && _slotRequirements.EnhanceLevel == 0) ||
			    (_slotRequirements.OrbOnly == false && _slotRequirements.Item == null && IsValidated()))
			{
				_upgradeLevel.text = string.Empty;
				return;
			}

			if (SelectedItem <= 0)
			{
				_upgradeLevel.text = string.Empty;
				return;
			}
					
			// Looks the item up in the hero's gear rather than the world items, so an item missing
			// there leaves the label blank.
			var item = GameMaster.Hero.Gear.GetItem(SelectedItem);
			if (item == null)
			{
				_upgradeLevel.text = string.Empty;
				return;
			}

			_upgradeLevel.text = "+";
			_upgradeLevel.text += item.IsOrb ? item.EnhanceLevel : item.BoostLevel;
		}
		
		/// <summary>
		/// Writes "owned/required"; owning 2 when 5 are required gives "2" in the not-enough colour
		/// followed by "/5" in the not-enough-required colour.
		/// </summary>
		private void SetupAmount()
		{
			ResetAmount();
			if (_slotRequirements == null || _slotRequirements.IsEmpty)
			{
				return;
			}
			
			// Icons of selections that fail IsValidated are faded to half alpha.
			_iconParent.transform.SetAlphaRecursive(IsValidated() ? 1f : 0.5f);
			
			var item = GameMaster.World.Items.GetItem(SelectedItem);
			var amountInHero = item != null ? item.Amount : 0;

			// Fixed-item slots with no required amount show no label.
			if (_slotRequirements.Item != null && _slotRequirements.Amount <= 0)
			{
				return;	
			}
			
			_amountLabel.text = amountInHero.ToString();
			_amountLabel.color = amountInHero >= _slotRequirements.Amount ? _enoughAmountLabelColor : _notEnoughItemsLabelColor;
			// The rich-text tag colours the "/required" part separately from the owned count,
			// which uses the label colour.
			_amountLabel.text += "<color=#" + ColorUtility.ToHtmlStringRGBA(amountInHero >= _slotRequirements.Amount ? _enoughAmountLabelColor : _notEnoughItemsRequairedLabelColor) + ">";
			_amountLabel.text += "/" + _slotRequirements.Amount;
			_amountLabel.text += "</color>";
		}

		/// <summary>
		/// Stars appear only for quality-chosen slots that aren't orb- or part-only.
		/// </summary>
		private void SetupQualityStarsObject()
		{
			if (_stars == null)
			{
				return;
			}
			
			_stars.gameObject.Deactivate();
			
			if (_slotRequirements == null || 
			    _slotRequirements.IsEmpty || 
			    _slotRequirements.Item != null ||
			    _slotRequirements.OrbOnly ||
			    _slotRequirements.PartOnly)
			{
				return;
			}
			
			_stars.gameObject.Activate();
			_stars.SetQuality(_slotRequirements.QualityToChoose, QLGrid.ChildAlign.Left);
		}

		/// <summary>
		/// Restores the blank label, full alpha and enough colour before SetupAmount decides anew.
		/// </summary>
		private void ResetAmount()
		{
			_amountLabel.text = string.Empty;
			_iconParent.transform.SetAlphaRecursive(1f);
			_amountLabel.color = _enoughAmountLabelColor;
		}
		#endregion
		
		#region BasicBehaviour

		/// <summary>
		/// Clears requirements, selection and icon without returning the selected item to the
		/// candidate list.
		/// </summary>
		private void Reset()
		{
			_slotRequirements = null;
			SelectedItem = 0;

			if (_spawnedIcon != null)
			{
				Destroy(_spawnedIcon.gameObject);
			}
		}
		
		/// <summary>
		/// Always destroys the current icon and spawns a new one under _iconParent.
		/// </summary>
		private QLItemIcon GetIconBehaviour()
		{
			if (_spawnedIcon != null)
			{
				Destroy(_spawnedIcon.gameObject);
			}
			
			_spawnedIcon = ResourceLoader.CreateIcon(_iconParent);
			if (_spawnedIcon == null)
			{
				Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
				return null;
			}

			return _spawnedIcon;
		}
		#endregion
		
		#region OnClick
		
		/// <summary>
		/// Only quality-based slots open the popup; a single pick among candidates that pass
		/// IsValidated goes to SetItem.
		/// </summary>
		public void OnClick()
		{
			if (_slotRequirements == null || _slotRequirements.QualityToChoose == GearItem.ItemQuality.Unknown || _inSelectionMode)
			{
				return;
			}
			
			_inSelectionMode = true;
			
			var hashSetById = new HashSet<long>();
			var currentItems = _getItemsDelegate();
			for (int i = currentItems.Count - 1; i >= 0; i--)
			{
				var item = currentItems[i];
				if (IsValidated(item))
				{
					hashSetById.Add(item.ID);
				}
			}

			OnItemSelected onItemSelectedAction = new OnItemSelected(SetItem);
			
			var data = new QLHeroInventoryPopupBehaviour.Config
			{
				CloseOnSelected = true,
				OnItemSelectedAction = onItemSelectedAction,
				HowManyCanBeSelected = 1,
				ItemsToChoose = hashSetById
			};

			PopupManager.Instance.ShowPopup(PopupType.HeroInventory, data, null, () =>
			{
				_inSelectionMode = false;
			});
		}
		#endregion
		
		/// <summary>
		/// Drops the selection without returning it to the candidate list, then redraws the visuals
		/// that depend on requirements.
		/// </summary>
		public void Refresh()
		{
			SelectedItem = 0;
			
			SetupDisabled();
			SetupSelectItemContent();
			SetupItemIcon();
			SetupAmount();	
			SetupType();
			SetupCollider();
			SetupFrame();
			SetupRequiredText();
			SetupOrbFrame();
			SetupSlotTypeIcon();
			SetupQualityStarsObject();
			SetupPartFrame();
		}
		
		/// <summary>
		/// Part frames use quality minus one like the gear frames, clamped at 0 and skipped past
		/// the list end.
		/// </summary>
		private void SetupPartFrame()
		{
			if (_partFrames == null)
			{
				return;
			}

			for (int i = 0, imax = _partFrames.Count; i < imax; i++)
			{
				_partFrames[i].Deactivate();	
			}
			
			if (_slotRequirements == null || _slotRequirements.Item != null || _slotRequirements.PartOnly == false)
			{
				return;
			}

			var frameToShowId	= 0;
			
			frameToShowId	= (int) _slotRequirements.QualityToChoose - 1;

			if (frameToShowId < 0)
			{
				frameToShowId = 0;
			}
			
			if (frameToShowId < _partFrames.Count)
			{
				_partFrames[frameToShowId].SetActive(true);
			}
		}

		/// <summary>
		/// Without level minimums every template match is kept in list order; with minimums only
		/// items meeting both are kept and sorted by boost when a boost minimum exists, else by
		/// enhance, and the last entry is returned, or null if none.
		/// </summary>
		public IItemModel FindFirstItemByTemplate(uint templateId, int minBoostLevel, int minEnhanceLevel)
		{
			var items = _getItemsDelegate();

			List<IItemModel> itemsToChoose = new List<IItemModel>();
			for (var i = 0; i < items.Count; i++)
			{
				IItemModel item = items[i];
				if (item.TemplateID != templateId)
				{
					continue;
				}
				if (minEnhanceLevel == 0 && minBoostLevel == 0)
				{
					itemsToChoose.Add(item);
					continue;
				}
				if (item.BoostLevel < minBoostLevel || item.EnhanceLevel < minEnhanceLevel)
					continue;
				itemsToChoose.Add(item);
			}

			if (minEnhanceLevel != 0 || minBoostLevel != 0)
			{
				SortListBasedOnUpgradeLevel(ref itemsToChoose, minBoostLevel > 0);
			}
			return itemsToChoose.Count >= 1 ? itemsToChoose[itemsToChoose.Count - 1] : null;
		}
		
		/// <summary>
		/// Order comes from IItemModel.CompareTo with the chosen InventorySort.
		/// </summary>
		private void SortListBasedOnUpgradeLevel(ref List<IItemModel> gearItems, bool byBoostLevel)
		{
			var sortType = byBoostLevel ? InventorySort.Boost : InventorySort.EnhanceLevel;
			
			gearItems.Sort((IItemModel x, IItemModel y) =>
			{
				return x.CompareTo(y, sortType);
			});
		}
	}
}

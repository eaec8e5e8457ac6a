/*
 * Popup for picking one gear item for a collection slot. Its Config constructor fills the
 * candidates from the hero's gear inventory, sorted by rarity, and lists the items that can't be
 * equipped in collections. Show with a null config or an empty candidate list hides the popup,
 * shows an alert and closes it. Otherwise it hands the config to the selection list and top bar
 * and subscribes to the config's selection action; Hide unsubscribes it. A selection passes the
 * first selected id to OnConfirmItem and then closes the popup. Hero stat changes reload the list
 * while it is open.
 */
using System;
using Tornelia.Stone;

namespace Questland
{
	public class QLCollectionChooseItemPopupBehaviour : GenericPopupBehaviour
	{
		public class Config : QLSelectionListBehaviour.Config
		{
			public GearItem                    Item;
			public CollectionsType             CollectionsType;
			public Action<long>                OnConfirmItem;
			public int                         SlotNumber;
			public GearItem.StatType           StatType;
			public bool                        CloseOnSelected;

			/// <summary>
			/// Defaults to single selection; because the fields are public, a caller can overwrite
			/// them after construction.
			/// </summary>
			public Config ()
			{
				SelectOption    = QLSelectionListBehaviour.SelectOption.Single;
				ItemsToChoose   = GameMaster.Hero.Gear.GetInventoryItemIdsByType (InventoryType.Gear, InventorySort.Rarity);
				ItemsNotActive  = GameMaster.Hero.Gear.GetItemIdsNotAbleToEquipedInCollections();
			}
		}

        [UnityEngine.SerializeField] private QLCollectionSelectionListBehaviour _selectionListBehaviour;
        [UnityEngine.SerializeField] private QLCollectionChooseGearTopBar _topBar;
        [UnityEngine.SerializeField] private QLButtonLoader _buttonLoader;

		private GearItem.StatType _statType;

		protected Config _config;

		public override TweenBase Show (object parameter)
		{
			_config = parameter as Config;

			if (_config == null || _config.ItemsToChoose.Count <= 0)
			{
				// Makes the popup invisible and non-clickable right away, then closes it. It
				// returns null because no show animation plays.
				MainCanvasGroup.alpha          = 0;
				MainCanvasGroup.interactable   = false;

				AlertManager.Instance.ShowAlert (LexiconTags.I_COLLECTION_SLOT_ALERT);
				CloseSelf();

				return null;
			}

			_selectionListBehaviour.SetupList (_config);
			_topBar.SetupTopBar(_config.Item, _config.CollectionsType, _config.SlotNumber, _config.StatType);

			// Added on every Show and removed in Hide, so showing the same Config twice without a
			// Hide would run OnItemSelected twice per pick.
			_config.OnItemSelectedAction += OnItemSelected;

            _buttonLoader.IsEnabled = true;

			return ShowAnimation();
		}

		public override TweenBase Hide()
		{
			// Uses the same condition as Show, so a popup that bailed out in Show has no handler
			// or slots to tear down.
			if (_config != null && _config.ItemsToChoose.Count > 0)
			{
				_config.OnItemSelectedAction -= OnItemSelected;

				TweenBase animation = HideAnimation();

				// Slots are removed right away when there is no hide animation. Otherwise they are
				// removed when it finishes, so items stay visible while the popup fades out.
				if (animation == null)
				{
					_selectionListBehaviour.RemoveSlots();
				}
				else
				{
					animation.OnFinish = _selectionListBehaviour.RemoveSlots;
				}

				return animation;
			}

			return null;
		}

		protected override void Awake ()
		{
			ListenToEvents (GameEventType.HeroStatsChanged);
			base.Awake ();
		}

		public virtual void Close ()
		{
			PopupManager.Instance.HidePopup (PopupType);
		}

		protected override void OnGameEvent (GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.HeroStatsChanged)
			{
				_selectionListBehaviour.ReloadItems (false);
			}

			base.OnGameEvent (gameEvent);
		}

		private void OnItemSelected (long id)
		{
			if (_config   != null &&
				_config.OnConfirmItem != null)
			{
				// 0 is passed when nothing ends up selected.
				long gearId = 0;

				if (_config.SelectedItems.Count > 0)
				{
					gearId = _config.SelectedItems[0];
				}

				_config.OnConfirmItem (gearId);
			}

			Close();
		}

        protected override void UpdateLocalization()
        {
            if (_buttonLoader != null)
            {
                _buttonLoader.UpdateContent(Lexicon.GetByTextTag("B_CLOSE"));
            }
        }
    }
}

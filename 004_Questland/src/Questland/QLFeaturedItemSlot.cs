/*
 * Shows one featured item with its name, description, icon and an optional button that leads to a
 * place. SetSlot stores the time window and place, builds the icon and decides which button parts
 * to show. Until _timestampStart passes, a dimmer and a countdown cover the button, and Update
 * counts down. A click before the start shows an alert with the time left; after it, all popups
 * close and the game switches to the place.
 */
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLFeaturedItemSlot : MonoBehaviour
	{

		[Header("Textfields")]
		[SerializeField] private TextMeshProUGUI _tfDesc;
		[SerializeField] private TextMeshProUGUI _tfName;
		[SerializeField] private TextMeshProUGUI _tfAvailable;
		[SerializeField] private TextMeshProUGUI _tfTimer;

		[Header("Button and dimmer")]
		[SerializeField] private Image _imgButtonDimmer;
		[SerializeField] private QLButtonLoader _button;

		[Header("Containers")]
		[SerializeField] private RectTransform _itemContainer;
		
		private QLItemIcon _itemIcon;

		private bool _hasButton;
		private bool _timerRunning;
		private double _timestampStart;
		private double _timestampEnd;
		private Place _place;

		public void SetSlot(GearItem item, string itemName, string itemDesc, bool hasButton, 
		                    double timestampStart, double timestampEnd, Place place)
		{
			_hasButton = hasButton;
			_timestampStart = timestampStart;
			_timestampEnd = timestampEnd;
			_place = place;
			_tfName.text = itemName;
			_tfDesc.text = itemDesc;


			// With Place.Unknown the button keeps its previous title.
			if(_place != Place.Unknown)
				_button.UpdateContent(title: Lexicon.GetPlace(_place));
			_timerRunning =  Timer.Timestamp() < _timestampStart;
			SetupIcon(item, _itemContainer, ref _itemIcon);
			SetupButtonArea();
		}

		private void SetupButtonArea()
		{
			// An end timestamp below 1 means there is no end: with _timestampEnd 0 the button
			// shows whenever _hasButton is set, otherwise it hides once the end has passed.
			if (_hasButton && (Timer.Timestamp() < _timestampEnd || _timestampEnd < 1))
			{
				_button.gameObject.Activate();
				if (_timerRunning)
				{
					
					_imgButtonDimmer.gameObject.Activate();
					_tfTimer.gameObject.Activate();
				}
				else
				{
					_imgButtonDimmer.gameObject.Deactivate();
					_tfTimer.gameObject.Deactivate();
				}
			}
			else
			{
				_tfAvailable.gameObject.Deactivate();
				_tfTimer.gameObject.Deactivate();
				_imgButtonDimmer.gameObject.Deactivate();
				_button.gameObject.Deactivate();
			}
		}
		private void SetupIcon(GearItem item, RectTransform parent, ref QLItemIcon icon)
		{
			if (icon == null)
			{
				QLItemIcon itemIcon = ResourceLoader.CreateIcon(parent);
				icon = itemIcon.GetComponent<QLItemIcon>();
			}

			if (item == null) return;
			// Skips rebuilding when the icon already shows the same template; a null item leaves
			// the previous icon as it was.
			if (icon.Item != null && icon.Item.TemplateID == item.TemplateID) return;
			
			// The icon size follows the container's width, truncated to an int.
			QLItemIcon.Config config = new QLItemIcon.Config()
			{
				Item = item,
				IconSize = (int) parent.sizeDelta.x,
				ColliderEnabled = true,
				ShowLevel = false,
				ShowEmblem = true,
				IconType = IconType.Icon,
				OnItemSelected = l =>
				{
					item.ShowPopup();
				},
				ElementsToRemove = QLItemIcon.RemovableElement.Price |  QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.Level,
			};

			icon.Set(config);
		}

		protected void Update()
		{
			if (_timerRunning == false) return;
			int countTimer = SecondsLeft();

			// Below one second the countdown stops and the dimmer and timer hide. Update then
			// returns at once until SetSlot starts the timer again.
			if (countTimer < 1)
			{
				_timerRunning = false;
				_imgButtonDimmer.gameObject.Deactivate();
				_tfTimer.gameObject.Deactivate();
				return;
			}
			_tfTimer.text = StringFormatter.TimeWithSymbols(countTimer);

		}

		private int SecondsLeft()
		{
			// The cast truncates toward zero, so 0.6 seconds left becomes 0, and a start already
			// passed gives a negative value that Max clamps to 0.
			return Mathf.Max(0, (int)(_timestampStart - Timer.Timestamp()));
		}

		public void OnButtonClicked()
		{
			if (SecondsLeft() > 0)
			{
				AlertManager.Instance.ShowAlert("I_ALERT_THIS_ITEM_WILL_BE_AVAILABLE_IN", StringFormatter.TimeWithSymbols(SecondsLeft()));
			}
			else
			{
				PopupManager.Instance.CloseAllPopups();
				GameMaster.Switcher.GoToPlace(_place, BattleLocationType.Unknown, null, null);	
			}
		}
	}
}

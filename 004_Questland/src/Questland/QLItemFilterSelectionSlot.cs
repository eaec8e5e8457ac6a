/*
 * A single toggle button of the filter popup: SetButton stores the click action, shows the label
 * in upper case, sets the selected switch, and shows an item icon only when an item is passed.
 */
namespace Questland
{
	using UnityEngine;
	using System;
	using Tornelia.Stone.Extensions;
	using TMPro;

	public class QLItemFilterSelectionSlot : MonoBehaviour 
	{
		[SerializeField]
		private TextMeshProUGUI		_text;

		[SerializeField]
		private SwitchBehaviour		_selectedSwitch;

		[SerializeField]
		private RectTransform		_iconParent;

		private Action				_onItemClicked;

		private QLItemIcon			_icon;

		/// <summary>
		/// The selected state lives in the switch, so reads and writes go straight through it.
		/// </summary>
		public bool IsSelected
		{
			get{ return _selectedSwitch.Value; }
			set{ _selectedSwitch.Value = value; }
		}

		public void SetButton( Action onButtonClicked, string text, bool initialActive, GearItem item = null ) 
		{
			_onItemClicked = onButtonClicked;
			_text.text = string.IsNullOrEmpty( text ) ? string.Empty : text.ToUpper();
			
			IsSelected = initialActive;

			if( item == null )
			{
				HideIcon();
				return;
			}

			ShowIcon( item );
		}

		private void HideIcon()
		{
			_iconParent.gameObject.Deactivate();
		}

		/// <summary>
		/// The icon is created once by SetupIcon and reused; if creation fails the icon parent
		/// stays active but empty.
		/// </summary>
		private void ShowIcon( GearItem item )
		{
			_iconParent.gameObject.Activate();

			SetupIcon();
			
			if( item == null )
				return;

			var config = new QLItemIcon.Config () {
				Item = item,
				IconSize = (int)_iconParent.sizeDelta.x,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
			};

			if( _icon == null )
				return;

			_icon.Set( config );
		}

		private void SetupIcon()
		{
			if( _icon != null )	return;

			_icon = ResourceLoader.CreateIcon( _iconParent.transform );
			if( _icon == null )
			{
				Log.Message( MessageType.Warning, "QLItemDetailsSmallBehaviour: icon not created" );
				return;
			}
		}

		/// <summary>
		/// Runs whichever action the last SetButton stored; before any SetButton a click does
		/// nothing.
		/// </summary>
		public void OnClickButton()
		{
			if( _onItemClicked != null )
			{
				_onItemClicked();
			}
		}
	}
}

/*
 * Tab button for one of four pet configurations; Setup marks the tab for the current configuration
 * and makes its button non-interactive. A click reports this button's configuration number through
 * the given callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLInventoryPetTabButtonBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField] [Range(1, 4)] private int _configNo;		
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Button _button;

		[SerializeField] private Color _currentTab;
		[SerializeField] private Color _notCurrentTab;

		private Action<int> _onButtonClicked;

		public void Setup(int currentConfig, Action<int> onClick)
		{
			_onButtonClicked = onClick;
			// Clearing the listeners first keeps repeated Setup calls from stacking click
			// handlers.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(OnButtonClicked);

			var isActive = currentConfig == _configNo;

			_button.interactable = !isActive;
			_text.color = isActive ? _currentTab : _notCurrentTab;
		}

		private void OnButtonClicked()
		{
			if (_onButtonClicked == null)
			{
				return;
			}

			_onButtonClicked(_configNo);
		}
	}
}

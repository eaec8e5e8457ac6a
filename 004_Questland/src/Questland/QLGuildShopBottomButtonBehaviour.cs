/*
 * Acts as a bottom tab button for the guild shop. Activate marks it current by showing its active
 * sprite and disabling clicks, Deactivate reverses both, and a click runs the delegate set by
 * SetDelegate, if one is set.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLGuildShopBottomButtonBehaviour : MonoBehaviour
	{
		[SerializeField] private Button	      _button;
		[SerializeField] private GameObject   _buttonActiveSprite;

		public Action _onClick;


		public void Activate()
		{
			_button.interactable = false;
			_buttonActiveSprite.gameObject.Activate();
		}

		public void Deactivate()
		{
			_button.interactable = true;
			_buttonActiveSprite.gameObject.Deactivate();
		}

		public void SetDelegate(Action action)
		{
			_onClick = action;
		}

		public void OnClickButton()
		{
			_onClick?.Invoke();
		}
	}
}

/*
 * A bottom-menu tab button. Its selected state disables interaction, shows the active sprite and,
 * if one is assigned, starts blink-and-bump. Deactivate reverses all three. A click runs the one
 * delegate stored by SetDelegate.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLLeagueBottomMenuButton : MonoBehaviour
	{
		[SerializeField] private Button _button;
		[SerializeField] private GameObject _buttonActiveSprite;
		[SerializeField] private Transform _badgeCanvas;
		[SerializeField] private QLBlinkAndBump _blinkAndBump;

		public Transform BagdeCanvas
		{
			get { return _badgeCanvas; }
		}

		public Action _onClick;

		public void SetActive()
		{
			_button.interactable = false;
			_buttonActiveSprite.gameObject.Activate();

			if (_blinkAndBump != null)
			{
				_blinkAndBump.StartBlinkAndBump();
			}
		}
		
		public void Deactivate()
		{
			_button.interactable = true;
			_buttonActiveSprite.gameObject.Deactivate();

			if (_blinkAndBump != null)
			{
				_blinkAndBump.StopBlinkAndBump();
			}
		}

		/// <summary>
		/// Replaces any earlier delegate rather than adding to it.
		/// </summary>
		public void SetDelegate(Action action)
		{
			_onClick = action;
		}

		/// <summary>
		/// Does nothing when no delegate has been set.
		/// </summary>
		public void OnClickButton()
		{
			if (_onClick != null)
			{
				_onClick();
			}
		}

	}
}

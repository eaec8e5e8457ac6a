/*
 * Shows a confirmation popup for buying more inventory slots. Show casts its parameter to Config,
 * fills the title, message and price button from it, and then plays the show animation. Confirm
 * runs the config's action, if there is one, before closing.
 */
using System;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLExpandStoragePopup : GenericPopupBehaviour
	{
		public class Config
		{
			public Action confirmAction;

			public int price;

			public int count;
		}

		#region Public Methods

		public override TweenBase Show(object parameter)
		{
			// A parameter of another type throws here. A null parameter leaves _config null, so
			// UpdateLocalization returns without touching the texts.
			_config = (Config)parameter;

			SetupPopup();

			return ShowAnimation();
		}

		public void Confirm()
		{
			if (_config != null && _config.confirmAction != null)
			{
				_config.confirmAction.Invoke();
			}

			Close();
		}

		public void Close()
		{
			CloseSelf();
		}

		#endregion

		#region Protected Methods

		protected override void UpdateLocalization()
		{
			if (_config == null)
			{
				return;
			}

			// The message takes the slot count, and the yes button shows the price with the gem
			// icon type.
			_message.text = Lexicon.Get(LexiconTags.I_CONFIRM_BUY_OF_INVENTORY_SLOTS, _config.count);
			_title.text = Lexicon.GetByTextTag("L_EXPAND_STORAGE");
			_buttonYes.UpdateContent(Lexicon.GetByTextTag("B_EXPAND"), _config.price, QLTextIconType.Gems);
		}

		#endregion

		#region Private Fields

		[SerializeField]
		private QLButtonLoader _buttonYes;

		[SerializeField]
		private TextMeshProUGUI _title;

		[SerializeField]
		private TextMeshProUGUI _message;

		private Config _config;

		#endregion

		#region Private Methods

		private void SetupPopup()
		{
			UpdateLocalization();
		}

		#endregion
	}
}

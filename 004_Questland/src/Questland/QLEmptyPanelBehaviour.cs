/*
 * Shows a loading panel whose content visibility comes from the static ShowEmptyScreenContent
 * flag. Awake applies the flag once per instance, and OnDisable resets it to true. The localized
 * loading text is set only when _info is assigned.
 */
using TMPro;
using UnityEngine;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLEmptyPanelBehaviour : GenericPanel
	{
		private const string TAG_I_LOADING_PANEL_LOADING = "I_LOADING_PANEL_LOADING";

		[SerializeField] private GameObject _content;
		[SerializeField] private TextMeshProUGUI _info;
		/// <summary>
		/// Static, so setting it to false affects the next instance's Awake.
		/// </summary>
		public static bool ShowEmptyScreenContent = true;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
			if(_content != null)
				_content.ChangeActive(ShowEmptyScreenContent);
		}

		protected override void OnDisable()
		{
			ShowEmptyScreenContent = true;
		}

		protected override void UpdateLocalization()
		{
			if (_info != null)
				_info.text = Lexicon.GetByTextTag (TAG_I_LOADING_PANEL_LOADING);
			base.UpdateLocalization ();
		}
	}
}

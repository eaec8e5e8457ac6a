/*
 * Shows a panel saying a client update is required, filling every text from Lexicon tags and
 * subscribing to localization change events. On Android the update button opens the Google Play
 * link directly. On other platforms it opens an in-panel guide, and the guide's open-store handler
 * leads to the App Store link. Awake sets the platform flag and hides the guide before the base
 * panel initialises. Texts are refreshed each time the panel is enabled.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLClientUpdatePanelBehaviour : GenericPanel
	{
		/// <summary>
		/// Passed in place of the required version when HTTPRequest.RequiredVersion is null.
		/// </summary>
		private const string UNDEFINED_VERSION = "99";
		private const string APPSTORE_URI = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
		/// <summary>
		/// Public, unlike the App Store URI, so code outside this class can read it.
		/// </summary>
		public const string GOOGLE_PLAY_URI = "market://details?id=YOUR_PACKAGE_ID";
		
		/// <summary>
		/// Lexicon tags for the panel texts; some are looked up with an extra argument, either the
		/// required version or the iOS label.
		/// </summary>
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_BUTTON_UPDATE = "I_CLIENT_UPDATE_REQUIRED_BUTTON_UPDATE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_TITLE = "I_CLIENT_UPDATE_REQUIRED_TITLE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_SUBTITLE = "I_CLIENT_UPDATE_REQUIRED_SUBTITLE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_DELAY_INFO = "I_CLIENT_UPDATE_REQUIRED_DELAY_INFO";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_REQUIRED_VERSION = "I_CLIENT_UPDATE_REQUIRED_REQUIRED_VERSION";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_IOS = "I_CLIENT_UPDATE_REQUIRED_IOS";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_BUTTON_OPEN_STORE = "I_CLIENT_UPDATE_REQUIRED_BUTTON_OPEN_STORE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_TITLE = "I_CLIENT_UPDATE_REQUIRED_GUIDE_TITLE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_SUBTITLE = "I_CLIENT_UPDATE_REQUIRED_GUIDE_SUBTITLE";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_ONE_IOS = "I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_ONE_IOS";
		private const string TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_TWO = "I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_TWO";
		
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _subtitle;
		[SerializeField] private TextMeshProUGUI _delayInfo;
		[SerializeField] private TextMeshProUGUI _newVersion;
		[SerializeField] private QLButtonLoader _button;
		[SerializeField] private RectTransform _content;

		/// <summary>
		/// Guide widgets, hidden in Awake and shown only through OpenUpdateGuide.
		/// </summary>
		[Header("Update guide")]
		[SerializeField] private RectTransform _guide;
		[SerializeField] private TextMeshProUGUI _txtGuideTitle;
		[SerializeField] private TextMeshProUGUI _txtGuideSubTitle;
	    [SerializeField] private TextMeshProUGUI _txtGuideDescOne;
	    [SerializeField] private TextMeshProUGUI _txtGuideDescTwo;
	    [SerializeField] private QLButtonLoader _buttonOpenStore;

		/// <summary>
		/// Set in Awake from the running platform and never changed here.
		/// </summary>
		bool _isAndroid;

		/// <summary>
		/// Android gets the Google Play URI; every other platform gets the App Store URI.
		/// </summary>
		public void OnClickOpenStore()
		{
			OpenURL(_isAndroid ? GOOGLE_PLAY_URI : APPSTORE_URI);
		}
		
		/// <summary>
		/// On non-Android platforms no URL is opened here; the guide is shown instead.
		/// </summary>
		public void OnClickUpdate()
		{
			if(_isAndroid)
				OnClickOpenStore();
			else
				OpenUpdateGuide();
		}

		public void OnClickCloseGuide()
		{
			CloseUpdateGuide();
		}
		
		/// <summary>
		/// The URL is logged before it is handed to Application.OpenURL.
		/// </summary>
		void OpenURL(string url)
		{
			GLog.Info ("Opening URL: " + url);
			Application.OpenURL (url);
		}
		
		/// <summary>
		/// The flag is set first because the click handlers read it. The guide is hidden before
		/// base.Awake, and the content scale is forced to one afterwards.
		/// </summary>
		protected override void Awake()
		{
			_isAndroid = Device.Platform == Platform.Android;
			ListenToEvents(GameEventType.LocalizationChanged);
			CloseUpdateGuide();
			base.Awake();
			_content.localScale = Vector3.one;
		}

		/// <summary>
		/// Texts are rebuilt on every enable, so the version line uses the current
		/// HTTPRequest.RequiredVersion.
		/// </summary>
		protected override void OnEnable()
		{
			UpdateLocalization();
		}

		protected override void UpdateLocalization()
		{
			_title.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_TITLE);
			_subtitle.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_SUBTITLE);
			_delayInfo.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_DELAY_INFO);
			// For example, a null RequiredVersion makes this lookup receive UNDEFINED_VERSION as
			// its argument.
			_newVersion.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_REQUIRED_VERSION, 
				HTTPRequest.RequiredVersion ?? UNDEFINED_VERSION);
			_button.UpdateContent(Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_BUTTON_UPDATE));

			// The iOS label is fetched once and reused for the guide subtitle and the open-store
			// button.
			var ios = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_IOS);
			_txtGuideTitle.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_TITLE);
			_txtGuideSubTitle.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_SUBTITLE, ios);
	      	_txtGuideDescOne.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_ONE_IOS);
			_txtGuideDescTwo.text = Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_GUIDE_DESC_TWO);
	      	_buttonOpenStore.UpdateContent(Lexicon.GetByTextTag(TAG_I_CLIENT_UPDATE_REQUIRED_BUTTON_OPEN_STORE,ios));
			// The base update runs only after this panel's own texts are set.
			base.UpdateLocalization();
	   	}
		
		/// <summary>
		/// The guide's visibility changes only through this method and CloseUpdateGuide.
		/// </summary>
		protected void OpenUpdateGuide()
		{
			_guide.gameObject.Activate();
		}
		
		protected void CloseUpdateGuide()
		{
			_guide.gameObject.Deactivate();
		}
	}
}

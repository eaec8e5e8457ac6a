/*
 * Reports the client's device details to user/setdeviceinfo/: model, OS version, platform,
 * graphics quality, locale codes, on Android the is_legal_apk flag, and privacy-policy consent as
 * gdpr. Device values are captured in the constructor, while the gdpr flag is read when POSTParams
 * runs, so a consent change between the two is reflected.
 */
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
	public class UserSetDeviceInfoRequest : HTTPRequest
	{
		private const string TAG_SOURCE = "source";
		private const string TAG_DEVICE_MODEL = "phone_model";
		private const string TAG_DEVICE_OS = "os_version";
		private const string TAG_PLATFORM = "platform";
		private const string TAG_GRAPHICS_QUALITY = "graphics_quality";
		private const string TAG_COUNTRY_CODE = "country_code";
		private const string TAG_LANGUAGE_CODE = "language_code";
		private const string TAG_IS_LEGAL_APK = "is_legal_apk";

		private readonly string _source;
		private readonly string _deviceModel;
		private readonly string _osVersion;
		private readonly string _platform;
		private readonly string _graphicsQuality;
		private readonly string _countryCode;
		private readonly string _languageCode;
		private readonly bool _isAndroidApkLegal;

		public UserSetDeviceInfoRequest(string source) : base(true)
		{
			_source = source;
			_deviceModel = SystemInfo.deviceModel;
			_osVersion = SystemInfo.operatingSystem;
			_platform = Device.ClientPlatformName;
			_graphicsQuality = Device.ClientMemeoryName;
			_countryCode = Locale.CountryCode();
			_languageCode = Locale.LanguageCode();

			// On other platforms the flag stays false, and POSTParams never sends it there.
			if (Application.platform == RuntimePlatform.Android)
			{
				_isAndroidApkLegal = GameplaySettings.IsLegalApk.Get();
			}
		}

		public override string URL()
		{
			return "user/setdeviceinfo/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			// Source, country code and language code are omitted when null or empty; model, OS,
			// platform and graphics quality are always added.
			if (!string.IsNullOrEmpty(_source))
			{
				form.AddField(TAG_SOURCE, _source, true);
			}
			form.AddField(TAG_DEVICE_MODEL, _deviceModel, true);
			form.AddField(TAG_DEVICE_OS, _osVersion, true);
			form.AddField(TAG_PLATFORM, _platform, true);
			form.AddField(TAG_GRAPHICS_QUALITY, _graphicsQuality, true);
			if (!string.IsNullOrEmpty(_countryCode))
			{
				form.AddField(TAG_COUNTRY_CODE, _countryCode, true);
			}
			if (!string.IsNullOrEmpty(_languageCode))
			{
				form.AddField(TAG_LANGUAGE_CODE, _languageCode, true);
			}
			// Platform is checked again at send time to decide whether the field appears; on
			// Android true sends 1 and false sends 0.
			if (Application.platform == RuntimePlatform.Android)
			{
				form.AddField(TAG_IS_LEGAL_APK, _isAndroidApkLegal ? 1 : 0, true);
			}
			// gdpr is sent as 1 or 0 on every platform.
			form.AddField("gdpr", CrossRegionSettings.PrivacyPolicyAccepted.Get() ? 1 : 0, true);

			return form;
		}
	}
}

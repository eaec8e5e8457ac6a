/*
 * Reads the device language and country through a static Java helper class on Android, and turns
 * them into the game's language code and server region. The Java class handle is created on first
 * use and kept in a static field. The device language is reduced to one of the known codes,
 * falling back to "en". The country code is mapped to a continent and then to a region.
 * LanguageCode reads the saved setting, not the device.
 */
using Tornelia.Stone.Logging;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
    public class Locale
    {
        /// <summary>
        /// Only these codes are accepted. "cm" is the code that traditional and Hong Kong Chinese
        /// are rewritten to below.
        /// </summary>
        private static readonly string[] KnownLocales = new string[] { "en", "de", "fr", "es", "pt", "it", "pl", "ru", "cm", "zh" };
        private const string ZH_S = "zh-hans";
        private const string ZH_T = "zh-hant";
        private const string ZH_H = "zh-hk";

        /// <summary>
        /// Cached so the Java class is looked up only once.
        /// </summary>
        private static AndroidJavaClass _locales;
        private static AndroidJavaClass AndroidLocales
        {
            get
            {
                if (_locales != null) return _locales;
                _locales = new AndroidJavaClass("com.tornelia.AndroidLocales.AndroidLocales");
                return _locales;
            }
        }

        public static string GetAndroidLocaleCountry()
        {
            if (AndroidLocales != null)
            {
                return AndroidLocales.CallStatic<string>("GetCountryCode");
            }
            return "en";
        }

        public static string GetAndroidLocaleLanguage()
        {
            if (AndroidLocales != null)
            {
                var language = AndroidLocales.CallStatic<string>("GetDeviceLanguage");
                // A null language from the Java side falls back to "en".
                return language ?? "en";
            }
            return "en";
        }

        public static string CountryCode()
        {
            return GetAndroidLocaleCountry();
        }

        public static string LanguageCode()
        {
            return GameplaySettings.LanguageCode.Get();
        }

        /// <summary>
        /// Example: "zh-Hant-TW" becomes "zh-hant-tw", then "cm-tw", then "cm" after cutting at the
        /// first '-'. "ja" is not in the known list, so it falls back to "en".
        /// </summary>
        public static string GetLanguageCodeFromDevice()
        {
            string result = GetAndroidLocaleLanguage();

            result = result.ToLower();
            // The replacements must run before the cut at '-', or "zh-hant" would be reduced to
            // "zh".
            result = result.Replace(ZH_S, "zh");
            result = result.Replace(ZH_T, "cm");
            result = result.Replace(ZH_H, "cm");

            int side = result.IndexOf('-');
            // A leading '-' (side 0) leaves the string whole, so it then fails the known-code
            // check.
            result = side > 0 ? result.Substring(0,side) : result;

            if(System.Array.IndexOf(KnownLocales, result) < 0)
            {
                result = "en";
            }

            return result;
        }

        public static RegionType GetRegion()
        {
            // The editor always uses the Veterans region, without reading the device.
            if (Application.isEditor) return RegionType.Veterans;

            var countryCode = CountryCode();
            switch (Continent.GetContinentBasedOnCountryCode(countryCode))
            {
                case ContinentType.Europe:
                    return RegionType.Europe;
                case ContinentType.Americas:
                    return RegionType.USA;
                case ContinentType.Asia:
                    return RegionType.Asia;
                // Africa is grouped with Europe, and Oceania and Antarctica with Asia.
                case ContinentType.Africa:
                    return RegionType.Europe;
                case ContinentType.Oceania:
                    return RegionType.Asia;
                case ContinentType.Antarctica:
                    return RegionType.Asia;

                default:
                    Log.Message(MessageType.Warning,"cannot convert country code to region: " + countryCode);
                    return RegionType.Unknown;
            }
        }
    }
}

/*
 * Builds a support email and hands it to the platform as a mailto URL. The body is a block of
 * device, account and network details. SendToSupport first asks the network diagnostics for a
 * basic snapshot. When the snapshot completes, the mail is composed on the dispatcher, so the
 * diagnostics text read by UserInfo comes from that snapshot. The caller's callback runs
 * afterwards.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using P31;
using Tornelia.Stone.Threading;
using UnityEngine;

namespace Questland
{
    public static class MailComposer
    {
        #region Private

        private const string MAIL_TO_MARKER = "mailto:";
        private const string SUBJECT_MARKER = "?subject=";
        private const string BODY_MARKER = "&body=";
        private const string INFO_START = "----- DO NOT DELETE -----";
        private const string TIME = "Time: ";
        private const string TIME_UTC = "Time UTC: ";
        private const string VERSION = "Version: ";
        private const string PLAYER_ID = "Player ID: ";
        private const string DEVICE = "Device: ";
        private const string SYSTEM = "System: ";
        private const string COUNTRY = "Country: ";
        private const string APP_STORE = "AppStore: ";
        private const string LANGUAGE = "Language: ";
        private const string REGION = "Region: ";
        private const string DEVICE_ID = "Device ID: ";
        private const string NETWORK_DIAGNOSTICS = "Network Diagnostics: ";
        private const string NETWORK_REQUEST_DIAGNOSTICS = "Network Request Diagnostics: ";
        private const string INFO_END = "-------------------------";
        private const string SUPPORT_MAIL = "support@studio.example";
        private const string SUPPORT_TOPIC = "Questland Support";

        /// <summary>
        /// Read after a memory barrier and cleared inside the dispatched callback.
        /// </summary>
        private static bool _isSendingMessage;

        #endregion

        /// <summary>
        /// Returns true on both paths. The mail itself is opened later, from the dispatched
        /// callback.
        /// </summary>
        public static bool SendToSupport(Action finished)
        {
            Thread.MemoryBarrier();
            if (_isSendingMessage)
                return true;

            QLNetworkDiagnostics.Instance.PerformBasicSnapshot(() => Dispatcher.InvokeAsync(() =>
            {
                SendToSupportInternal();
                _isSendingMessage = false;
                // The barrier after clearing the flag orders that write before the callback runs.
                Thread.MemoryBarrier();
                finished?.Invoke();

            }), true);

            return true;
        }

        private static void SendToSupportInternal()
        {
            // The leading blank lines put room for the user's own text above the info block.
            SendMail(SUPPORT_MAIL, SUPPORT_TOPIC, "\n\n\n" + UserInfo());
        }

        /// <summary>
        /// Produces mailto:&lt;address&gt;?subject=&lt;escaped title&gt;&amp;body=&lt;escaped
        /// body&gt;. Only the subject and body are escaped.
        /// </summary>
        private static void SendMail(string mail, string title, string body)
        {
            var mailURL = new StringBuilder();
            mailURL.Append(MAIL_TO_MARKER);
            mailURL.Append(mail);
            mailURL.Append(SUBJECT_MARKER);
            mailURL.Append(EscapeText(title));
            mailURL.Append(BODY_MARKER);
            mailURL.Append(EscapeText(body));

            Log.Message(MessageType.Debug, "sending mail:\n", mailURL.ToString());

            Application.OpenURL(mailURL.ToString());
        }

        private static string EscapeText(string text)
        {
            // EscapeURL encodes a space as '+', which a mail client would show literally, so each
            // '+' is turned into %20. A literal plus in the text is already escaped as %2B, so it
            // is not affected.
            return WWW.EscapeURL(text).Replace("+", "%20");
        }

        private static string UserInfo()
        {
            var msgBody = new StringBuilder();
            msgBody.AppendLine(INFO_START);
            msgBody.Append(TIME);
            // Local time and UTC are both formatted with the invariant culture, so the format does
            // not depend on device settings.
            msgBody.AppendLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            msgBody.Append(TIME_UTC);
            msgBody.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            msgBody.Append(VERSION);
            msgBody.AppendLine(GameMaster.GetVersionWithRegion());
            msgBody.Append(PLAYER_ID);
            msgBody.AppendLine(GameplaySettings.LastHeroID.Get().ToString());
            msgBody.Append(DEVICE);
            msgBody.AppendLine(SystemInfo.deviceModel);
            msgBody.Append(SYSTEM);
            msgBody.AppendLine(SystemInfo.operatingSystem);
            msgBody.Append(COUNTRY);
            msgBody.AppendLine(Locale.CountryCode());
            var products = GameMaster.Store.GetAllProducts();
            // The store country comes from the first product. The line is left empty when the
            // store lists no products.
            var product = products.Count > 0 ? products[0] : null;
            msgBody.Append(APP_STORE);
            msgBody.AppendLine(product != null ? product.CountryCode : string.Empty);
            msgBody.Append(LANGUAGE);
            msgBody.AppendLine(GameplaySettings.LanguageCode.Get());
            msgBody.Append(REGION);
            msgBody.AppendLine(GameplaySettings.Region.Get().ToString());
            msgBody.Append(DEVICE_ID);
            msgBody.AppendLine(P31.Device.ID);
            msgBody.Append(NETWORK_DIAGNOSTICS);
            msgBody.AppendLine(QLNetworkDiagnostics.Instance.LastBasicDiagnostics == null ? string.Empty : QLNetworkDiagnostics.Instance.LastBasicDiagnostics);
            msgBody.Append(NETWORK_REQUEST_DIAGNOSTICS);
            // A missing basic snapshot gives an empty value, while missing request diagnostics get
            // fixed explanatory text.
            msgBody.AppendLine(QLNetworkDiagnostics.Instance.LastRequestDiagnostics == null ? "Request works fine or no requests send yet" : QLNetworkDiagnostics.Instance.LastRequestDiagnostics);
            msgBody.AppendLine(INFO_END);
            return msgBody.ToString();
        }
    }
}

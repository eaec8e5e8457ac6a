/*
 * Uploads a bug report to "client/reportbug/": three text fields and a screenshot as binary data,
 * all taken from the constructor.
 */
using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// POST client/reportbug/
    ///   - title - String
    ///   - description - String
    ///   - logs - String with logs
    ///   - screenshot - binary data of the image
    /// 
    /// Response:
    ///   OK 532
    /// </summary>
    public class ClientReportBugRequest : HTTPRequest {

        // parameters fields
        private const string TAG_TITLE = "title";
        private const string TAG_DESCRIPTION = "description";
        private const string TAG_LOGS = "logs";
        private const string TAG_SCREENSHOT = "screenshot";
        readonly string _title, _description, _logs;
        readonly byte[] _screenshot;

        /// <summary>
        /// Nothing is checked here; each argument is stored and later written out by POSTParams.
        /// </summary>
        public ClientReportBugRequest(string title, string description, string logs, byte[] screenshot) {
            this._title = title;
            this._description = description;
            this._logs = logs;
            this._screenshot = screenshot;
        }

        public override string URL() {
            return "client/reportbug/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();

            // The text fields pass false to AddField. The screenshot goes through AddBinaryData
            // instead of AddField because it is raw image bytes.
            form.AddField(TAG_TITLE, _title, false);
            form.AddField(TAG_DESCRIPTION, _description, false);
            form.AddField(TAG_LOGS, _logs, false);
            form.AddBinaryData(TAG_SCREENSHOT, _screenshot);

            return form;
        }
    }
}

/*
 * Builds a request that posts new guild board text to guild/editboard/, sending the constructor's
 * string as the single text field.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class GuildEditBoardRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_TEXT = "text";
        #endregion

        readonly string _text;

        public GuildEditBoardRequest(string text) : base(true) {
            _text = text;
        }

       public override string URL() {
           return "guild/editboard/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();

           // The text is added exactly as given, so null or empty input is passed straight to the
           // form.
           form.AddField(TAG_TEXT, _text);
           return form;
       }

    }
}

/*
 * Builds a request at item/undockglyph/ that removes a docked glyph and waits for the server's
 * reply. Only the glyph ID is sent, and unlike docking, no gear slot is passed.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemUndockGlyphRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_GLYPH_ID   = "glyphID";
        #endregion

        private long _glyphID;
        private long _itemID;

        public ItemUndockGlyphRequest(long glyphID) : base(true) {
            WaitForServerResponse = true;
            _glyphID = glyphID;
        }

       public override string URL() {
           return "item/undockglyph/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_GLYPH_ID, _glyphID.ToString());
           return form;
       }
    }
}

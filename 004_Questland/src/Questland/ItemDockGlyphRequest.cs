/*
 * Builds a request at item/dockglyph/ that docks a glyph into a gear slot and waits for the
 * server's reply. The slot enum is stored as is. It is turned into its server string through
 * ServerDictionary only when the form is built.
 */
using Tornelia.Stone.Network;

namespace Questland {

    public class ItemDockGlyphRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_GLYPH_ID   = "glyphID";
        const string TAG_SLOT_ID    = "slot";
        #endregion

        readonly long _glyphID;
        readonly GearItem.EquipSlot _slot;

        public ItemDockGlyphRequest(GearItem.EquipSlot slot, long glyphID) : base(true) {
            WaitForServerResponse = true;
            _glyphID = glyphID;
            _slot = slot;
        }

       public override string URL() {
           return "item/dockglyph/";
       } 

       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_SLOT_ID, ServerDictionary.GearSlot(_slot));
           form.AddField(TAG_GLYPH_ID, _glyphID.ToString());
           return form;
       }
    }
}

/*
 * Sends a character's new look to "user/changesex/": the list of changed part IDs plus hair and
 * body color indexes. The form layout matches the barbershop multi-purchase, except that every
 * AddField call passes false and the parameterless base constructor is used.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland {
    /// <summary>
    /// Request is used to send information about the changed sex (hair, body colors and the parts of the body).
    /// POST user/changesex/
    /// </summary>
    public class ChangeSexRequest : HTTPRequest {
        private const string TAG_HAIR_COLOR = "hairColor";
        private const string TAG_SKIN_COLOR = "skinColor";
        private const string TAG_PRODUCT_IDS = "productIDs[]";

        readonly List<int> _changedPartsIDs;
        readonly int _hairColorIndex;
        readonly int _bodyColorIndex;


        public ChangeSexRequest(List<int> changedPartsIDs, int hairColorIndex, int bodyColorIndex) {
            _changedPartsIDs = changedPartsIDs;
            _hairColorIndex = hairColorIndex;
            _bodyColorIndex = bodyColorIndex;
        }

        public override string URL() {
            return "user/changesex/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // A null or empty list adds no productIDs[] entries; otherwise there is one entry per
            // ID, in list order.
            if (_changedPartsIDs != null) {
                for (int i = 0, length = _changedPartsIDs.Count; i < length; i++) {
                    form.AddField(TAG_PRODUCT_IDS, _changedPartsIDs[i].ToString(), false);
                }
            }

            // skinColor is filled from the body color index.
            form.AddField(TAG_SKIN_COLOR, _bodyColorIndex.ToString(), false);
            form.AddField(TAG_HAIR_COLOR, _hairColorIndex.ToString(), false);

            return form;
        }
    }
}

/*
 * Builds the POST body for a barbershop multi-purchase. The constructor keeps the chosen part IDs
 * and two color indexes. POSTParams then turns them into form fields for the
 * "barbershop/buymulti/" endpoint.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// A player wants to buy products.
    /// </summary>
    public class BarbershopBuyMultiRequest : HTTPRequest {
        private const string TAG_HAIR_COLOR = "hairColor";
        private const string TAG_SKIN_COLOR = "skinColor";
        /// <summary>
        /// The trailing brackets let this one key repeat, once for each product ID.
        /// </summary>
        private const string TAG_PRODUCT_IDS = "productIDs[]";

        readonly List<int> _changedPartsIDs;
        readonly int _hairColorIndex;
        readonly int _bodyColorIndex;

        public BarbershopBuyMultiRequest(List<int> changedPartsIDs, int hairColorIndex, int bodyColorIndex) : base(true) {
            _changedPartsIDs = changedPartsIDs;
            _hairColorIndex = hairColorIndex;
            _bodyColorIndex = bodyColorIndex;
        }

        public override string URL() {
            return "barbershop/buymulti/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // A null list and an empty list both send no product fields, but the two color fields
            // are still added.
            if (_changedPartsIDs != null) {
                for (int i = 0, length = _changedPartsIDs.Count; i < length; i++) {
                    form.AddField(TAG_PRODUCT_IDS, _changedPartsIDs[i].ToString());
                }
            }

            // The skinColor field is filled from the body color index.
            form.AddField(TAG_SKIN_COLOR, _bodyColorIndex.ToString());
            form.AddField(TAG_HAIR_COLOR, _hairColorIndex.ToString());

            return form;
        }
    }
}

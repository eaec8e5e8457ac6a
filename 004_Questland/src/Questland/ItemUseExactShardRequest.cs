/*
 * Builds a request at item/useexactshard/ that uses an exact shard item, optionally several times
 * and with merge-and-boost. The count and boost fields are added only when they differ from their
 * defaults.
 */
using Tornelia.Stone.Network;

namespace Questland {
    public class ItemUseExactShardRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_ITEM_ID    = "itemID";
        const string TAG_N_TIMES    = "ntimes";
        const string TAG_MERGE_AND_BOOST = "boost";
        #endregion

        readonly long _itemId;
        readonly long _nTimes;
        readonly bool _boost;

        public ItemUseExactShardRequest(long itemId, long amount = 1, bool mergeAndBoost = false) : base (true) {
            _itemId = itemId;
			_nTimes = amount;
			_boost = mergeAndBoost;
        }

        public override string URL() {
            return "item/useexactshard/";
        } 

        public override StoneWWWForm POSTParams() {
            StoneWWWForm form = new StoneWWWForm();
            form.AddField(TAG_ITEM_ID, _itemId.ToString());
            // ntimes is sent only when above 1: an amount of 5 adds ntimes=5, while 1, 0 or a
            // negative amount leaves it out.
            if (_nTimes > 1)
                form.AddField(TAG_N_TIMES, _nTimes.ToString());
			// boost is added only when true, so whenever it is present it carries 1.
			if (_boost)
				form.AddField(TAG_MERGE_AND_BOOST, _boost ? 1 : 0);
            return form;
        }
    }
}

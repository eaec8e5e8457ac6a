/*
 * Builds a POST to crafting/challengecraft/ and sets it to wait for the server response. The form
 * carries the challenge id, the sub-challenge id and the chosen items' ids joined into one comma
 * list.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Crafts a sub-challenge of a craft challenge with the items put into its slots.
    /// </summary>
    public class CraftingChallengeCraftRequest : HTTPRequest
    {
        private const string TAG_CHALLENGE_ID = "challengeID";
        private const string TAG_SUB_CHALLENGE_ID = "subchallengeID";
        private const string TAG_ITEMS = "items";

        private readonly int _challengeId;
        private readonly int _subChallengeId;
        private readonly List<IItemModel> _items;

        public CraftingChallengeCraftRequest(int challengeId, int subChallengeId, List<IItemModel> items) : base(true)
        {
            WaitForServerResponse = true;
            _challengeId = challengeId;
            _subChallengeId = subChallengeId;
            // A null list becomes an empty one, so POSTParams never dereferences null and sends an
            // empty items value instead. Otherwise the caller's own list is stored, so items added
            // to it before POSTParams runs are sent too.
            _items = items ?? new List<IItemModel>();
        }

        public override string URL()
        {
            return "crafting/challengecraft/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_CHALLENGE_ID, _challengeId);
            form.AddField(TAG_SUB_CHALLENGE_ID, _subChallengeId);
            // Ids keep the list's order; items with IDs 11 and 42 give "11,42".
            var ids = new List<string>(_items.Count);
            for (int i = 0; i < _items.Count; i++)
                ids.Add(_items[i].ID.ToString());
            form.AddField(TAG_ITEMS, string.Join(",", ids));
            return form;
        }
    }
}

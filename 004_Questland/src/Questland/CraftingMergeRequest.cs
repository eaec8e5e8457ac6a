/*
 * Builds a POST to crafting/merge/ with the recipe id and the component ids joined into one comma
 * list, and waits for the server response.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Crafts a merge recipe from the items put into its component slots.
    /// </summary>
    public class CraftingMergeRequest : HTTPRequest
    {
        private const string TAG_RECIPE_ID = "recipeID";
        private const string TAG_COMPONENTS = "items";

        private readonly long _recipeId;
        private readonly long[] _componentsId;

        public CraftingMergeRequest(long recipeId, long[] componentsId) : base(true)
        {
            WaitForServerResponse = true;
            _recipeId = recipeId;
            // A null array becomes a zero-length one, so the items value is then empty instead of
            // POSTParams failing.
            _componentsId = componentsId ?? new long[0];
        }

        public override string URL()
        {
            return "crafting/merge/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_RECIPE_ID, _recipeId);
            // Ids keep the array's order; {7, 9} sends "7,9".
            form.AddField(TAG_COMPONENTS, string.Join(",", _componentsId));
            return form;
        }
    }
}

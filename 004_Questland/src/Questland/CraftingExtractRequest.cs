/*
 * Builds a POST to crafting/extract/ with a single recipeID field taken from the constructor, and
 * marks the request to wait for the server response.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Crafts the item of a paid extract recipe.
    /// </summary>
    public class CraftingExtractRequest : HTTPRequest
    {
        private const string TAG_RECIPE_ID = "recipeID";

        /// <summary>
        /// A long, so ids beyond int range pass through unchanged.
        /// </summary>
        private readonly long _recipeId;

        public CraftingExtractRequest(long recipeId) : base(true)
        {
            WaitForServerResponse = true;
            _recipeId = recipeId;
        }

        public override string URL()
        {
            return "crafting/extract/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_RECIPE_ID, _recipeId);
            return form;
        }
    }
}

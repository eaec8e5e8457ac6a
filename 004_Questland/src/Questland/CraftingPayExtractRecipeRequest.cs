/*
 * Builds a POST to crafting/payextract/ with the recipe id and a step count, and waits for the
 * server response.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Pays a number of steps towards an extract recipe.
    /// </summary>
    public class CraftingPayExtractRecipeRequest : HTTPRequest
    {
        private const string TAG_RECIPE_ID = "recipeID";
        private const string TAG_COUNT = "count";

        private readonly long _recipeId;
        private readonly int _count;

        public CraftingPayExtractRecipeRequest(long recipeId, int count) : base(true)
        {
            WaitForServerResponse = true;
            _recipeId = recipeId;
            // The count is stored without a check, so zero or a negative value is sent as it is.
            _count = count;
        }

        public override string URL()
        {
            return "crafting/payextract/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_RECIPE_ID, _recipeId);
            form.AddField(TAG_COUNT, _count);
            return form;
        }
    }
}

/*
 * Builds a POST to crafting/storelastrecipe/ carrying only the recipe id.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// Stores which extract recipe is the current one.
    /// </summary>
    public class CraftingStoreLastRecipeRequest : HTTPRequest
    {
        private const string TAG_RECIPE_ID = "recipeID";

        private readonly long _recipeId;

        /// <summary>
        /// Unlike the other crafting requests here, this constructor does not set
        /// WaitForServerResponse; it stays as the base constructor left it.
        /// </summary>
        public CraftingStoreLastRecipeRequest(long recipeId) : base(true)
        {
            _recipeId = recipeId;
        }

        public override string URL()
        {
            return "crafting/storelastrecipe/";
        }

        public override StoneWWWForm POSTParams()
        {
            var form = new StoneWWWForm();

            form.AddField(TAG_RECIPE_ID, _recipeId);
            return form;
        }
    }
}

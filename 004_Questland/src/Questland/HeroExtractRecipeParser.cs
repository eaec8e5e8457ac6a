/*
 * Parses list records into extract recipes in GameMaster.World.ExtractRecipes. Index 0 is the
 * recipe id, read once to select the target and again to set the stored ID. Paid, ExtraIn and
 * IsCurrent come from indices 1 to 3. When parsing finishes, settings for newly active recipes are
 * updated before NewExtractRecipes is raised.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class HeroExtractRecipeParser : Parser<ExtractRecipe, ExtractRecipeData>
    {
        protected override ExtractRecipe GetTargetObject(List<object> data)
        {
            uint id = 0;
            // If parsing fails, id stays 0, and recipe 0 is requested.
            TryParseFromList(0, data, ref id);

            return GameMaster.World.ExtractRecipes.Get(id, true);
        }

        protected override void ParseData(Dictionary<string, object> data, ExtractRecipeData storage)
        {}

        protected override void ParseData(List<object> data, ExtractRecipeData storage)
        {
            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.Paid);
            TryParseFromList(2, data, ref storage.ExtraIn);
            TryParseFromList(3, data, ref storage.IsCurrent);
            // Set unconditionally, so any recipe that arrives in this list counts as available,
            // even if its other fields failed to parse.
            storage.IsAvailable = true;
        }

        protected override MultiDataContainer<ExtractRecipe, ExtractRecipeData> GetMultipleContainer()
        {
            return GameMaster.World.ExtractRecipes;
        }

        public override void NotifyFinished()
        {
            GameplaySettings.UpdateNewActiveExtractRecipes();
            GameMaster.Events.Rise(GameEventType.NewExtractRecipes);
        }
    }
}

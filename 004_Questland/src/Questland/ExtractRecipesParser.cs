/*
 * Keeps the extraction recipes in GameMaster.World.ExtractRecipes up to date. Each recipe
 * dictionary is matched to a stored recipe by its uint id. Its name and price are copied, and its
 * component, result and extra-part item lists are parsed with TemplateRewardParser. When done, the
 * active extraction recipes in GameplaySettings are refreshed and NewExtractRecipes is raised.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    // Парсер рецептов извлечения
    public class ExtractRecipesParser : Parser<ExtractRecipe, ExtractRecipeData>
    {
        private const string TAG_ID = "id";
        private const string TAG_NAME = "name";
        private const string TAG_PRICE = "price";
        private const string TAG_COMPONENT = "component";
        private const string TAG_RESULT = "result";
        private const string TAG_EXTRA_PART = "extra_part";

        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        protected override MultiDataContainer<ExtractRecipe, ExtractRecipeData> GetMultipleContainer()
        {
            return GameMaster.World.ExtractRecipes;
        }

        protected override ExtractRecipe GetTargetObject(Dictionary<string, object> data)
        {
            // If id is absent, the lookup uses 0.
            uint id = 0;
            TryParseType(TAG_ID, data, ref id);
            return GameMaster.World.ExtractRecipes.Get(id, true);
        }

        public override void NotifyFinished()
        {
            // The active recipes are refreshed before the event is raised, so listeners see the
            // updated set.
            GameplaySettings.UpdateNewActiveExtractRecipes();
            GameMaster.Events.Rise(GameEventType.NewExtractRecipes);
        }

        protected override void ParseData(Dictionary<string, object> data, ExtractRecipeData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_NAME, data, ref storage.Name);
            TryParseType(TAG_PRICE, data, ref storage.Price);

            // The three item slots are overwritten on every parse with whatever ParseItem returns
            // for the matching list.
            storage.Component = _templateRewardParser.ParseItem(ConvertToList(TAG_COMPONENT, data));
            storage.ResultItem = _templateRewardParser.ParseItem(ConvertToList(TAG_RESULT, data));
            storage.ExtraPart = _templateRewardParser.ParseItem(ConvertToList(TAG_EXTRA_PART, data));
        }
    }
}

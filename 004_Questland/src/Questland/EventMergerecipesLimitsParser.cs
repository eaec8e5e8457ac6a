/*
 * Updates merge recipes in the world's MergeRecipes container from positional lists that hold a
 * recipe ID and a merge-done value. NotifyFinished then raises a new-merge-recipes event. The
 * dictionary form is ignored.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Stone.Network;

namespace Questland
{
    public class EventMergerecipesLimitsParser : Parser<MergeRecipe, MergeRecipeData>
    {
        public EventMergerecipesLimitsParser() : base()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewMergeRecipes);
        }

        protected override MultiDataContainer<MergeRecipe, MergeRecipeData> GetMultipleContainer()
        {
            return GameMaster.World.MergeRecipes;
        }

        protected override MergeRecipe GetTargetObject(List<object> data)
        {
            var id = 0u;
            TryParseFromList(0, data, ref id);
            // Looks the recipe up by the list's first element with inactive recipes included, so
            // the update also reaches recipes that are not currently active. If the ID does not
            // parse, the lookup uses 0.
            return GameMaster.World.MergeRecipes.GetById(id, includeInactive: true);
        }

        protected override void ParseData(Dictionary<string, object> data, MergeRecipeData storage)
        {
        }

        protected override void ParseData(List<object> data, MergeRecipeData storage)
        {
            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.MergeDone);
        }
    }
}

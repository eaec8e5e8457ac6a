/*
 * Holds the extract recipes, matches incoming data to them by ID, and splits them into featured
 * and normal lists. A recipe is featured when its result item's shard-combine item belongs to the
 * wearable set promoted by the current BattleEvent multipliers. Lookups scan Objects in order and
 * return the first match.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ExtractRecipes : MultiDataContainer<ExtractRecipe, ExtractRecipeData>
    {
        protected override bool AreSame(ExtractRecipeData a, ExtractRecipeData b)
        {
            return a.ID == b.ID;
        }

        protected override ExtractRecipe Create(ExtractRecipeData data)
        {
            return DataObject<ExtractRecipeData>.Create<ExtractRecipe>(data);
        }

        public List<ExtractRecipe> GetAllRecipes()
        {
            // Returns a copy, so callers may reorder or filter it without touching the container.
            return new List<ExtractRecipe>(Objects);
        }

        public List<ExtractRecipe> GetFeaturedRecipes()
        {
            var featuredSetID = GetFeaturedSetID();
            var featuredRecipes = new List<ExtractRecipe>(Objects);
            // Recipes that lack a result item or a shard-combine item are dropped here too.
            featuredRecipes.RemoveAll(
                x => x.ResultItem == null || x.ResultItem.ShardCombineItem == null || x.ResultItem.ShardCombineItem.WearableSetID != featuredSetID);
            return featuredRecipes;
        }

        public List<ExtractRecipe> GetRecipes(bool excludeEventRecipes = false)
        {
            var featuredSetID = GetFeaturedSetID();
            var normalRecipes = new List<ExtractRecipe>(Objects);
            // Without the flag every recipe is returned. With it, featured recipes and those
            // lacking a result or shard-combine item are removed, so such recipes appear in
            // neither list.
            if (excludeEventRecipes)
            {
                normalRecipes.RemoveAll(
                    x => x.ResultItem == null || x.ResultItem.ShardCombineItem == null || x.ResultItem.ShardCombineItem.WearableSetID == featuredSetID);
            }

            return normalRecipes;
        }

        private uint GetFeaturedSetID()
        {
            var eventMultipliers = Di.Resolve<BattleEvent>().EventMultipliers;
            return eventMultipliers.PromotedWearableSet;
        }

        public ExtractRecipe Get(uint id, bool includeInactive = false)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                var recipe = Objects[i];
                if (recipe.ID == id)
                {
                    return recipe;
                }
            }

            return null;
        }

        public ExtractRecipe GetCurrentRecipe()
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                var recipe = Objects[i];
                // IsCurrent also requires IsAbleToSet, so a flagged recipe whose component is gone
                // is passed over.
                if (recipe.IsCurrent)
                {
                    return recipe;
                }
            }

            return null;
        }

        public bool IsRecipeSelected()
        {
            return GetCurrentRecipe() != null;
        }

        public bool FeaturedRecipesEnabled()
        {
            return GameMaster.Flags.UseNewExctrat && GameMaster.World.BattleEvent.IsEventAvailable();
        }
    }
}

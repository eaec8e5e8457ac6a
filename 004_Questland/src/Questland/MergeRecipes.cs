/*
 * Keeps merge recipes in a dictionary keyed by recipe ID and controls which event recipes are
 * active. DeactivateAllEventRecipes switches off every event recipe and resets its order.
 * ActivateEventRecipe switches on matching recipes, giving each a display order.
 * GetAllEventRecipes returns the active event recipes sorted by that order, and
 * IsItemRequiredInEventCraft checks whether any of them uses an item's template as a component.
 */
using System.Collections.Generic;

namespace Questland
{
    using Tornelia.Stone.Network;

    public class MergeRecipes : DictionaryMultiDataContainer<MergeRecipe, MergeRecipeData>
    {
        protected override bool AreSame(MergeRecipeData a, MergeRecipeData b)
        {
            return a.ID == b.ID;
        }

        protected override MergeRecipe Create(MergeRecipeData data)
        {
            return DataObject<MergeRecipeData>.Create<MergeRecipe>(data);
        }

        public MergeRecipe GetById(uint id, bool includeInactive = false)
        {
            MergeRecipe mergeRecipe;
            DictObjects.TryGetValue(id, out mergeRecipe);

            // A missing ID and an inactive recipe both give null unless includeInactive is true.
            return (mergeRecipe == null || (!mergeRecipe.Data.Active && !includeInactive)) ? null : mergeRecipe;
        }

        public List<MergeRecipe> GetAllEventRecipes()
        {
            var list = new List<MergeRecipe>();
            var all = new List<MergeRecipe>(DictObjects.Values);

            for (var i = 0; i < all.Count; i++)
                if (all[i].IsEvent && all[i].Data.Active)
                    list.Add(all[i]);

            // Sorts ascending by Order, so recipes activated with orders 3, 1 and 2 come back as
            // 1, 2, 3.
            list.Sort((a, b) => a.Data.Order.CompareTo(b.Data.Order));
            
            return list;
        }

        public void DeactivateAllEventRecipes() 
        {
            var all = new List<MergeRecipe>(DictObjects.Values);

            for (var i = 0; i < all.Count; i++)
                if (all[i].IsEvent)
                {
                    all[i].Data.Active = false;
                    all[i].Data.Order = 0;
                }

        }

        public void ActivateEventRecipe(int id, int order)
        {
            var all = new List<MergeRecipe>(DictObjects.Values);

            for (var i = 0; i < all.Count; i++)
                if (all[i].IsEvent && all[i].ID == id)
                {
                    all[i].Data.Active = true;
                    all[i].Data.Order = order;
                }
        }

        public bool IsItemRequiredInEventCraft(GearItem item)
        {
            return IsItemRequiredInCraft(GetAllEventRecipes(), item);
        }

        bool IsItemRequiredInCraft(List<MergeRecipe> listToCheck, GearItem item)
        {
            foreach (MergeRecipe recipe in listToCheck)
                for (int i = 0, count = recipe.Components.Count; i < count; ++i)
                {
                    CraftSlotRequirements req = recipe.Components[i];
                    // Components with a null Item are skipped, and the first template match ends
                    // the search over all recipes.
                    if (req.Item != null && req.Item.TemplateID == item.TemplateID)
                        return true;
                }

            return false;
        }

        protected override long DataKey(MergeRecipeData data) { return data.ID; }
    }
}

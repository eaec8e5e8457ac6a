/*
 * Builds merge recipe data from positional server arrays instead of keyed dictionaries. Each
 * recipe is a list: index 0 holds the id, and fixed indices hold the name, prices, event flag,
 * limit, confirmation type, results and components. GetTargetObject fetches the recipe by that id
 * from the world's merge recipe store, ParseData(List) fills its data, and NotifyFinished raises
 * NewMergeRecipes. Component slots are decoded by a CraftComponentParser and result items by a
 * TemplateRewardParser.
 */
using System.Collections.Generic;

namespace Questland
{
    public class MergeRecipesParser : Tornelia.Stone.Network.Parser<MergeRecipe, MergeRecipeData>
    {
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();
        private readonly CraftComponentParser _componentParser = new CraftComponentParser();

        #region implemented abstract members of Parser

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewMergeRecipes);
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<MergeRecipe, MergeRecipeData> GetMultipleContainer()
        {
            return GameMaster.World.MergeRecipes;
        }

        protected override MergeRecipe GetTargetObject(List<object> data)
        {
            uint recipeId = 0;
            TryParseFromList(0, data, ref recipeId);
            return GameMaster.World.MergeRecipes.GetById(recipeId, true);
        }

        /// <summary>
        /// A dictionary payload leaves the recipe data unchanged; only the list overload fills it.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, MergeRecipeData storage)
        {
        }

        protected override void ParseData(List<object> data, MergeRecipeData storage)
        {
            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.Name);
            TryParseFromList(2, data, ref storage.PriceGold);
            TryParseFromList(3, data, ref storage.PricePremium);
            // Index 4 is an integer read as a bool. Indices 5 and 8 are not read here.
            TryParseBoolFromIntInList(4, data, ref storage.IsEvent);
            TryParseFromList(6, data, ref storage.MergeLimit);
            TryParseEnumFromList(7, data, ref storage.ConfirmationType, ServerDictionary.GetCraftConfirmationType);

            // Components are rebuilt from scratch, in the same order as the slots listed at index
            // 10.
            storage.Components.Clear();

            List<object> itemsList = ConvertToList(10, data);
            if (itemsList != null)
            {
                for (int i = 0, Count = itemsList.Count; i < Count; i++)
                {
                    List<object> currentData = itemsList[i] as List<object>;
                    // A missing entry or a one-element entry becomes an empty placeholder, so
                    // later slots keep their positions. Example: [[], [7, 3], null] yields empty,
                    // parsed, empty.
                    if (currentData == null || currentData.Count <= 1)
                    {
                        CraftSlotRequirementsData emptyNextComponent = new CraftSlotRequirementsData() { IsEmpty = true };
                        storage.Components.Add(emptyNextComponent);
                        continue;
                    }

                    CraftSlotRequirements nextComponent = _componentParser.ParseToObject(currentData) as CraftSlotRequirements;
                    // A placeholder is also added when the component parser gives back nothing of
                    // this type. The component count therefore always equals the length of the
                    // server list.
                    if (nextComponent == null)
                    {
                        storage.Components.Add(new CraftSlotRequirementsData() { IsEmpty = true });
                    }
                    else
                    {
                        storage.Components.Add(nextComponent.Data);
                    }
                }
            }
            storage.Results.Clear();
            // Results come from index 9. Non-list entries are skipped, so unlike components the
            // results list can be shorter than the server list.
            List<object> resultsList = ConvertToList(9, data);
            if (resultsList != null)
            {
                for (int i = 0, Count = resultsList.Count; i < Count; i++)
                {
                    List<object> resultInfo = resultsList[i] as List<object>;
                    if (resultInfo == null)
                    {
                        continue;
                    }
                    storage.Results.Add(_templateRewardParser.ParseItem(resultInfo));
                }
            }
        }
        #endregion
    }
}

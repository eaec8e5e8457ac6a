/*
 * Inventory popup whose list is filtered. SetupList hands the filtered config and its Filter to
 * the list only when the inherited list is a QLFilteredSelectionListBehaviour and the inherited
 * config is a FilteredConfig; otherwise it does nothing and never calls the base SetupList.
 */
namespace Questland
{
    public class QLFilteredInventoryPopupBehaviour : QLHeroInventoryPopupBehaviour
    {
        public class FilteredConfig : Config
        {
            public IItemFilter Filter;
        }

        protected override void SetupList()
        {
            QLFilteredSelectionListBehaviour filteredSelectionListBehaviour = _selectionListBehaviour as QLFilteredSelectionListBehaviour;
            FilteredConfig filteredConfig = _config as FilteredConfig;

            if (filteredSelectionListBehaviour != null && 
                filteredConfig != null)
            {
                filteredSelectionListBehaviour.SetupList(filteredConfig, filteredConfig.Filter);
            }
        }
    }
}

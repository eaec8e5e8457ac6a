/*
 * Callback type that takes no arguments and returns a list of item models.
 */
using System.Collections.Generic;

namespace Questland
{
    public delegate List<IItemModel> GetAvailableItemsForMergeComponent();
}

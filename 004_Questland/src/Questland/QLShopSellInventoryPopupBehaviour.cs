/*
 * Popup shell for the sell screen, adding nothing to GenericPopupBehaviour.
 */
namespace Questland {
    public class QLShopSellInventoryPopupBehaviour : GenericPopupBehaviour { }
}

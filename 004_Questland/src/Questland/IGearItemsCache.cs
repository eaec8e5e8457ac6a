/*
 * Cache contract that returns a GearItem for a uint template id.
 */
namespace Questland
{
	public interface IGearItemsCache
	{
		GearItem GetItemByTemplateID( uint templateId );
	}
}

/*
 * Panel type with no members of its own; all behaviour comes from GenericPanel.
 */
namespace Questland
{
	public class GuildPanelBehaviour : GenericPanel
	{
	}
}

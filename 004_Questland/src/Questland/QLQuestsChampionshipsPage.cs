/*
 * Championships page that adds nothing, so all of its behaviour comes from QLQuestsGroupsPage.
 */
namespace Questland
{
	public class QLQuestsChampionshipsPage : QLQuestsGroupsPage
	{
	}
}

/*
 * Declares a journey panel that adds no members to GenericPanel.
 */
namespace Questland
{
    public class JourneyPanelBehaviour : GenericPanel
    {
    }
}

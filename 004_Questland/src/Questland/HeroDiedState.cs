/*
 * Paired enums for the flow after the hero dies: HeroDiedCommand lists the inputs, and
 * HeroDiedState lists the steps, starting at Idle.
 */
namespace Questland
{
    public enum HeroDiedCommand
    {
        Died,
        Quit,
        BuySave,
        BuyPremium,
        BoughtSuccessful,
        BoughtFailed
    }

    public enum HeroDiedState
    {
        Idle,
        HeroDead,
        CheckPremium,
        BuyingSave,
        BuyingPremium,
        Exit
    }
}

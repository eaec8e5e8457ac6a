/*
 * Builds the request that starts an event boss fight, posting the boss kind and ticket cost to
 * boss/battleeventfightstart/.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class EventBossFightStartRequest : HTTPRequest
{
    private const string TAG_BOSS_KIND = "boss_kind";
    private const string TAG_TICKETS_COST = "tickets_cost";
    private readonly string _bossKind;
    /// <summary>
    /// The cost is unsigned, so a negative cost cannot be passed; it is sent as a decimal string,
    /// so 5 becomes "5".
    /// </summary>
    private readonly uint _ticketCost;

    public EventBossFightStartRequest(string bossKind, uint ticketCost)
        : base(true)
    {
        _bossKind = bossKind;
        _ticketCost = ticketCost;
    }

    public override string URL()
    {
        return "boss/battleeventfightstart/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        // Both fields here pass true as the third AddField argument, unlike the end request's
        // single field.
        stoneWwwForm.AddField(TAG_BOSS_KIND, _bossKind, true);
        stoneWwwForm.AddField(TAG_TICKETS_COST, _ticketCost.ToString(), true);
        return stoneWwwForm;
    }
}
}

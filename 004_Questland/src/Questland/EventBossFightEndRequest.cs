/*
 * Builds the request that ends an event boss fight, posting the caller's battle moves string to
 * boss/battleeventfightend/.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class EventBossFightEndRequest : HTTPRequest
{
    private const string TAG_BATTLE_MOVES = "battle_moves";
    /// <summary>
    /// Holds the moves string exactly as given; nothing here checks or reformats it before it goes
    /// into the form.
    /// </summary>
    private string _battleMoves;

    public EventBossFightEndRequest(string battleMoves)
        : base(true)
    {
        _battleMoves = battleMoves;
    }

    public override string URL()
    {
        return "boss/battleeventfightend/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        stoneWwwForm.AddField(TAG_BATTLE_MOVES, _battleMoves, false);
        return stoneWwwForm;
    }
}
}

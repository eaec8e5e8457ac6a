/*
 * Builds the request for a mini event ranking, posting a fixed ranking type plus the caller's mini
 * event and league index.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class GetMiniEventRankingRequest : HTTPRequest
{
    private const string TAG_RANKING_TYPE = "type";
    private const string TAG_INDEX = "index";
    private const string TAG_MINI_EVENT = "mini_event";
    private readonly int _leagueIndex;
    private readonly int _miniEvent;

    public GetMiniEventRankingRequest(int leagueIndex, int miniEvent)
        : base(true)
    {
        _leagueIndex = leagueIndex;
        _miniEvent = miniEvent;
    }

    public override string URL()
    {
        return "rankings/getminieventranking/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        // The type field always holds the fixed value mini_event_hero_rank; only the mini event
        // and index fields change between requests.
        stoneWwwForm.AddField(TAG_RANKING_TYPE, "mini_event_hero_rank", true);
        stoneWwwForm.AddField(TAG_MINI_EVENT, _miniEvent, true);
        // The league index is not checked, so any int, including a negative one, is added to the
        // form unchanged.
        stoneWwwForm.AddField(TAG_INDEX, _leagueIndex, true);
        return stoneWwwForm;
    }
}
}

/*
 * Fetches a hero ranking for a RankingType, sending the matching server string under the key type.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class RankingsGetHeroRankingRequest : HTTPRequest {
	private const string TAG_RANKING_TYPE = "type";
	private readonly string _rankingType;

	public RankingsGetHeroRankingRequest(RankingType type) : base(true) {
		// The enum is converted once, here, by ServerDictionary.GetRankingByType, and POSTParams
		// sends the string it returns.
		_rankingType = ServerDictionary.GetRankingByType(type);
	}

	public override string URL() {
		return "rankings/getheroranking/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_RANKING_TYPE, _rankingType);
		return _params;
	}
}
}

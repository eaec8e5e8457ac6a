/*
 * Fetches a tier ranking by posting the caller's ranking type string, unchanged, under the key
 * type to the rankings/gettierranking endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class RankingsGetTierRankingRequest : HTTPRequest {
	private const string TAG_RANKING_TYPE_NAME = "type";
	private readonly string _type;

	public RankingsGetTierRankingRequest(string rankingType) : base(true) {
		_type = rankingType;
	}

	public override string URL() {
		return "rankings/gettierranking/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_RANKING_TYPE_NAME, _type);
		return _params;
	}
}
}

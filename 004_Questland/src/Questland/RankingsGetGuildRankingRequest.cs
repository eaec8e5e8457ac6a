/*
 * Fetches a guild ranking by posting the caller's ranking type string, unchanged, under the key
 * type.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class RankingsGetGuildRankingRequest : HTTPRequest {
	private const string TAG_RANKING_TYPE_NAME = "type";
	private readonly string _type;

	public RankingsGetGuildRankingRequest(string rankingType) : base(true) {
		_type = rankingType;
	}

	public override string URL() {
		return "rankings/getguildranking/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_RANKING_TYPE_NAME, _type);
		return _params;
	}
}
}

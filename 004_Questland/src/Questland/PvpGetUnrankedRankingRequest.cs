/*
 * Fetches a page of the unranked ranking by posting an offset, a count and an init flag, all as
 * text.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class PvpGetUnrankedRankingRequest : HTTPRequest {
	private const string TAG_OFFSET = "offset";
	private const string TAG_COUNT = "count";
	private const string TAG_INIT = "init";
	private readonly int _offset;
	private readonly int _count;
	private readonly bool _init;

	public PvpGetUnrankedRankingRequest(int offset, int count, bool init) {
		_offset = offset;
		_count = count;
		_init = init;
	}

	public override string URL() {
		return "pvp/getunrankedranking/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_OFFSET, _offset.ToString(), false);
		_params.AddField(TAG_COUNT, _count.ToString(), false);
		// The flag is sent as "1" or "0" rather than bool.ToString()'s "True" or "False", so new
		// PvpGetUnrankedRankingRequest(20, 10, true) sends offset=20, count=10, init=1.
		_params.AddField(TAG_INIT, _init ? "1" : "0", false);
		return _params;
	}
}
}

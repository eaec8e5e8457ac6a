/*
 * Ends a league fight by posting the battle moves string and the result to the pvp/leaguefightend
 * endpoint, using the two-argument AddField overload.
 */
using Tornelia.Stone.Network;
using Tornelia.Questland.Battle;

namespace Questland {
public class PvpLeagueFightEndRequest : HTTPRequest {
	private const string TAG_MOVES = "battle_moves";
	private const string TAG_RESULT = "verify_result";
	private readonly string _moves;
	private readonly BattleResultType _result;

	public PvpLeagueFightEndRequest(string moves, BattleResultType result) : base(true) {
		_moves = moves;
		_result = result;
	}

	public override string URL() {
		return "pvp/leaguefightend/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_MOVES, _moves);
		// Enum ToString sends the member's name, not its number, so renaming a BattleResultType
		// member changes the value the server receives.
		_params.AddField(TAG_RESULT, _result.ToString());
		return _params;
	}
}
}

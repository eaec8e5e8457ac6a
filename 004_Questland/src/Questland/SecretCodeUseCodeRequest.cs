/*
 * Submits a code string, unchanged, under the key code to the secretcode/usecode endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class SecretCodeUseCodeRequest : HTTPRequest {
			private const string TAG_USER_CODE = "code";
			private readonly string _code;

			public SecretCodeUseCodeRequest(string code) : base(true) {
				_code = code;
			}

			public override string URL() {
			return "secretcode/usecode/";
			}

			public override StoneWWWForm POSTParams() {
				StoneWWWForm _params = new StoneWWWForm();
				_params.AddField(TAG_USER_CODE, _code);
				return _params;
			}
		}
	
}

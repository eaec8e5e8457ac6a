/*
 * Posts a tutorial step index as text under the key step, passing false to AddField.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class SetTutorialStepRequest : HTTPRequest {
	protected const string TAG_TUTORIAL_STEP = "step";
	private readonly uint _stepIndex;

	public SetTutorialStepRequest(uint stepIndex) {
		_stepIndex = stepIndex;
	}

	public override string URL() {
		return "user/settutorialstep/";
	}

	public override StoneWWWForm POSTParams() {
		StoneWWWForm _params = new StoneWWWForm();
		_params.AddField(TAG_TUTORIAL_STEP, _stepIndex.ToString(), false);
		return _params;
	}
}
}

/*
 * Maps a secret-code redemption reply, which arrives as a bare string, to a status and reports it.
 * ParseCustom stores the status, and NotifyFinished shows the matching alert and then raises
 * NewSecretCodeRewards on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class SecretCodeUseResultParser : Parser<NullRevertible, NullData>
	{
		private SecretCodeResponseStatus _status;

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
			// The status is reset first so a previous reply's status is not reported again; a null
			// or empty reply stays Unknown and shows no alert.
			_status = SecretCodeResponseStatus.Unknown;
			string result = (string) data;

			if (result == null || string.IsNullOrEmpty(result))
			{
				return;
			}

			_status = ServerDictionary.GetSecretCodeStatus(result);
        }

        public override void NotifyFinished()
        {
            if (_status != SecretCodeResponseStatus.Unknown)
            {
                // Ok and AlreadyUsed ask the code panel to reset its code, Fail leaves that flag
                // alone, and statuses without a case show nothing.
                switch (_status)
                {
                    case SecretCodeResponseStatus.Ok:
                        QLSecretCodePanelBehaviour.ResetCode = true;
                        AlertManager.Instance.ShowAlert(LexiconTags.I_SECRET_CODE_STATUS_OK);
                        break;
                    case SecretCodeResponseStatus.Fail:
                        AlertManager.Instance.ShowAlert(LexiconTags.I_SECRET_CODE_STATUS_WRONG_CODE);
                        break;
                    case SecretCodeResponseStatus.AlreadyUsed:
                        QLSecretCodePanelBehaviour.ResetCode = true;
                        AlertManager.Instance.ShowAlert(LexiconTags.I_SECRET_CODE_STATUS_ALREADY_USED);
                        break;
                }
            }

            // Raised whatever the status, including Unknown.
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
        }
	}
}

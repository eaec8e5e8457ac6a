/*
 * Deletes one recorded trial session by id with an authenticated DELETE request run as a
 * coroutine, started as soon as the object is built, then shows an untranslated alert with the
 * result.
 */
using System;
using System.Collections;
using System.Text;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Questland;

namespace Tornelia.Stone.Trial.Network
{
	public class DeleteSingleTrialSession
	{
		private const string REQUEST_URL = "http://test.admin.example/dev/tests/delete/{0}/";
		private const string AUTH_DATA = "USERNAME:PASSWORD";
		private const string RESPONSE_ERROR = "SOMETHING WENT WRONG, TRY AGAIN LATER (RESPONSE CODE {0})";
		private const string RESPONSE_SUCCESS = "TRIAL SESSION WITH ID {0} REMOVED FROM SERVER";

		private readonly int _id;

		public DeleteSingleTrialSession(int sessionId)
		{
			_id = sessionId;
			MakeRequest();
		}

		public void MakeRequest()
		{
			// Each call starts another independent request for the same id.
			CoroutineRunner.Run(Download());
		}

		private IEnumerator Download()
		{
			var url = string.Format(REQUEST_URL, _id);
			using (IWebRequest www = WebRequestFactory.Default.Create(WebRequestMethod.DELETE, url))
			{
				www.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(AUTH_DATA)));
				yield return www.Send().GetYielder();

				var responseCode = www.ResponseCode;
				// Status 200 shows the success text with the id; any other code shows the error
				// text with that code.
				AlertManager.Instance.ShowUntranslatedAlert(responseCode == 200 ? string.Format(RESPONSE_SUCCESS, _id) : string.Format(RESPONSE_ERROR, responseCode));
			}
		}
	}
}

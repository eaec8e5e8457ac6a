/*
 * Downloads one recorded trial session by id with an authenticated GET request run as a coroutine,
 * started as soon as the object is built. On status 200 the response body goes to the optional
 * callback. Any other status logs a warning and passes an empty array instead.
 */
using System;
using System.Collections;
using System.Text;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Trial
{
	public class GetSingleTrialSession
	{
		private const string REQUEST_URL = "http://test.admin.example/dev/tests/get/{0}/";
		private const string AUTH_DATA = "USERNAME:PASSWORD";

		private readonly int _id;
		private readonly Action<byte[]> _onSuccessCallback;

		public GetSingleTrialSession(int sessionId, Action<byte[]> onSuccessCallback = null)
		{
			_id = sessionId;
			_onSuccessCallback = onSuccessCallback;
			MakeRequest();
		}

		public void MakeRequest()
		{
			CoroutineRunner.Run(Download());
		}

		private IEnumerator Download()
		{
			var url = string.Format(REQUEST_URL, _id);
			using (IWebRequest www = WebRequestFactory.Default.Create(WebRequestMethod.GET, url))
			{
				// Basic auth header built by ASCII-encoding the credential constant and then
				// Base64-encoding it.
				www.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(AUTH_DATA)));
				yield return www.Send().GetYielder();

				var responseCode = www.ResponseCode;
				if (responseCode == 200)
				{
					_onSuccessCallback?.Invoke(www.GetDownloadedData());
				}
				else
				{
					GLog.Warning("[TRIAL WARNING]", "Can't download session trial from server");
					_onSuccessCallback?.Invoke(new byte[0]);
				}
			}
		}
	}
}

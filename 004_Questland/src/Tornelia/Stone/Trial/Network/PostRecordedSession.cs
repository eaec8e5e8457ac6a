/*
 * Uploads one recorded trial session as a multipart POST form as soon as an instance is
 * constructed: the title and description go in as text fields and the session bytes as a binary
 * field. The Upload coroutine runs through CoroutineRunner and sends HTTP Basic credentials. On
 * status 200 it shows an untranslated alert naming the title, then calls the optional callback.
 * Any other status shows an alert with the code and skips the callback.
 */
using System;
using System.Collections;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using JetBrains.Annotations;
using Questland;
using UnityEngine.Networking;

namespace Tornelia.Stone.Trial.Network
{
	public class PostRecordedSession
	{
		private const string REQUEST_URL = "https://test.admin.example/dev/tests/uplaod/";
		private const string AUTH_DATA   = "<USERNAME>:<PASSWORD>";
		private const string RESPONSE_ERROR   = "SOMETHING WENT WRONG, TRY AGAIN LATER (RESPONSE CODE {0})";
		private const string RESPONSE_SUCCESS = "TRIAL SESSION SAVED ON SERVER ({0})";
        
		private const string TAG_TITLE       = "title";
		private const string TAG_DESCRIPTION = "description";
		private const string TAG_TEST        = "test";
		
		private readonly string _title;
		private readonly string _description;
		private readonly byte[] _testData;
		
		private readonly Action _onSuccessCallback;
		
		public PostRecordedSession(string title, string description, byte[] testData, Action onSuccessCallback = null)
		{
			_title = title;
			_description = description;
			_testData = testData;
			_onSuccessCallback = onSuccessCallback;
			
			// Construction starts the upload; MakeRequest can be called again to resend the same
			// title, description and bytes.
			MakeRequest();
		}

		[PublicAPI]
		public void MakeRequest()
		{
			CoroutineRunner.Run(Upload());
		}
		
		private IEnumerator Upload()
		{
			var form = new StoneWWWForm();
			
			form.AddField(TAG_TITLE, _title);
			form.AddField(TAG_DESCRIPTION, _description);
			form.AddBinaryData(TAG_TEST, _testData);

			using (var www = WebRequestFactory.Default.Create(WebRequestMethod.POST, REQUEST_URL, form))
			{

				// set request headers for basic authentication
				www.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(AUTH_DATA)));

				// wait until the data has downloaded
				yield return www.Send();

				long responseCode = www.ResponseCode;
				
				// For example, a 500 response formats the error alert with 500 and ends the
				// coroutine through yield break, which still disposes the request.
				if (responseCode != 200)
				{
					AlertManager.Instance.ShowUntranslatedAlert(String.Format(RESPONSE_ERROR, responseCode));
					yield break;
				}

				AlertManager.Instance.ShowUntranslatedAlert(String.Format(RESPONSE_SUCCESS, _title));

				if (_onSuccessCallback != null)
					_onSuccessCallback();
			}
		}
	}
}

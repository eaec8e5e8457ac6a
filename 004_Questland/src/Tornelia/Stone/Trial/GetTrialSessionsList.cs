/*
 * Downloads the list of recorded trial sessions with an authenticated GET as soon as an instance
 * is constructed, and reports the outcome through untranslated alerts and an optional callback.
 * The coroutine runs through CoroutineRunner. A successful response is parsed with Json.NET into a
 * map from integer id to string, and a failed one yields an empty map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Questland;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

namespace Tornelia.Stone.Trial
{
	public class GetTrialSessionsList
	{
		private const string REQUEST_URL  = "https://test.admin.example/dev/tests/list/";
		private const string AUTH_DATA    = "<USERNAME>:<PASSWORD>";
		private const string RESPONSE_SUCCESS = "TRIAL SESSION LIST DOWNLOADED";
		private const string EMPTY_LIST       = "EMPTY SESSION LIST";
		
		private readonly Action<Dictionary<int, string>> _onSuccessCallback;
		
		public GetTrialSessionsList(Action<Dictionary<int, string>> onSuccessCallback = null)
		{
			_onSuccessCallback = onSuccessCallback;
			
			// Construction starts the request; calling MakeRequest again starts another
			// independent download.
			MakeRequest();
		}

		[PublicAPI]
		public void MakeRequest()
		{
			CoroutineRunner.Run(Download());
		}
		
		private IEnumerator Download()
		{
			// The using block disposes the request when the coroutine ends, whichever branch it
			// takes.
			using (var www = WebRequestFactory.Default.Create(WebRequestMethod.GET, REQUEST_URL, null)) {
			
				// set request headers for basic authentication
				www.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(AUTH_DATA)));
			
				// wait until the data has downloaded
				yield return www.Send().GetYielder();
				
				var responseCode = www.ResponseCode;
				
				if (responseCode == 200)
				{
					AlertManager.Instance.ShowUntranslatedAlert(RESPONSE_SUCCESS);
					
					// The empty-list body is matched as a literal first because Json.NET cannot
					// read a JSON array into a Dictionary; in this case the callback is never
					// invoked.
					if (www.GetDownloadedText() == "[]")
					{
						AlertManager.Instance.ShowUntranslatedAlert(EMPTY_LIST);
					}
					else
					{
						var sessionList = JsonConvert.DeserializeObject<Dictionary<int, string>>(www.GetDownloadedText());
					
						if (_onSuccessCallback != null) 
							_onSuccessCallback(sessionList);
					}
				}
				else
				{
					// Failure still calls the callback, with an empty dictionary, unlike the
					// empty-list case above.
					GLog.Warning("[TRIAL WARNING]", "Can't download trial list from server");
					
					if (_onSuccessCallback != null) 
						_onSuccessCallback(new Dictionary<int, string>());
				}
			}
		}
	}
}

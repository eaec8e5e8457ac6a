/*
 * Holds the state of one server call and interprets its reply. Subclasses supply the relative URL
 * and the GET and POST parameters that the protocol sends. CheckServerResponse classifies the HTTP
 * code, deserializes the JSON body and maps its "status" to an ErrorType, also setting static
 * maintenance, required-version and scheduled-maintenance values; a success can log a Firebase
 * analytics event. TickParsing and ParseResponseData then push the parsed dictionary into the data
 * root and the Interpretter until it reports it is done. BeforeRetry and SetupRetry count
 * attempts, switch the web request API to DotNet from the fifth retry and give up after 30 seconds
 * or 30 retries, and ids come from a static counter shared by every instance.
 */
#region

using System;
using System.Collections.Generic;
using Firebase.Analytics;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using Questland;

#endregion

namespace Tornelia.Stone.Network
{
	public class HTTPRequest
	{
		/// <summary>
		/// None (-1) is the only value IsSucces treats as success.
		/// </summary>
		public enum ErrorType
		{
			None                       = -1
			, InvalidURL               = 0
			, CommunicationError       = 1
			, JSONDeserializationError = 2
			, DataError                = 3
			, UnknownStatus            = 4
			, ServerError              = 5
			, ClientUpdateRequired     = 6
			, Maintenance              = 7
			, ClientTestVersion        = 8
			, InternalServerError      = 9
			, ArenaMaintenance         = 10
			, DeviceChanged            = 11
			, TooManyRetries           = 12
		}

		/// <summary>
		/// BeforeRetry checks the count before adding to it, so diagnostics run on the second
		/// failed attempt (count 1) and then at counts 15, 30 and so on.
		/// </summary>
		public const int RETRIES_LOG_INTERVAL = 15;

		/// <summary>
		/// Read from "retry-after" on a maintenance status; reset to 0 by each status check and set
		/// to 600 when maintenance is faked.
		/// </summary>
		public static int    MaintenanceTimeLeftSec;
		/// <summary>
		/// Seconds until planned maintenance, turned into the absolute
		/// ScheduledMaintenanceTimestamp.
		/// </summary>
		private static int _scheduledMaintenenaceInSec;
		public static double ScheduledMaintenanceTimestamp;
		/// <summary>
		/// Read from "required" when the status is "outdated"; cleared by each status check.
		/// </summary>
		public static string RequiredVersion;
		/// <summary>
		/// Honored only outside production, where it forces a maintenance status.
		/// </summary>
		public static bool FakeServerMaintenance;

		private string _errorMessage;

		private string _serverResponse;
		/// <summary>
		/// Deserialized body; null until parsed and after Reset, and it is what gets handed to the
		/// data root and the Interpretter.
		/// </summary>
		private Dictionary<string, object> _parsedResponse;

		/// <summary> content of "status" tag in the reply</summary>
		private string _requestStatus;

		/// <summary>
		/// Makes ParseResponseData do its work once until parsing finishes or Reset runs.
		/// </summary>
		private bool _isParsingData;

		/// <summary> increments with each retry </summary>
		private int _retryCount;
		/// <summary>
		/// Besides logging, SetupRetry uses it to stop retrying 30 seconds after creation.
		/// </summary>
		private double _initializationTimestamp;

		private ErrorType _error = ErrorType.None;

		/// <summary>
		/// count of requests,
		/// every new is incremented by one
		/// </summary>
		protected static uint RequestID = 1;

		/// <summary> sent by server with each request, validated by client</summary>
		protected const string TAG_REQUEST_STATUS = @"status";

		protected const string TAG_REQUEST_ERROR = @"error";
		/// <summary>tag for error responses which are ignored</summary>
		protected const string TAG_REQUEST_ERROR_IGNORE = @"ignore";
		protected const string TAG_ERROR_MESSAGE = @"message";

		/// <summary> content of the reply</summary>
		protected const string TAG_DATA = @"data";
		protected const string TAG_PVP_MAINTENANCE = "pvp_maintenance_on";

		public const string TAG_TOKEN        = @"token";
		public const string TAG_TOKEN_ERROR  = @"token2";
		public const string TAG_DEVICE       = @"device";
		public const string TAG_PLAYER_ID    = @"player_id";
		public const string TAG_VERSION      = @"version";
		public const string TAG_ACCEPT       = @"Accept";
		public const string TAG_REQUEST_ID   = @"req_id";
		public const string TAG_TUTORIAL_STEP_SAVE   = @"tutorial_step";
		public const string HEADER_REGION = "questlanddc";

		public const string TAG_LAST_SESSION_TIME = "time_spent_in_game";
		public const string TAG_MAINTENANCE_TIME_LEFT_SEC = "retry-after";
		public const string TAG_REQUIRED_VERSION = "required";
		public const string TAG_SCHEDULED_MAINTENANCE = "scheduled_maintenance_in";
		public const string TAG_CLIENT_PLATFORM = "client_platform";

		public const string  ACCEPT_VALUE = @"application/json";
		
		private static readonly string[] CustomHeaders = {TAG_ACCEPT, HEADER_REGION};

		/// <summary>
		/// Can be rewritten from 500 to OK for a "device_changed" status.
		/// </summary>
		public long HttpCode { get; private set; }
		
		public bool WaitForServerResponse { get; protected set; }
		
		public Dictionary<string, string> AdditionalParameters;
		
		/// <summary>
		/// ParseResponseData passes it the parsed dictionary when set, and TickParsing waits on its
		/// FinishedParsing.
		/// </summary>
		public ResponseInterpretter Interpretter;
		public bool Parsed { get; private set; }
		public bool IsParsing { get; private set; }
		public bool IsRetrying { get; private set; }
		/// <summary>
		/// Set by the protocol when it holds the reply back from parsing.
		/// </summary>
		public bool ParsingDelayed;

		/// <summary>
		/// True only right after the SetupRetry call that moved the API to DotNet; later calls,
		/// with DotNet already active, set it back to false.
		/// </summary>
		public static bool HasApiChangedToDotNet { get; private set; }

		public uint Id { get; protected set; }
		/// <summary> false leaves the request id out of the sent form </summary>
		public bool UseRequestID { get; protected set; } = true;
		public bool IsError { get; protected set; }
		
		/// <summary>
		/// Set when no scene switcher exists at construction, so CanInvokeDelegate does not depend
		/// on the screen.
		/// </summary>
		public bool InvokeDelegateAfterScreenSwitch;
		
		private readonly SceneSwitcher.GameplayScreen _creationScreen;
		private readonly bool _registerAnalyticsEvent;
		public string HttpError { get; private set; }

		public HTTPRequest() : this( false )
		{ }

		/// <summary>
		/// AssignId takes the next value of the static counter, so since it starts at 1 the first
		/// request built gets id 2.
		/// </summary>
		public HTTPRequest( bool registerAnalyticsEvent = false )
		{
			_registerAnalyticsEvent = registerAnalyticsEvent;
			AssignId();
			_initializationTimestamp = Timer.Timestamp(); // for logging
			if( GameMaster.Switcher != null )
				_creationScreen = GameMaster.Switcher.CurrentScreen;
			else
				InvokeDelegateAfterScreenSwitch = true;
			_errorMessage = string.Empty;
		}

		/// <summary>
		/// True if the flag is set or the current screen is still the one the request was created
		/// on.
		/// </summary>
		public bool CanInvokeDelegate => InvokeDelegateAfterScreenSwitch || _creationScreen == GameMaster.Switcher.CurrentScreen;

		/// <summary> each call checks if subclass has finished parsing the requst data</summary>
		public void TickParsing()
		{
			ParseResponseData();

			// ParseResponseData does its work only on the first call, so later calls just poll the
			// Interpretter until it is finished.
			if( !Interpretter.FinishedParsing )
				return;

			_isParsingData = false;
			IsParsing = false;
			Parsed = true;
		}

		/// <summary>
		/// Clears the previous reply but keeps _retryCount, which BeforeRetry has already raised.
		/// Example: created at 0 s and failing at 31 s it gives up even after two retries.
		/// </summary>
		public bool SetupRetry()
		{
			Reset();
			IsRetrying = true;
			if( _retryCount >= 5 )
			{
				GLog.Info( "Setting WebRequest API to DotNet" );
				HasApiChangedToDotNet = !(WebRequestFactory.Default.CurrentApi == WebRequestApi.DotNet);
				WebRequestFactory.Default.CurrentApi = WebRequestApi.DotNet;
			}

			var timeInGame = Timer.Timestamp() - _initializationTimestamp;
			var shouldRetry = timeInGame < 30 && _retryCount < 30;

			if( !shouldRetry )
			{
				// Marking it parsed ends handling, and the protocol treats TooManyRetries as
				// verified.
				_error = ErrorType.TooManyRetries;
				IsParsing = false;
				Parsed = true;
			}

			return shouldRetry;
		}

		public void BeforeRetry()
		{
			if( _retryCount != 0 )
			{
				if( _retryCount == 1 || _retryCount % RETRIES_LOG_INTERVAL == 0 )
				{
					PerformNetworkDiagnostics( false, _retryCount );
				}
			}
			_retryCount++;
		}

		/// <summary>
		/// Skipped for error requests; otherwise reports the request and its retry count to
		/// NetworkManager.
		/// </summary>
		private void PerformNetworkDiagnostics( bool isCritical, int retryCount )
		{
			if( IsError )
				return;

			NetworkManager.LogRequestError( this, isCritical, retryCount );
		}

		/// <summary>
		/// Resets only reply state; the retry count, HttpCode and id stay.
		/// </summary>
		protected void Reset()
		{
			_error          = ErrorType.None;
			_errorMessage   = null;
			_serverResponse = null;
			_parsedResponse = null;
			_requestStatus  = null;
			Parsed          = false;
			IsParsing       = false;
			_isParsingData  = false;
		}

		public virtual bool ShouldLogSendData()
		{
			return true;
		}

		/// <summary>for subclasses, it must return the relative url address</summary>
		public virtual string URL()
		{
			return string.Empty;
		}

		public virtual bool IsUsingFullURL()
		{
			return false;
		}

		/// <summary>
		/// A forced value resets the shared counter, e.g. forcing 100 gives id 100 and the next
		/// unforced request gets 101.
		/// </summary>
		protected void AssignId( uint? forcedAmount = null )
		{
			if( forcedAmount == null )
			{
				RequestID++;
				Id = RequestID;
			}
			else
			{
				RequestID = forcedAmount.Value;
				Id = RequestID;
			}
		}

		public bool IsSucces()
		{
			return _error == ErrorType.None;
		}

		public virtual string GETParams()
		{
			return null;
		}

		/// <summary>Returns true if the request successfully modifies the character's stats.</summary>
		public virtual bool ChangesHeroStats()
		{
			return false;
		}

		public virtual StoneWWWForm POSTParams()
		{
			return null;
		}

		/// <summary>
		/// With no web request, an already stored reply is parsed again. HTTP 200, 500 and 503
		/// bodies are parsed as JSON so their status can still be read; any other code becomes a
		/// CommunicationError, which the protocol resends.
		/// </summary>
		public void CheckServerResponse( IWebRequest webRequest, StoneWWWForm usedForm )
		{
			IsParsing = true;

			if( webRequest == null )
			{
				ParseServerResponse(usedForm);
				return;
			}

			HttpCode = webRequest.ResponseCode;
			HttpError = webRequest.Error;

			var httpCodeError = HttpCode != NetworkSettings.Http.OK &&
			                    HttpCode != NetworkSettings.Http.INTERNAL_SERVER_ERROR &&
			                    HttpCode != NetworkSettings.Http.SERVICE_UNAVAILABLE;

			_serverResponse = webRequest.GetDownloadedText();

			if( httpCodeError )
			{
				_error = ErrorType.CommunicationError;
				_errorMessage = webRequest.Error;
			}
			else
				ParseServerResponse(usedForm);
		}

		public string ServerResponse()
		{
			return _serverResponse;
		}

		public ErrorType Error() => _error;

		public string ErrorMessage() => _errorMessage;

		/// <summary>
		/// Returns 0 when sync is off, parsing is unfinished or data.server_time is missing or
		/// cannot be converted.
		/// </summary>
		public long GetServerTimestamp()
		{
			if( !GameMaster.Flags.ServerTimestampSync )
				return 0;

			if( !Parsed )
				return 0;

			if( _parsedResponse == null )
				return 0;

			if( !_parsedResponse.ContainsKey( TAG_DATA ) )
				return 0;

			var data = _parsedResponse[TAG_DATA] as Dictionary<string, object>;
			if( data == null )
				return 0;

			object time;
			if( data.TryGetValue( @"server_time", out time ) )
			{
				long convertedTime = 0;
				if( Converter.TryConvert( time, ref convertedTime ) )
					return convertedTime;
			}

			return 0;
		}

		/// <summary>
		/// An empty body is a ServerError, which the protocol does not resend; a body that fails to
		/// deserialize is a JSONDeserializationError, which it does.
		/// </summary>
		private bool ParseJSONResponse()
		{
			// result is empty string
			if( string.IsNullOrEmpty( _serverResponse ) )
			{
				_error        = ErrorType.ServerError;
				_errorMessage = Lexicon.Get( LexiconTags.I_WRONG_SERVER_RESPONSE );
				return false;
			}

			if( !JsonHelper.TryDeserialize( _serverResponse, out _parsedResponse ) || _parsedResponse == null )
			{
				_error        = ErrorType.JSONDeserializationError;
				_errorMessage = ErrorType.JSONDeserializationError.ToString();
				_errorMessage += "\n" + _serverResponse;
				return false;
			}

			return true;
		}

		private void ParseServerResponse(StoneWWWForm usedForm)
		{
			if( !ParseJSONResponse() )
			{
				return;
			}

			CheckRequestStatus();

			// Analytics run only when the status check left no error and the request was built
			// with registerAnalyticsEvent; the event is "REQUEST/" plus URL(), with parameters
			// only if the form has any.
			if( _error == ErrorType.None && _registerAnalyticsEvent )
			{
				List<Parameter> analytics = null;
				if( usedForm.AnalyticsIntParameters != null && usedForm.AnalyticsIntParameters.Count > 0 )
				{
					analytics = new List<Parameter>();

					foreach( var paramInt in usedForm.AnalyticsIntParameters )
					{
						var intName = QLFirebaseAnalytics.PrepareName( paramInt.Name );
						analytics.Add( new Parameter( intName, paramInt.Value ) );
						LogParamDebug( intName, paramInt.Value );
					}
				}
				if( usedForm.AnalyticsStringParameters != null && usedForm.AnalyticsStringParameters.Count > 0 )
				{
					if( analytics == null )
						analytics = new List<Parameter>();

					foreach( var paramString in usedForm.AnalyticsStringParameters )
					{
						var stringName = QLFirebaseAnalytics.PrepareName( paramString.Name );
						analytics.Add( new Parameter( stringName, paramString.Value ) );
						LogParamDebug( stringName, paramString.Value );
					}
				}

				var eventName = "REQUEST/" + URL();

				if( analytics == null )
					QLFirebaseAnalytics.Instance.LogEvent( eventName );
				else
					QLFirebaseAnalytics.Instance.LogEvent( eventName, analytics.ToArray() );
			}
		}
		
		private void LogParamDebug(string paramName, object paramValue)
		{
		}

		/// <summary>
		/// Feeds the parsed dictionary, which may be null, to the data root and then to the
		/// Interpretter, timed by a profiler.
		/// </summary>
		public void ParseResponseData()
		{
			if( _isParsingData ) return;

			_isParsingData = true;

			using( var profiler = ProfilerFactory.GetAndStartProfiler( "dataentity_networkupdate" ) )
			{
				if( _parsedResponse != null && _parsedResponse.ContainsKey( "hero_index" ) )
					UnityEngine.Debug.LogError( _parsedResponse["hero_index"] );

				Di.Resolve<IDataRoot>().Instance.Update( _parsedResponse );
			}

			if( Interpretter != null )
				Interpretter.Interpret( _parsedResponse );
		}

		/// <summary>
		/// Collects only the Accept and region headers and leaves out empty ones; returns null for
		/// a null request.
		/// </summary>
		public static Dictionary<string, string> GetRequestHeaders( IWebRequest request )
		{
			if( request == null )
				return null;

			var headers = new Dictionary<string, string>();
			for( var i = 0; i < CustomHeaders.Length; i++ )
			{
				var header = CustomHeaders[i];
				var value = request.GetRequestHeader( header );
				if( !string.IsNullOrEmpty( value ) )
					headers[header] = value;
			}

			return headers;
		}

		/// <summary>
		/// checks the server response, if any kind of error is present
		/// (it includes communication errors, error code replies, internal errors)
		/// </summary>
		private void CheckRequestStatus()
		{
			// Order matters: an "ignore" error wins over any status, and a missing status is a
			// ServerError before any static value is reset.
			if( _parsedResponse == null )
			{
				_error        = ErrorType.ServerError;
				_errorMessage = "null response data";
				return;
			}

			// pass requests with tag_request_error_ignore
			object errorValue;
			if( _parsedResponse.TryGetValue( TAG_REQUEST_ERROR, out errorValue ) )
			{
				if( Converter.ConvertToObject<string>(errorValue) == TAG_REQUEST_ERROR_IGNORE )
				{
					_error        = ErrorType.InternalServerError;
					_errorMessage = "internal server error";
					return;
				}
			}

			if( !_parsedResponse.ContainsKey( TAG_REQUEST_STATUS ) )
			{
				_error        = ErrorType.ServerError;
				_errorMessage = "mising request status";
				return;
			}

			// check request status
			MaintenanceTimeLeftSec = 0;
			// The static maintenance and version values are cleared each time so values from an
			// earlier reply do not carry over.
			RequiredVersion = null;

			_scheduledMaintenenaceInSec = 0;
			ScheduledMaintenanceTimestamp = 0;
			_requestStatus = string.Empty;
			_errorMessage = string.Empty;

			object value;
			_parsedResponse.TryGetValue( TAG_REQUEST_STATUS, out value );
			// A missing or unconvertible status stays empty and ends in the default case.
			Converter.TryConvert( value, ref _requestStatus );

			_parsedResponse.TryGetValue( TAG_ERROR_MESSAGE, out value );
			Converter.TryConvert( value, ref _errorMessage );

			_parsedResponse.TryGetValue( TAG_SCHEDULED_MAINTENANCE, out value );
			Converter.TryConvert( value, ref _scheduledMaintenenaceInSec );

			if( _scheduledMaintenenaceInSec > 0 )
			{
				ScheduledMaintenanceTimestamp = Timer.Timestamp() + (_scheduledMaintenenaceInSec);
			}

			if( !GameplaySettings.IsProd() && FakeServerMaintenance )
			{
				_requestStatus = "maintenance";
				MaintenanceTimeLeftSec = 600;
			}
			
			switch( _requestStatus )
			{
				case @"ok":
					_error = ErrorType.None;

					_parsedResponse.TryGetValue(TAG_DATA, out value);
					var data = value as Dictionary<string, object>;
					// An "ok" reply whose data has pvp_maintenance_on above zero becomes
					// ArenaMaintenance.
					if (data != null && data.TryGetValue(TAG_PVP_MAINTENANCE, out value))
					{
						int pvpMaintenance = 0;
						if (Converter.TryConvert(value, ref pvpMaintenance) && pvpMaintenance > 0)
						{
							_error = ErrorType.ArenaMaintenance;
						}
					}
					break;
				case @"error":
					_error = ErrorType.ServerError;
					break;
				case "outdated":
					_error = ErrorType.ClientUpdateRequired;
					_parsedResponse.TryGetValue(TAG_REQUIRED_VERSION, out value);
					Converter.TryConvert( value, ref RequiredVersion );
					break;
				case "toofresh":
					_error = ErrorType.ClientTestVersion;
					_errorMessage = "server configuration not updated";
					break;
				case "maintenance":
					_error = ErrorType.Maintenance;
					_parsedResponse.TryGetValue(TAG_MAINTENANCE_TIME_LEFT_SEC, out value);
					Converter.TryConvert(value, ref MaintenanceTimeLeftSec);
					break;
				case "device_changed":
					// With HttpCode changed from 500 to OK, VerifyResponse sees OK and does not
					// call ResetFromWorker.
					_error = ErrorType.DeviceChanged;
					// to continue, we shouldn't force app update
					if( HttpCode == NetworkSettings.Http.INTERNAL_SERVER_ERROR )
						HttpCode = NetworkSettings.Http.OK;
					
					break;
				default:
					// When the server sent no message, the message becomes "status: " plus the
					// received status.
					_error = ErrorType.UnknownStatus;

					if( string.IsNullOrEmpty( _errorMessage ) )
						_errorMessage = @"status: " + _requestStatus;

					break;
			}
		}
	}
}

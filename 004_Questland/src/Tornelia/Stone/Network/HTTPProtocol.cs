/*
 * Drives one HTTPRequest through sending and response handling. Send resolves the worker host,
 * then builds a POST form with identity, session and platform fields and starts the web request.
 * Tick is polled, and once the web request is done it logs the reply once and has the request
 * check it; VerifyResponse then either schedules a delayed resend on communication or JSON errors,
 * or lets handling go on. A successful reply can have its parsing deferred into a static list
 * shared by all instances while other requests are pending on a screen that allows it, and
 * ResumeDelayedParsing flushes that list. Otherwise parsing is ticked until done, then the server
 * clock is synced, callbacks fire and the web request is disposed.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Network
{
	using Questland = global::Questland;

	internal class HTTPProtocol
	{
		public HTTPProtocol( HTTPRequest request )
		{
			_request = request;
		}

		/// <summary>
		/// Invoked when the response is fully handled, and also right after this protocol is queued
		/// for delayed parsing.
		/// </summary>
		public Action OnServerResponse;

		/// <summary>
		/// Called once per completed response; a result above zero means other requests are still
		/// outstanding, which is what allows this one's parsing to be delayed.
		/// </summary>
		public Func<int> RequestCountDelegate;

		public Action OnRequestFinished { get; set; }

		/// <summary>
		/// Shared by every instance: protocols whose successful replies are held back from parsing,
		/// parsed in insertion order by ResumeDelayedParsing or dropped by ClearDelayedRequests.
		/// </summary>
		private static readonly List<HTTPProtocol> DelayedPasingRequests = new List<HTTPProtocol>();

		private const int REQUEST_SEND_RETRY_DELAY = 1; // seconds

		/// <summary>
		/// Built once by GetClientPlatform as "&lt;memory name&gt;_&lt;platform name&gt;" and
		/// reused for every request.
		/// </summary>
		private static string _clientPlatform;
		/// <summary>
		/// Static, so the message about the DotNet API switch is written once across all instances.
		/// </summary>
		private static bool _wasSwitchToDotNetApiLogged;

		private readonly HTTPRequest _request;
		private StoneWWWForm _form;
		private string _url;
		private IWebRequest _webRequest;
		/// <summary>
		/// Whole seconds of session time put in the form; after a successful reply they are
		/// subtracted from the stored session time.
		/// </summary>
		private int _sendSessionTime;
		/// <summary>
		/// Keeps the reply text from being logged on every tick; cleared when a retry is scheduled
		/// so the next attempt is logged.
		/// </summary>
		private bool _responseLogged;
		private long _sendTimestamp;
		/// <summary>
		/// Milliseconds from send to completion; 0 means not measured yet. It is reset on every
		/// send and measured only for a successful reply with HTTP OK.
		/// </summary>
		private long _connectionDuration;

		public bool IsError
		{
			get
			{
				return _request != null && _request.IsError;
			}
		}

		public HTTPRequest Request()
		{
			return _request;
		}

		/// <summary>
		/// Drops the queued protocols without parsing them; Tick calls this when a reply is not a
		/// success.
		/// </summary>
		public static void ClearDelayedRequests()
		{
			Questland.Log.Message(Questland.MessageType.Debug, DelayedPasingRequests.Count > 0 ? "clearing delayed requests" : "no delayed requests to clear");
			DelayedPasingRequests.Clear();
		}

		/// <summary>
		/// Keeps the queue while delaying is still allowed and either other requests are pending or
		/// nothing is queued. Example: on a gameplay screen with reqCount 2 the queue stays; with
		/// reqCount 0 and three queued, all three are parsed and the list is emptied. On a screen
		/// where CanDelayRequest is false the queue is flushed whatever the count.
		/// </summary>
		private static void ResumeDelayedParsing( int reqCount )
		{
			if( CanDelayRequest() && ( reqCount > 0 || DelayedPasingRequests.Count == 0 ) )
				return;

			if( DelayedPasingRequests.Count > 0 )
				Questland.Log.Message(Questland.MessageType.Debug, "resuming request parsing");

			for( var i = 0; i < DelayedPasingRequests.Count; i++ )
				DelayedPasingRequests[i].ResumeParsing();

			DelayedPasingRequests.Clear();
		}

		/// <summary>
		/// Parses the held reply in one call and fires only OnRequestFinished, because
		/// OnServerResponse already fired when the protocol was queued.
		/// </summary>
		private void ResumeParsing()
		{
			_request.ParseResponseData();

			if( OnRequestFinished != null )
				OnRequestFinished();

			ClearWebRequest();
		}

		/// <summary>
		/// Setting the field to null also makes later Tick and TickError calls return at once.
		/// </summary>
		private void ClearWebRequest()
		{
			if( _webRequest == null )
				return;

			_webRequest.Dispose();
			_webRequest = null;
		}

		/// <summary>
		/// Returns false only when a resend has been scheduled; true tells the caller to go on.
		/// BeforeRetry counts the failed attempt before SetupRetry resets the request state.
		/// </summary>
		private bool VerifyResponse()
		{
			if( _request.Error() == HTTPRequest.ErrorType.CommunicationError || _request.Error() == HTTPRequest.ErrorType.JSONDeserializationError )
				_request.BeforeRetry();

			// Maintenance is reported as OK, e.g. a maintenance reply with HTTP 503 skips
			// ResetFromWorker and listeners get OK with a null error text.
			var codeValue = _request.Error() == HTTPRequest.ErrorType.Maintenance ? Questland.NetworkSettings.Http.OK : _request.HttpCode;

			if( codeValue != Questland.NetworkSettings.Http.OK && _request.Error() != HTTPRequest.ErrorType.InternalServerError )
				Questland.NetworkSettings.ResetFromWorker( codeValue );

			if( OnServerResponseInfo != null )
			{
				var error = codeValue != Questland.NetworkSettings.Http.OK ? _request.HttpError : null;
				OnServerResponseInfo( new HTTPResponseInfo( codeValue, error ) );
			}

			if( _request.Error() == HTTPRequest.ErrorType.CommunicationError ||
			    _request.Error() == HTTPRequest.ErrorType.JSONDeserializationError )
			{
				Questland.Log.Message( Questland.MessageType.Info, "communication error: retrying request in ", REQUEST_SEND_RETRY_DELAY, @"s..." );
				// When SetupRetry refuses (30 seconds since creation or 30 retries), the error has
				// become TooManyRetries and the switch below returns true.
				if( _request.SetupRetry() )
				{
					_responseLogged = false;

					ClearWebRequest();
					// The old web request is disposed first; Send builds a new form and web
					// request after the delay.
					Questland.GameMaster.Jobs.AddJob( Questland.Job.CreateDelayedSec( REQUEST_SEND_RETRY_DELAY, Send, this ) );
					return false;
				}
			}

			// errors
			switch( _request.Error() )
			{
				// corner cases:
				case HTTPRequest.ErrorType.None:
				case HTTPRequest.ErrorType.Maintenance:
				case HTTPRequest.ErrorType.ClientUpdateRequired:
				case HTTPRequest.ErrorType.ClientTestVersion:
				case HTTPRequest.ErrorType.ArenaMaintenance:
				case HTTPRequest.ErrorType.DeviceChanged:
				case HTTPRequest.ErrorType.TooManyRetries:
					// These errors are left to the caller, so they count as verified without the
					// error log.
					LogAsVerified();
					return true;
			}

			// Communication and internal server errors are logged at Info level, every other error
			// at Error level.
			var messageType = Questland.MessageType.Error;
			switch( _request.Error() )
			{
				case HTTPRequest.ErrorType.CommunicationError:
				case HTTPRequest.ErrorType.InternalServerError:
					messageType = Questland.MessageType.Info;
					break;
			}

			Questland.Log.Message( messageType, _request.URL(), " : ", _request.ErrorMessage(), "\ntype: ", _request.Error(), "\nhttp code: ", _request.HttpCode );
			LogAsVerified();
			return true;
		}

		/// <summary>
		/// Acts only after SetupRetry has actually moved the API to DotNet, and only once: logs the
		/// diagnostics session id (empty when there is no snapshot) and takes a basic network
		/// snapshot.
		/// </summary>
		private void LogAsVerified()
		{
			if( HTTPRequest.HasApiChangedToDotNet && !_wasSwitchToDotNetApiLogged )
			{
				string sessionId = string.Empty;
				if( NetworkDiagnostics.Instance.NetworkSnapshot != null )
					sessionId = NetworkDiagnostics.Instance.NetworkSnapshot.SessionID;
				GLog.Info( "Network diagnostics session ID: " + sessionId);
				
				GLog.Warning("WebRequest API Change to DotNet Solved the issue!");
				Questland.QLNetworkDiagnostics.Instance.PerformBasicSnapshot( () =>
				{
				}, true );
				_wasSwitchToDotNetApiLogged = true;
			}
		}

		/// <summary>
		/// On loading, empty, none, hero choice and intro screens parsing is never deferred and any
		/// queued parsing is flushed.
		/// </summary>
		private static bool CanDelayRequest()
		{
			switch( Questland.GameMaster.Switcher.CurrentScreen )
			{
				case Questland.SceneSwitcher.GameplayScreen.Loading:
				case Questland.SceneSwitcher.GameplayScreen.Empty:
				case Questland.SceneSwitcher.GameplayScreen.None:
				case Questland.SceneSwitcher.GameplayScreen.HeroChoice:
				case Questland.SceneSwitcher.GameplayScreen.Intro:
					return false;
			}

			return true;
		}

		public void Tick()
		{
			if( _webRequest == null || !_webRequest.IsDone )
				return;

			// Measured once per attempt; failed or non-OK replies leave it at 0, so timestamp sync
			// then gets zero latency.
			if( _connectionDuration <= 0 && _webRequest.IsDone && !_webRequest.HasFailed && _webRequest.ResponseCode == Questland.NetworkSettings.Http.OK )
			{
				_connectionDuration = Questland.RuntimeProfiler.ElapsedMillisenods() - _sendTimestamp;
				Tornelia.Stone.FlowProfiler.Flows.AddWebEvent( string.Format( @"({1} ms) web: {0}", _request.URL(), _connectionDuration ), _connectionDuration );
			}

			// First tick after completion: CheckServerResponse sets IsParsing, so later ticks skip
			// this block and go to TickParsing.
			if( !_request.Parsed && !_request.IsParsing )
			{
				if( !_responseLogged )
				{
					if( _webRequest.HasFailed )
					{
						Questland.Log.ServerResponse( _webRequest.Uri, string.Format( "connection time: {0} ms ({1} s)\nError message: {2}\nBody: {3}", _connectionDuration, _connectionDuration / 1000f, _webRequest.Error, _webRequest.GetDownloadedText() ),
							_webRequest.ResponseCode );
					}
					else
					{
						Questland.Log.ServerResponse( _webRequest.Uri, string.Format( "connection time: {0} ms ({1} s)\n{2}", _connectionDuration, _connectionDuration / 1000f, _webRequest.GetDownloadedText() ), _webRequest.ResponseCode );
					}
					_responseLogged = true;
				}

				// request counting must be done before request's response checking
				var reqCount = RequestCountDelegate();
				_request.CheckServerResponse( _webRequest, _form );

				// A resend was scheduled; its completed web request will come back through this
				// block.
				if( !VerifyResponse() )
					return;

				// Parsing is deferred only for a success while other requests are pending or the
				// queue is non-empty, and only on a screen that allows delaying.
				if( _request.IsSucces() )
					if( reqCount > 0 || DelayedPasingRequests.Count > 0 )
						if( CanDelayRequest() )
						{
							Questland.Log.Message( Questland.MessageType.Debug, "delaying request parsing" );
							_request.ParsingDelayed = true;
						}

				if( _request.IsSucces() )
				{
					Questland.GameplaySettings.ModifySessionTime( -_sendSessionTime );
					_sendSessionTime = 0;

					if( _request.ParsingDelayed )
					{
						DelayedPasingRequests.Add( this );
						OnServerResponse();
					}
				}
				else
					ClearDelayedRequests();

				// May flush this protocol at once: with reqCount 0 and others already queued, it
				// is delayed, added, then parsed here along with them.
				ResumeDelayedParsing( reqCount );

				return;
			}

			// Queued protocols are parsed by ResumeParsing, not by later ticks.
			if( _request.ParsingDelayed )
				return;

			_request.TickParsing();

			// still parsing...
			if( _request.IsParsing )
				return;

			// server timestamp
			if( Questland.GameMaster.Flags.ServerTimestampSync )
			{
				var serverTimestamp = _request.GetServerTimestamp();
				// Latency is passed in seconds, e.g. 250 ms becomes 0.25.
				if( serverTimestamp > 0 )
					Questland.ServerTimestamp.SyncTimestamp( serverTimestamp, _connectionDuration / 1000f );
			}

			// request is done
			if( OnServerResponse != null )
				OnServerResponse();

			if( OnRequestFinished != null )
				OnRequestFinished();

			ClearWebRequest();
		}

		/// <summary>
		/// Same completion path without logging, delaying, session time adjustment or parsing; it
		/// only checks the reply, may schedule a resend and fires the callbacks.
		/// </summary>
		public void TickError()
		{
			if( _webRequest == null || !_webRequest.IsDone )
				return;

			if( _connectionDuration <= 0 && _webRequest.IsDone && !_webRequest.HasFailed && _webRequest.ResponseCode == Questland.NetworkSettings.Http.OK )
			{
				_connectionDuration = Questland.RuntimeProfiler.ElapsedMillisenods() - _sendTimestamp;
				Tornelia.Stone.FlowProfiler.Flows.AddWebEvent( string.Format( @"({1} ms) web: {0}", _request.URL(), _connectionDuration ), _connectionDuration );
			}

			_request.CheckServerResponse( _webRequest, _form );

			if( !VerifyResponse() )
				return;

			// request is done
			if( OnServerResponse != null )
				OnServerResponse();

			if( OnRequestFinished != null )
				OnRequestFinished();

			ClearWebRequest();
		}

		public void Send()
		{
			// SendRequestInternal runs as the callback, so the URL is built after the worker host
			// is resolved.
			Questland.NetworkSettings.ResolveWorkerHost( SendRequestInternal );
		}

		/// <summary>
		/// Receives the code and error text of each verified attempt from every protocol, retries
		/// included.
		/// </summary>
		public static event Action<HTTPResponseInfo> OnServerResponseInfo;

		/// <summary>
		/// Each attempt gets a fresh web request, clock start and duration.
		/// </summary>
		private void SendRequestInternal()
		{
			_webRequest = PrepareWWW();
			Questland.Log.ServerRequest( _webRequest.Uri, HTTPRequest.GetRequestHeaders( _webRequest ), _form.Data, _request.ShouldLogSendData() );
			_connectionDuration = 0;
			_sendTimestamp = Questland.RuntimeProfiler.ElapsedMillisenods();

			_webRequest.Send();
		}

		public bool WaitForResponse()
		{
			return _request.WaitForServerResponse;
		}

		/// <summary>
		/// Example: relative URL "a/b" with the random flag on gives
		/// "&lt;worker&gt;a/b?rand=xxxxxxxx"; GET params "x=1" are then joined with "&amp;", or
		/// with "?" when the URL has none.
		/// </summary>
		private IWebRequest PrepareWWW()
		{
			// URL
			_url = Questland.NetworkSettings.GetWorkerURL() + _request.URL() + GenerateRandomUrlParam();

			// GET parameters
			var getParams = _request.GETParams();
			if( getParams != null )
				_url += ( _url.Contains( @"?" ) ? @"&" : @"?" ) + getParams;

			// POST parameters
			_form = _request.POSTParams() ?? new StoneWWWForm();

			if( _request.UseRequestID )
				_form.AddField( HTTPRequest.TAG_REQUEST_ID, _request.Id.ToString() );
			_form.AddField( @"lang", Questland.GameplaySettings.LanguageCode.Get() );

			if( Questland.Device.ID != null )
				_form.AddField( HTTPRequest.TAG_DEVICE, Questland.Device.ID );

			if( Questland.GameplaySettings.UserID.Exists() )
				_form.AddField( HTTPRequest.TAG_PLAYER_ID, Questland.GameplaySettings.UserID.Get() );

			if( Questland.GameplaySettings.DeviceToken.Exists() )
				_form.AddField( _request.IsError ? HTTPRequest.TAG_TOKEN_ERROR : HTTPRequest.TAG_TOKEN, Questland.GameplaySettings.DeviceToken.Get() );

			if( !string.IsNullOrEmpty( Questland.GameMaster.BundleVersion ) )
				_form.AddField( HTTPRequest.TAG_VERSION, Questland.GameMaster.BundleVersion );

			if( _request.AdditionalParameters != null )
			{
				foreach( KeyValuePair<string, string> parameter in _request.AdditionalParameters.Each())
				{
					_form.AddField( parameter.Key, parameter.Value );
					GLog.Info("ADDED ADDITIONAL PARAMETER TO REQUEST: ("+parameter.Key+parameter.Value+")");
				}
			}

			// Sent only above one second and truncated, e.g. 12.7 s is sent as 12, and 12 is
			// subtracted after success.
			if( Questland.GameplaySettings.GetSessionTime() > 1f )
			{
				_sendSessionTime = ( int ) Questland.GameplaySettings.GetSessionTime();
				_form.AddField( HTTPRequest.TAG_LAST_SESSION_TIME, _sendSessionTime );
			}

			_form.AddField( HTTPRequest.TAG_CLIENT_PLATFORM, GetClientPlatform() );

			var lastTimestamp = Questland.Di.Resolve<Questland.Chat>().LastTimestamp;
			if( !string.IsNullOrEmpty( lastTimestamp ) )
				_form.AddField( @"chat_last_uts", lastTimestamp );

			var www = WebRequestFactory.Default.Create( WebRequestMethod.POST, _url, _form );

			www.SetRequestHeader( HTTPRequest.TAG_ACCEPT, HTTPRequest.ACCEPT_VALUE );
			var region = Questland.GameplaySettings.Region.Get();
			// An Unknown region sends an empty header value.
			www.SetRequestHeader( HTTPRequest.HEADER_REGION, region != RegionType.Unknown ? Questland.ServerDictionary.GetRegionName( region ) : string.Empty );

			return www;
		}

		private static string GetClientPlatform()
		{
			if( _clientPlatform == null )
			{
				_clientPlatform = string.Format( "{0}_{1}", Questland.Device.ClientMemeoryName, Questland.Device.ClientPlatformName );
			}
			return _clientPlatform;
		}

		/// <summary>
		/// Returns an empty string when the flag is off, otherwise "?rand=" followed by eight
		/// lowercase letters.
		/// </summary>
		public static string GenerateRandomUrlParam()
		{
			if( !Questland.GameMaster.Flags.AddRandomParamToUrl )
				return string.Empty;

			const string DICT = "abcdefghijklmnopqrstuvwxyz";
			var        dictarr = DICT.ToCharArray();
			var        random  = new char[8];
			for( var i = 0; i < random.Length; i++ )
				random[i] = dictarr[GMath.RandomInt( 0, dictarr.Length )];

			return @"?rand=" + new string( random );
		}
	}
}

/*
 * Routes log text through a single configured instance: the static methods do nothing until
 * Initialize stores a Log, and each one then funnels into PrintMessage. PrintMessage prefixes the
 * time since startup and checks the message type against a bit mask chosen by the verbose flag.
 * Types outside the mask go to the ErrorLogger delegate, marshalled through Dispatcher when called
 * off the main thread. All other types go to the Info, Warning or Error delegates in Config. The
 * server request and response helpers build multi-line text first and then log it as Info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Logging
{
	public class Log
	{
		/// <summary>
		/// Host-supplied callbacks and limits; any of the delegates may be left null, and every
		/// call site checks for that.
		/// </summary>
		public class Config
		{
			public IsVerboseModeDelegate IsVerboseMode;
			public ErrorLoggerDelegate ErrorLogger;
			public ErrorLoggerDelegate StatLogger;
			public Action<object> LogInfo;
			public Action<object> LogWarning;
			public Action<object> LogError;

			/// <summary>
			/// Non-verbose response bodies are cut to this many characters; zero or below means no
			/// cut.
			/// </summary>
			public int MaxServerResponseMessage;
		}

		public delegate void ErrorLoggerDelegate(string message, bool withPreviousLogMessages);

		public delegate bool IsVerboseModeDelegate();

		public delegate float TimeSinceStartupDelegate();

		private static Log _instance;

		private const int MESSAGE_SILENT_MODE = 60;

		private const int MESSAGE_VERBOSE_TYPES = 127;

		private const string TIME_FORMAT = "[{0}] ";
		private const string EMPTY_MESSAGE = "<empty>";
		/// <summary>
		/// The placeholders are out of order on purpose: {1} is the body and {2} the HTTP code,
		/// matching the argument order in LogServerResponse.
		/// </summary>
		private const string REQUEST_RESPONSE_FORMAT = "REQUEST RESPONSE:\nurl: {0}\n\nhttp code: {2}\nmessage:\n{1}";
		private const string REQUEST_HEADER_TITLE = "\nheaders:\n";
		private const string REQUEST_HEADER_FORMAT = "\t{0} : {1}\n";
		private const string REQUEST_DATA_NONE = "\t<none>\n";
		private const string REQUEST_DATA = "\ndata:";

		private const string REQUEST_SEND_FORMAT = "REQUEST SEND:\nurl: {0}\npost data: {1}";

		private readonly Config _config;

		/// <summary>
		/// A null config is ignored and keeps any earlier instance; a second call replaces the
		/// instance and its config.
		/// </summary>
		public static void Initialize(Config config)
		{
			if (config == null)
				return;

			_instance = new Log(config);
		}

		public static void Info(params object[] arguments)
		{
			Message(MessageType.Info, arguments);
		}

		/// <summary>
		/// Any description is logged first as a separate Info line, so it appears before the
		/// warning title itself.
		/// </summary>
		public static void Warning(string title, params object[] description)
		{
			if (description != null && description.Length > 0)
			{
				Message(MessageType.Info, new object[] { "[Warning description] " }.Concat(description).ToArray());
			}

			Message(MessageType.Warning, title);
		}

		public static void Error(string title, params object[] description)
		{
			if (description != null && description.Length > 0)
			{
				Message(MessageType.Info, new object[] { "[Error description] " }.Concat(description).ToArray());
			}

			Message(MessageType.Error, title);
		}

		public static void Stat(string message, params object[] description)
		{
			if (description != null && description.Length > 0)
			{
				Message(MessageType.Info, new object[] { "[Stat description] " }.Concat(description).ToArray());
			}

			// Passes true so the stat logger may attach earlier log messages; StatWithoutLogs
			// passes false.
			_instance?._config?.StatLogger?.Invoke(message, true);
		}

		public static void StatWithoutLogs(string message, params object[] description)
		{
			if (description != null && description.Length > 0)
			{
				Message(MessageType.Info, new object[] { "[Stat description] " }.Concat(description).ToArray());
			}

			_instance?._config?.StatLogger?.Invoke(message, false);
		}

		public static void Message(MessageType type, params object[] arguments)
		{
			_instance?.PrintMessage(type, true, arguments);
		}

		public static void ServerResponse(string url, string message, long httpCode)
		{
			_instance?.LogServerResponse(url, message, httpCode);
		}
	
		public static void ServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			_instance?.LogServerRequest(url, headers, data, logSendData);
		}

		private Log(Config config)
		{
			Debug.Assert(config != null);

			_config = config;
		}

		private void LogServerResponse(string url, string message, long httpCode)
		{
			// Responses without a URL are dropped entirely, including any 404 error report.
			if (string.IsNullOrEmpty(url))
				return;

			string responseMessage;

			if (IsVerbose())
			{
				responseMessage = message;
			}
			else
			{
				responseMessage = EMPTY_MESSAGE;

				if (!string.IsNullOrEmpty(message))
				{
					// For example, with a limit of 100, a 250-character body keeps its first 100
					// characters.
					responseMessage = _config.MaxServerResponseMessage > 0 && message.Length > _config.MaxServerResponseMessage
						? message.Substring(0, _config.MaxServerResponseMessage)
						: message;
				}
			}

			// Only a 404 also raises an Error entry, and that entry carries the full, uncut body.
			if (httpCode == 404)
			{
				string messageHttpCode;
				try
				{
					// If the name lookup throws, the text falls back to "unknown".
					messageHttpCode = ((System.Net.HttpStatusCode)(int)httpCode).ToString();
				}
				catch
				{
					messageHttpCode = "unknown";
				}

				PrintMessage(MessageType.Error, true, $"server response error\nuri: {url}\nhttp code: {httpCode} ({messageHttpCode})\nmessage: {message ?? string.Empty}");
			}

			PrintMessage(MessageType.Info, true, string.Format(REQUEST_RESPONSE_FORMAT, url, responseMessage, httpCode));
		}

		private void LogServerRequest(string url, Dictionary<string, string> headers, byte[] data, bool logSendData)
		{
			StringBuilder builder = new StringBuilder();
			// When logSendData is false the builder stays empty, so "post data:" is followed by
			// nothing.
			if (logSendData)
			{
				builder.Append(REQUEST_HEADER_TITLE);
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> entry in headers)
						builder.AppendFormat(REQUEST_HEADER_FORMAT, entry.Key, entry.Value);
				}
				else
				{
					builder.Append(REQUEST_DATA_NONE);
				}

				builder.Append(REQUEST_DATA);
				if (data != null)
				{
					builder.AppendLine();
					// The body is decoded as UTF-8 for display, whatever its real encoding.
					builder.Append(Encoding.UTF8.GetString(data));
				}
				else
				{
					builder.Append(REQUEST_DATA_NONE);
				}
			}

			PrintMessage(MessageType.Info, true, string.Format(REQUEST_SEND_FORMAT, url, builder));
		}

		private void PrintMessage(MessageType type, bool printPreviosLogs, params object[] arguments)
		{
			string formattedMessage = CreateMessage(arguments);

			int mask = IsVerbose() ? MESSAGE_VERBOSE_TYPES : MESSAGE_SILENT_MODE;

			// A zero result means this type's bit is absent from the active mask, which sends the
			// message to ErrorLogger instead of the normal console delegates.
			bool withLogPreview = (mask & (int)type) == 0;

			if (withLogPreview)
			{
				if (_config.ErrorLogger != null)
				{
					if (Dispatcher.IsMainThread)
					{
						_config.ErrorLogger(formattedMessage, printPreviosLogs);
					}
					else
					{
						// Off the main thread the call is handed to Dispatcher.InvokeAsync; the
						// lambda captures the already formatted text.
						Dispatcher.InvokeAsync(() => _config.ErrorLogger(formattedMessage, printPreviosLogs));
					}
				}
			}
			else
			{
				DebugLog(type, formattedMessage);
			}
		}

		private static string CreateMessage(params object[] arguments)
		{
			StringBuilder builder = new StringBuilder();

			// The timestamp is taken when the message is built, not when a dispatched ErrorLogger
			// call runs.
			builder.AppendFormat(TIME_FORMAT, Time.SecondsSinceStartup);

			for (int i = 0, length = arguments.Length; i < length; ++i)
			{
				object obj = arguments[i];
				// Null arguments are skipped, and the rest are joined with no separator.
				if (obj != null)
				{
					builder.Append(obj);
				}
			}

			return builder.ToString();
		}

		private void DebugLog(MessageType type, string message)
		{
			// Types not named here fall through and are not logged.
			switch (type)
			{
				case MessageType.Verbose:
				case MessageType.Command:
				case MessageType.Info:
					_config.LogInfo?.Invoke(message);
					break;

				case MessageType.Warning:
					_config.LogWarning?.Invoke(message);
					break;

				case MessageType.Error:
				case MessageType.Assert:
				case MessageType.Exception:
					_config.LogError?.Invoke(message);
					break;
			}
		}

		private bool IsVerbose()
		{
			// With no delegate configured, verbose mode is off.
			return _config.IsVerboseMode != null && _config.IsVerboseMode();
		}
	}
}

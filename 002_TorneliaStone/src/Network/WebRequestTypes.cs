using System;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// HTTP verbs; the upper-case names are the same values under the spelling the game uses.
	/// </summary>
	public enum WebRequestMethod
	{
		Get,
		Post,
		Put,
		Delete,
		Head,
		GET = Get,
		POST = Post,
		PUT = Put,
		DELETE = Delete,
		HEAD = Head
	}

	/// <summary>
	/// Which HTTP stack sends a request: the runtime's own client, the engine's, or a factory
	/// method the game supplies.
	/// </summary>
	public enum WebRequestApi
	{
		DotNet,
		UnityWebRequest,
		Custom
	}

	/// <summary>
	/// Time limits of a request, in seconds. Dynamic timeouts lengthen the total limit by
	/// <see cref="DynamicExtraSeconds"/>.
	/// </summary>
	public class WebTimeout
	{
		public int ConnectSeconds = 15;
		public int TotalSeconds = 30;
		public int DynamicExtraSeconds = 30;

		public TimeSpan GetTotal(bool useDynamicTimeouts)
		{
			return TimeSpan.FromSeconds(TotalSeconds + (useDynamicTimeouts ? DynamicExtraSeconds : 0));
		}
	}

	/// <summary>
	/// Outcome of one HTTP exchange as reported to listeners: the status code (0 when no response
	/// came) and an error or status text (null on success).
	/// </summary>
	public class HTTPResponseInfo
	{
		public long Code { get; }
		public string Message { get; }

		/// <summary>
		/// When the response was recorded (UTC ticks), so the newest of several can be picked.
		/// </summary>
		public long Timestamp { get; }

		public HTTPResponseInfo(long code, string message)
		{
			Code = code;
			Message = message;
			Timestamp = DateTime.UtcNow.Ticks;
		}

		public long HTTPCode
		{
			get { return Code; }
		}

		public string Error
		{
			get { return Message; }
		}

		public bool IsSuccess
		{
			get { return Code >= 200 && Code < 300 && string.IsNullOrEmpty(Message); }
		}

		public bool IsError()
		{
			return !IsSuccess;
		}

		public override string ToString()
		{
			return "http " + Code + (Message == null ? string.Empty : ": " + Message);
		}
	}
}

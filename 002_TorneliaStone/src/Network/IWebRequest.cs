using System;
using System.Collections.Generic;
using Tornelia.Stone.Threading;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// One HTTP request. <see cref="Send"/> starts it and returns a future that finishes when the
	/// response (or the failure) is in; the result members are meaningful once IsDone is true.
	/// </summary>
	public interface IWebRequest : IDisposable
	{
		string Uri { get; }
		WebRequestMethod Method { get; }
		bool IsDone { get; }
		bool HasFailed { get; }
		string Error { get; }
		long ResponseCode { get; }
		float Progress { get; }
		Dictionary<string, string> RequestHeaders { get; }
		StoneWWWForm Form { get; }

		void SetRequestHeader(string name, string value);
		string GetRequestHeader(string name);
		string GetResponseHeader(string name);

		IFuture<IWebRequest> Send();

		byte[] GetDownloadedData();
		string GetDownloadedText();
	}
}

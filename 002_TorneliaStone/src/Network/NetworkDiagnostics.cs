using System;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Stone.Network
{
	public enum NetworkProblemType
	{
		Unknown,
		Http,
		ResolvingCdnDomain,
		ResolvingWorkerDomain,
		StaticDataAddressResolveFailed,
		StaticDataTimeout,
		StaticDataConnectionFailed
	}

	/// <summary>
	/// What was known about one failed request when it was recorded.
	/// </summary>
	public class RequestSnapshot
	{
		public DateTime TimeUtc = DateTime.UtcNow;
		public string TargetUri;
		public bool IsCritical;
		public int RetryCount;
		public NetworkProblemType ProblemType;
		public string ProblemDescription;
		public readonly List<KeyValuePair<string, string>> AuxiliaryInfo = new List<KeyValuePair<string, string>>();

		public void AddAuxiliaryInfo(string name, string value)
		{
			AuxiliaryInfo.Add(new KeyValuePair<string, string>(name, value));
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"{TimeUtc:u} {ProblemType}{(IsCritical ? " (critical)" : string.Empty)} retries: {RetryCount}");
			sb.AppendLine("uri: " + TargetUri);
			sb.AppendLine("problem: " + ProblemDescription);
			foreach (var info in AuxiliaryInfo)
				sb.AppendLine(info.Key + ": " + info.Value);
			return sb.ToString();
		}
	}

	/// <summary>
	/// The state of the connection as last checked, with the id of the session it belongs to.
	/// </summary>
	public class NetworkSnapshot
	{
		public string SessionID;
		public DateTime TimeUtc = DateTime.UtcNow;
		public bool IsConnected;
		public string Description;
	}

	/// <summary>
	/// Records snapshots of failed requests while <see cref="Enabled"/> is set; the game may put
	/// its own subclass in <see cref="Instance"/>.
	/// </summary>
	public class NetworkDiagnostics
	{
		public static NetworkDiagnostics Instance { get; set; } = new NetworkDiagnostics();

		/// <summary>
		/// Raised on the thread of <see cref="InvokeOnRemoteDataProviderError"/>.
		/// </summary>
		public event Action OnRemoteDataProviderError;

		public bool Enabled { get; set; }

		public RequestSnapshot LastRequestDiagnostics { get; private set; }

		/// <summary>
		/// The last basic check of the connection; null until one was made.
		/// </summary>
		public NetworkSnapshot NetworkSnapshot { get; protected set; }

		public virtual bool ShouldPerformSnapshots()
		{
			return Enabled;
		}

		/// <summary>
		/// Lets fill describe the problem, then keeps the snapshot as the last one and logs it.
		/// </summary>
		public virtual void PerformRequestSnapshot(Action<RequestSnapshot> fill)
		{
			var snapshot = new RequestSnapshot();
			fill?.Invoke(snapshot);
			LastRequestDiagnostics = snapshot;
			GLog.Info("Network request snapshot:\n", snapshot);
		}

		public void InvokeOnRemoteDataProviderError()
		{
			OnRemoteDataProviderError?.Invoke();
		}
	}
}

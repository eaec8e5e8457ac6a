using System;
using System.Net.NetworkInformation;
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// The game's network diagnostics: request snapshots (kept by the framework's diagnostics) and a
	/// basic check of the device's connection, both kept as text for the support and bug report
	/// screens.
	/// </summary>
	public class QLNetworkDiagnostics : NetworkDiagnostics
	{
		private static QLNetworkDiagnostics _instance;

		public static new QLNetworkDiagnostics Instance
		{
			get
			{
				if (_instance == null)
				{
					Initialize();
				}
				return _instance;
			}
		}

		/// <summary>Installs the game's diagnostics as the framework's, with snapshots on.</summary>
		public static void Initialize()
		{
			if (_instance != null)
			{
				return;
			}
			_instance = new QLNetworkDiagnostics { Enabled = true };
			NetworkDiagnostics.Instance = _instance;
		}

		public string LastBasicDiagnostics { get; private set; }

		public new string LastRequestDiagnostics
		{
			get
			{
				var snapshot = base.LastRequestDiagnostics;
				return snapshot != null ? snapshot.ToString() : null;
			}
		}

		/// <summary>
		/// Checks whether the device has a network connection, keeps the result, then calls
		/// onFinished. Without force a check is made only while snapshots are enabled.
		/// </summary>
		public void PerformBasicSnapshot(Action onFinished, bool force = false)
		{
			if (force || ShouldPerformSnapshots())
			{
				bool connected;
				try
				{
					connected = NetworkInterface.GetIsNetworkAvailable();
				}
				catch (NetworkInformationException)
				{
					connected = false;
				}
				NetworkSnapshot = new NetworkSnapshot
				{
					SessionID = Guid.NewGuid().ToString("N"),
					IsConnected = connected,
					Description = connected ? "network available" : "no network"
				};
				LastBasicDiagnostics = string.Format("[{0:u}] session {1}: {2}", NetworkSnapshot.TimeUtc, NetworkSnapshot.SessionID, NetworkSnapshot.Description);
			}
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}

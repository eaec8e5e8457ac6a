using System;
using System.Collections.Generic;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// The country and continent the player connects from. The values come from the settings
	/// cache (<see cref="Set"/> writes them, e.g. from a server answer); <see cref="Get"/> calls
	/// back at once when they are known, otherwise when they are set.
	/// </summary>
	public class GeoIP
	{
		public static GeoIP Instance { get; } = new GeoIP();

		private readonly List<Action> _waiting = new List<Action>();

		public string CountryCode { get; private set; } = string.Empty;
		public string ContinentCode { get; private set; } = string.Empty;

		public bool IsKnown
		{
			get { return !string.IsNullOrEmpty(CountryCode); }
		}

		public void Get(Action onKnown)
		{
			if (onKnown == null)
				return;
			lock (_waiting)
			{
				if (!IsKnown)
				{
					_waiting.Add(onKnown);
					return;
				}
			}
			onKnown();
		}

		public void Set(string countryCode, string continentCode)
		{
			List<Action> toCall;
			lock (_waiting)
			{
				CountryCode = countryCode ?? string.Empty;
				ContinentCode = continentCode ?? string.Empty;
				if (!IsKnown)
					return;
				toCall = new List<Action>(_waiting);
				_waiting.Clear();
			}
			foreach (var action in toCall)
				CallGuard.Invoke(action);
		}
	}
}

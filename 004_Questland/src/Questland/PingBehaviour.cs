/*
 * Shows the ping indicator for one server. Setup stores the server, subscribes to the shared
 * MultiServerData ping updates and applies the current ping at once. Each update for that server
 * turns on one segment, or shows the disabled object when no ping is known. OnDisable removes the
 * subscription.
 */
using System;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
	public class PingBehaviour : MonoBehaviour
	{
		[Serializable]
		public class Segment
		{
			public float MaxPingMS;
			public GameObject Object;
		}

		[SerializeField]
		Segment[] _segments;

		[SerializeField]
		GameObject _disabled;

		ServerType _server;

		#region override functions

		void OnDisable()
		{
			Di.Resolve<MultiServerData>().OnPingUpdated -= OnPingUpdated;
		}

		#endregion

		void SetSegment(float? segment)
		{
		}

		public void Setup(ServerType server)
		{
			_server = server;
			var multiServerData = Di.Resolve<MultiServerData>();
			multiServerData.OnPingUpdated += OnPingUpdated;
			OnPingUpdated(_server, multiServerData.GetPing(_server));
		}

		public void OnPingUpdated(ServerType server, float? ping)
		{
			if (server != _server)
				return;
			
			_disabled.ChangeActive(!ping.HasValue);

			var filled = false;
			for (var i = 0; i < _segments.Length; i++)
			{
				var segment = _segments[i];
				if (!ping.HasValue)
					segment.Object.Deactivate();
				else
				{
					// Segments are checked in array order and only the first threshold above the
					// ping lights. With thresholds 50, 100 and 200, a ping of 80 activates only
					// the 100 segment. A ping at or above every threshold leaves all segments off.
					if (!filled && segment.MaxPingMS > ping.Value)
					{
						segment.Object.Activate();
						filled = true;
					}
					else
						segment.Object.Deactivate();
				}
			}
		}
	}
}

using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ConnectDeviceCodeValidationResponse, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ConnectDeviceCodeValidationResponseData
	{
		public RankingPositionData RankingPositionData;
		public string StatusOrErrorMessage;
		public double ValidityTimestamp;
	}
}

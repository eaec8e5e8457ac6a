using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of GameHint, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class GameHintData
	{
		public string Text;
	}
}

using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of MixedGraphics, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class MixedGraphicsData
	{
		public int GraphicsID;
		public string Name;
	}
}

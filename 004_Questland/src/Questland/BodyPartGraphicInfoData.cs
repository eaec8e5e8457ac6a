using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of its parser, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BodyPartGraphicInfoData
	{
		public int Id;
		public string Name;
	}
}

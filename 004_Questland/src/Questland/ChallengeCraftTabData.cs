using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ChallengeCraftTab, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ChallengeCraftTabData
	{
		public int GraphicID;
		public int ID;
		public string Name;
		public int SortID;
	}
}

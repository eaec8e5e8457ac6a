using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Qmark, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class QmarkData
	{
		public string Description;
		public string Name;
		public QmarkType Type;
	}
}

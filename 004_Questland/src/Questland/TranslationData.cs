using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Translation, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class TranslationData
	{
		public Dictionary<string,string> Translations = new Dictionary<string,string>();
	}
}

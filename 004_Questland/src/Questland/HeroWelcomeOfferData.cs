using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of HeroWelcomeOffer, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class HeroWelcomeOfferData
	{
		public List<int> SpecialOfferGroup = new List<int>();
	}
}

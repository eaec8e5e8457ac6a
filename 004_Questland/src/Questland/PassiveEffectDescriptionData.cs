using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of PassiveEffectDescription, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class PassiveEffectDescriptionData
	{
		public string Description;
		public int DictContainer;
		public PassiveEffectType Effect;
		public PassiveEffectType EffectType;
		public string Format;
		public uint ID;
		public string Name;
		public PassiveTriggerType TriggerType;
	}
}

using System;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The passive skill of an item template: what it does, when it triggers, its chance, duration
	/// and value, as ItemTemplateParser reads it from the template's list.
	/// </summary>
	[Serializable]
	public class PassiveSkillData
	{
		public string Name;
		public string Description;
		public PassiveEffectType EffectType;
		public PassiveTriggerType TriggerType;
		public int ChancePct;
		public int Duration;
		public int Value;
	}
}

using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	/// <summary>
	/// One row of the static guild academy table (/data/static_guild_academy/ID): the bonus a guild
	/// gets at a level of an attribute, what that level asks of the guild, and the tributes the
	/// members pay to reach it.
	/// </summary>
	public class GuildAcademyBonus : InfoEntityData
	{
		/// <summary>Another attribute the guild must have raised to a level first.</summary>
		public class RequiredAttribute
		{
			public string Attribute;
			public int RequiredLevel;
		}

		public GuildAcademyBonus(InterEntity entity)
			: base(entity)
		{
		}

		/// <summary>The attribute key: "damage", "defence", "hp", "magic", "dodge" or "crit".</summary>
		public string Attribute => InterEntity.Value<string>(Entity, false, "attribute");

		public int Level => InterEntity.Value<int>(Entity, false, "level");

		/// <summary>The bonus in percent.</summary>
		public int Value => InterEntity.Value<int>(Entity, false, "value");

		public int RequiredGuildLevel => InterEntity.Value<int>(Entity, false, "req_guild_level");

		/// <summary>"req_attribute" holds a pair [attribute, level]; null when the row has none.</summary>
		public RequiredAttribute GetRequiredGuildAttribute()
		{
			var requirement = new InterEntity(Entity, false, "req_attribute");
			if (!requirement.IsValid)
			{
				return null;
			}

			string attribute = InterEntity.Value<string>(requirement, false, 0);
			if (string.IsNullOrEmpty(attribute))
			{
				return null;
			}

			return new RequiredAttribute
			{
				Attribute = attribute,
				RequiredLevel = InterEntity.Value<int>(requirement, false, 1)
			};
		}

		/// <summary>The tributes of this level: gold first, then the items.</summary>
		public List<Tribute.TributeInfo> GetTributeInfo()
		{
			return new Tribute(new InterEntity(Entity, false, "tribute")).Get();
		}

		public void SendTributeRequest(int number, DataRoot.NetworkActionDelegate onFinish)
		{
			Guild.SendTribute(Attribute, number, onFinish);
		}
	}
}

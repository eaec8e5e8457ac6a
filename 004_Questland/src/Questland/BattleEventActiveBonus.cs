/*
 * Exposes one active battle-event bonus from its server entry: the attribute string is mapped to a
 * bonus type through ServerDictionary and the value is read as an int. GetBonusValueString hands
 * both to EventBonusTypeHelper for display, and the row is kept as passed in.
 */
using System;
using Tornelia.Stone.Utils;
using static Questland.BattleEvent;
namespace Questland
{
	public class BattleEventActiveBonus : InfoEntityData {
		private const string TAG_ATTRIBUTE = "attribute";
		private const string TAG_VALUE = "value";

		private readonly int _row;

		public BattleEventActiveBonus(DataEntity.InterEntity entity, int row) : base(entity)
		{
			_row = row;
		}


		public EventBonusType Attribute
		{
			get
			{
				return ServerDictionary.BonusType(Entity.Value<string>(false, TAG_ATTRIBUTE));
			}
		}

		public int Value
		{
			get
			{
				return Entity.Value<int>(false, TAG_VALUE);
			}
		}

		public int Row
		{
			get
			{
				return _row;
			}
		}

		public string GetBonusValueString()
		{
			return EventBonusTypeHelper.FormatBonusString(Attribute, Value);
		}
	}
}

/*
 * Wraps one guild shop log entry, reading hero ID, action, label, price and timestamp from an
 * entity each time a property is read.
 */
using System;

namespace Questland {
	public class GuildShopSingleLog : InfoEntityData {
		/// <summary>
		/// These tags are positional indices rather than key names, so the entry's fields are read
		/// by their order within the entity.
		/// </summary>
		private const int TAG_COMPONENT_HERO_ID = 0;
		private const int TAG_COMPONENT_ACTION = 1;
		private const int TAG_COMPONENT_LABEL = 2;
		private const int TAG_COMPONENT_PRICE = 3;
		private const int TAG_COMPONENT_TIMESTAMP = 4;

		public GuildShopSingleLog( DataEntity.InterEntity entity ) : base( entity ) {
		}

		public int HeroID {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_COMPONENT_HERO_ID ); }
		}

		public string Action {
			get { return DataEntity.InterEntity.Value<string>( Entity, false, TAG_COMPONENT_ACTION ); }
		}

		public string Label {
			get { return DataEntity.InterEntity.Value<string>( Entity, false, TAG_COMPONENT_LABEL ); }
		}

		public int Price {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_COMPONENT_PRICE ); }
		}

		public double Timestamp {
			get { return DataEntity.InterEntity.Value<double>( Entity, false, TAG_COMPONENT_TIMESTAMP ); }
		}
	}
}

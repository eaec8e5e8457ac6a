/*
 * Wraps one guild member's stats entity with the member's hero id. It resolves the hero avatar
 * lazily and builds a stat list from the child entities, with optional filtering by category.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class GuildMemberStats : InfoEntityData
	{
		public GuildMemberStats(InterEntity entity, int heroId) : base(entity)
		{
			_heroId = heroId;
		}

		readonly int _heroId;
		private HeroAvatar _heroAvatar;

		public HeroAvatar Hero
		{
			get
			{
				// A failed lookup leaves the field null, so the lookup and warning repeat on every
				// access.
				var heroAvatar = _heroAvatar ?? (_heroAvatar = HeroAvatars.Get(_heroId));
				if (heroAvatar == null)
					GLog.Warning("Couldn't find hero by _heroId", "Was searching for hero id: " + _heroId);
				return heroAvatar;
			}
		}

		public List<GuildMemberStat> Stats
		{
			get
			{
				// The list is rebuilt from the child entities on every access.
				var stats = new InterEntity(Entity).GetMyChildren(entity => new GuildMemberStat(entity));
				if(stats == null)
					GLog.Warning("Can't get stats the list is null");
				return stats;
			}
		}

		public List<GuildMemberStat> GetStatOfType(GuildMemberStatType type)
		{
			var stats = Stats;
			if (stats == null)
				return null;
			// Iterates backwards so RemoveAt does not shift elements that have not been checked
			// yet.
			for (int i = stats.Count - 1; i >= 0; i--)
			{
				if(stats[i].StatType != type)
					stats.RemoveAt(i);
			}
			return stats;
		}
	}
}

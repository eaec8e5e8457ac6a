/*
 * Mirrors GuildShopComponents for the hero's own guild shop component data, and also keeps a
 * running total of uses. Its data policy schedules BuildCache directly, two frames after the node
 * is created or updated. Unlike the guild version, it raises no event when that happens. The total
 * and the ID dictionary are always rebuilt together.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class GuildShopHeroComponent : InfoEntityData
	{
		private const int TAG_COMPONENT_ID = 0;
		private const int TAG_COMPONENT_DAILY_USES = 1;
		private const int TAG_COMPONENT_USES = 2;

		public GuildShopHeroComponent(InterEntity entity) : base(entity)
		{
		}

		public uint ID => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_ID);
		public uint Uses => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_USES);
		public uint DailyUses => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_DAILY_USES);
	}

	public class GuildShopHeroComponents
	{
		private const string GUILD_SHOPS_HERO_COMPONENTS_KEY = "hero_guildshop_components";
		private Dictionary<long, GuildShopHeroComponent> _cachedComps;

		private readonly InterEntity _componentsListEntity;

		/// <summary>
		/// Sum of DailyUses plus Uses over all components, recomputed on each BuildCache. For
		/// example, components with (2, 1) and (0, 3) give 6.
		/// </summary>
		private uint _dailyUsedSum;

		public GuildShopHeroComponents()
		{
			IDataRoot root = Di.Resolve<IDataRoot>();
			root.Policies.Add(DataRoot.CreatePolicyPath(GUILD_SHOPS_HERO_COMPONENTS_KEY, true), new Policy(
				new Policy.ExecuteOnCreate(() =>
				{
					GameMaster.Jobs.AddJob(
						Job.CreateDelayedFrames(2, BuildCache, this));
				}),
				new Policy.ExecuteOnUpdate(() =>
				{
					GameMaster.Jobs.AddJob(
						Job.CreateDelayedFrames(2, BuildCache, this));
				})));
			_componentsListEntity = new InterEntity(false, DataRoot.TagData, GUILD_SHOPS_HERO_COMPONENTS_KEY);
		}

		/// <summary>
		/// Unlike Get and GetAll, this skips the validity check. If a cache exists, it returns the
		/// last computed sum even when the node has since gone invalid.
		/// </summary>
		public uint GetDailyUsedSum()
		{
			CheckAndRebuildCache();
			return _dailyUsedSum;
		}

		public GuildShopHeroComponent Get(long id)
		{
			if (!_componentsListEntity.IsValid)
			{
				_cachedComps = null;
				return null;
			}
			CheckAndRebuildCache();
			
			GuildShopHeroComponent component;
			_cachedComps.TryGetValue(id, out component);
			return component;
		}

		public List<GuildShopHeroComponent> GetAll()
		{
			if (!_componentsListEntity.IsValid)
			{
				_cachedComps = null;
				return new List<GuildShopHeroComponent>();
			}
			CheckAndRebuildCache();

			return new List<GuildShopHeroComponent>(_cachedComps.Values);
		}

		private void CheckAndRebuildCache()
		{
			if (_cachedComps == null)
			{
				BuildCache();

			}
		}

		private void BuildCache()
		{
			if (_cachedComps == null)
			{
				_cachedComps = new Dictionary<long, GuildShopHeroComponent>();
			}
			else
			{
				_cachedComps.Clear();
			}

			List<GuildShopHeroComponent> comps =
				InterEntity.GetChildren(_componentsListEntity, entity => new GuildShopHeroComponent(entity));
			// Reset before the loop so that a rebuild counts each component once instead of adding
			// to the previous total.
			_dailyUsedSum = 0;
			foreach (GuildShopHeroComponent guildShopComponent in comps)
			{
				_dailyUsedSum += guildShopComponent.DailyUses + guildShopComponent.Uses;
				_cachedComps[guildShopComponent.ID] = guildShopComponent;
			}
		}
	}
}

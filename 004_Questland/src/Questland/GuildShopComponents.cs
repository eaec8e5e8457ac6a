/*
 * GuildShopComponent reads its id, daily uses and uses from child indices 0, 1 and 2 of its
 * entity. GuildShopComponents keeps these in a dictionary keyed by ID and builds it on first read.
 * A data policy rebuilds it two frames after the guild components node is created or updated and
 * then raises GuildShopUpdated. A read while the node is invalid drops the cache, so the next
 * valid read builds it again.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class GuildShopComponent : InfoEntityData
	{
		private const int TAG_COMPONENT_ID = 0;
		private const int TAG_COMPONENT_DAILY_USES = 1;
		private const int TAG_COMPONENT_USES = 2;

		public GuildShopComponent(InterEntity entity) : base(entity)
		{
		}

		public uint ID => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_ID);
		public uint Uses => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_USES);
		public uint DailyUses => InterEntity.Value<uint>(Entity, false, TAG_COMPONENT_DAILY_USES);
	}

	public class GuildShopComponents
	{
		private const string GUILD_SHOPS_COMPONENTS_KEY = "guild_guildshop_components";
		/// <summary>
		/// Null means not yet built, or dropped because the node was invalid.
		/// </summary>
		private Dictionary<long, GuildShopComponent> _cachedComps;

		private readonly InterEntity _componentsListEntity;

		public GuildShopComponents()
		{
			IDataRoot root = Di.Resolve<IDataRoot>();
			root.Policies.Add(DataRoot.CreatePolicyPath(GUILD_SHOPS_COMPONENTS_KEY, true), new Policy(
				new Policy.ExecuteOnCreate(() =>
				{
					// The rebuild runs as a job two frames later, not inside the policy callback
					// itself.
					GameMaster.Jobs.AddJob(
						Job.CreateDelayedFrames(2, RefreshGuildShopComponents, this));
				}),
				new Policy.ExecuteOnUpdate(() =>
				{
					GameMaster.Jobs.AddJob(
						Job.CreateDelayedFrames(2, RefreshGuildShopComponents, this));
				})));
			_componentsListEntity = new InterEntity(false, DataRoot.TagData, GUILD_SHOPS_COMPONENTS_KEY);
		}
		
		private void RefreshGuildShopComponents()
		{
			BuildCache();
			GameMaster.Events.Rise(GameEventType.GuildShopUpdated);
		}

		/// <summary>
		/// Returns null both when the node is invalid and when no component has this id.
		/// </summary>
		public GuildShopComponent Get(long id)
		{
			if (!_componentsListEntity.IsValid)
			{
				_cachedComps = null;
				return null;
			}
			CheckAndRebuildCache();
			
			GuildShopComponent component;
			_cachedComps.TryGetValue(id, out component);
			return component;
		}

		public List<GuildShopComponent> GetAll()
		{
			if (!_componentsListEntity.IsValid)
			{
				_cachedComps = null;
				return new List<GuildShopComponent>();
			}
			CheckAndRebuildCache();

			// Copies the values so callers cannot change the cache's contents.
			return new List<GuildShopComponent>(_cachedComps.Values);
		}

		private void CheckAndRebuildCache()
		{
			if (_cachedComps == null)
			{
				BuildCache();

			}
		}

		/// <summary>
		/// Reuses the existing dictionary when there is one. If two children share an ID, the later
		/// one overwrites the earlier.
		/// </summary>
		private void BuildCache()
		{
			if (_cachedComps == null)
			{
				_cachedComps = new Dictionary<long, GuildShopComponent>();
			}
			else
			{
				_cachedComps.Clear();
			}

			List<GuildShopComponent> comps =
				InterEntity.GetChildren(_componentsListEntity, entity => new GuildShopComponent(entity));
			foreach (GuildShopComponent guildShopComponent in comps)
			{
				_cachedComps[guildShopComponent.ID] = guildShopComponent;
			}
		}
	}
}

/*
 * Holds the hero's progress records for all mini events, read from the data path
 * data/hero_minievents. The constructor registers a data root policy that rebuilds both caches
 * when that path is created or updated, replacing every HeroMiniEvent instance so their cached
 * lists and notification state start fresh. Get and GetAll return null or an empty list while the
 * entity is invalid, and otherwise build the caches on first need.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;

namespace Questland
{
	public class HeroMiniEvents
	{
		private const string HERO_MINI_EVENTS = "hero_minievents";

		private List<HeroMiniEvent> _cachedHeroMiniEvents;
		private Dictionary<int, HeroMiniEvent> _cachedIdToHeroMiniEvents;

		private readonly InterEntity _heroMiniEventsListEntity;

		public HeroMiniEvents()
		{
			IDataRoot root = Di.Resolve<IDataRoot>();
			root.Policies.Add(DataRoot.CreatePolicyPath(HERO_MINI_EVENTS),
				new Policy(
					new Policy.ExecuteOnCreate(BuildCache),
					new Policy.ExecuteOnUpdate(BuildCache)
				)
			);

			_heroMiniEventsListEntity = new InterEntity(false, "data", HERO_MINI_EVENTS);
		}

		public HeroMiniEvent Get(int id)
		{
			if(!_heroMiniEventsListEntity.IsValid)
			{
				return null;
			}

			CheckAndRebuildCache();
			HeroMiniEvent heroMiniEvent;
			_cachedIdToHeroMiniEvents.TryGetValue(id, out heroMiniEvent);
			return heroMiniEvent;
		}


		public List<HeroMiniEvent> GetAll()
		{
			if(!_heroMiniEventsListEntity.IsValid)
			{
				// Only the list is cleared; CheckAndRebuildCache checks both caches, so the next
				// valid read rebuilds.
				_cachedHeroMiniEvents = null;
				return new List<HeroMiniEvent>();
			}

			CheckAndRebuildCache();
			// Returns the cached list itself, so callers share it with this container.
			return _cachedHeroMiniEvents;
		}

		private void CheckAndRebuildCache()
		{
			if(_cachedHeroMiniEvents == null || _cachedIdToHeroMiniEvents == null)
			{
				BuildCache();	
			}
		}

		private void BuildCache()
		{
			_cachedHeroMiniEvents = InterEntity.GetChildren(_heroMiniEventsListEntity, entity => new HeroMiniEvent(entity));
			_cachedIdToHeroMiniEvents = new Dictionary<int, HeroMiniEvent>();
			for(int i=0; i<_cachedHeroMiniEvents.Count; i++)
			{
				// Event IDs must be unique: Dictionary.Add throws on a duplicate key.
				_cachedIdToHeroMiniEvents.Add(_cachedHeroMiniEvents[i].ID, _cachedHeroMiniEvents[i]);
			}
		}

		public bool HasPointsChanged()
		{
			List<HeroMiniEvent> heroMiniEvents = GetAll();
			if(heroMiniEvents == null)
			{
				return false;
			}
			return heroMiniEvents.Any(x => x.HasPointsChanged());
		}

		public void MarkProgressNotificationShown()
		{
			List<HeroMiniEvent> heroMiniEvents = GetAll();
			if(heroMiniEvents == null)
			{
				return;
			}
			foreach(var heroMiniEvent in heroMiniEvents)
			{
				heroMiniEvent.MarkProgressNotificationShown();
			}
		}
	}
}

/*
 * Wraps one Zenject DiContainer in static methods. Initialize creates the container, binds each
 * service as a single instance, and then resolves most of them so they are constructed at once.
 * Inject, Resolve and TryResolve then work against that container, each inside a profiler scope.
 * Initialize must run before any of them, because they use _container without a null check, and
 * calling it again replaces the container with new instances.
 */
namespace Questland
{
	using Tornelia.Stone;
	using Zenject;

	public static class Di
	{
		static DiContainer _container;

		public static void Initialize()
		{
			_container = new DiContainer();
			_container.Bind<IDataRoot>().To<DataRoot>().AsSingle();
			_container.Bind<Chat>().AsSingle();
			_container.Bind<HeroAvatars>().AsSingle();
			_container.Bind<Guilds>().AsSingle();
			_container.Bind<IMyHeroInfo>().To<Guilds>().AsSingle();
			_container.Bind<BattleEvent>().AsSingle();
			_container.Bind<TierRankings>().AsSingle();
			_container.Bind<GuildRankings>().AsSingle();
			_container.Bind<TiersRewards>().AsSingle();
			_container.Bind<ItemsIndex>().AsSingle();
			_container.Bind<ServerCommands>().AsSingle();
			_container.Bind<GuildTreasures>().AsSingle();
			_container.Bind<GuildAcademyBonuses>().AsSingle();
			_container.Bind<PerksList>().AsSingle();
			_container.Bind<ShareableItem>().AsSingle();
			_container.Bind<GuildMemberStatistics>().AsSingle();
			_container.Bind<GuildBattleEventRewards>().AsSingle();
			_container.Bind<HeroPremiumShopComponents>().AsSingle();
			_container.Bind<GuildGlobalRanking>().AsSingle();
			_container.Bind<MailDeletedUnread>().AsSingle();
			_container.Bind<HeroProfileMulitpliers>().AsSingle();
			_container.Bind<MiniEventRankings>().AsSingle();
			_container.Bind<HeroAchievements>().AsSingle();
			_container.Bind<ProposedNicks>().AsSingle();
			_container.Bind<TalentLevels>().AsSingle();

			// Resolving builds the objects now. DataRoot's constructor, for example, sets
			// InterEntity.DataRoot and subscribes to the Log events. MiniEventRankings and
			// TalentLevels are bound but not resolved here, so they are built on their first
			// request.
			_container.Resolve<IDataRoot>();
			_container.Resolve<Chat>();
			_container.Resolve<HeroAvatars>();
			_container.Resolve<Guilds>();
			_container.Resolve<BattleEvent>();
			_container.Resolve<GuildRankings>();
			_container.Resolve<TierRankings>();
			_container.Resolve<TiersRewards>();
			_container.Resolve<ItemsIndex>();
			_container.Resolve<ServerCommands>();
			_container.Resolve<GuildTreasures>();
			_container.Resolve<GuildAcademyBonuses>();
			_container.Resolve<PerksList>();
			_container.Resolve<ShareableItem>();
			_container.Resolve<GuildMemberStatistics>();
			_container.Resolve<GuildBattleEventRewards>();
			_container.Resolve<HeroPremiumShopComponents>();
			_container.Resolve<GuildGlobalRanking>();
			_container.Resolve<MailDeletedUnread>();
			_container.Resolve<HeroProfileMulitpliers>();
			_container.Resolve<HeroAchievements>();
			_container.Resolve<ProposedNicks>();
		}

		public static void Inject(object obj)
		{
			// The using block disposes the profiler when Inject returns or throws.
			using (ProfilerFactory.GetAndStartProfiler("di.inject", true))
			{
				_container.Inject(obj);
			}
		}

		public static T Resolve<T>()
		{
			using (ProfilerFactory.GetAndStartProfiler("di.resolve", true))
			{
				return _container.Resolve<T>();
			}
		}

		/// <summary>
		/// If value is already non-null, it returns true without touching the container, so a field
		/// passed by ref is resolved only once. Otherwise Zenject's TryResolve gives null when
		/// there is no binding, and the method returns false.
		/// </summary>
		public static bool TryResolve<T>(ref T value) where T : class
		{
			if (value != null)
			{
				return true;
			}

			using (ProfilerFactory.GetAndStartProfiler("di.tryresolve", true))
			{
				value = _container.TryResolve<T>();
				return value != null;
			}
		}
	}
}

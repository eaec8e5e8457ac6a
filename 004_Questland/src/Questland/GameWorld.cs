/*
 * Holds the client's game model and several helpers around it. GameWorld gathers one instance of
 * each feature model. HeroAvatar and HeroInfo read hero fields from InterEntity data by position
 * or key, and HeroAvatars batches avatar downloads across frames, using a static session counter
 * so that a data reset makes pending callbacks stale. MixedGraphics parses and compares version
 * suffixes in graphics names. ServerRegions backs up and restores the settings file for each
 * region before resetting network state, and the last two classes store static data and its
 * settings.
 */
using DataEntity;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Time = Tornelia.Stone.Utils.Time;

namespace Questland {
	/// <summary>
	/// Most members are created with new when the world is constructed. HeroProfileMulitpliers,
	/// StaticData's IDataRoot and BattleEvent come from Di.Resolve, so those bindings must exist
	/// before a GameWorld is built. The readonly fields keep each reference fixed while its
	/// contents change.
	/// </summary>
	public class GameWorld {
		public readonly GameConfig Config = new GameConfig();

		public readonly ExtractRecipes ExtractRecipes = new ExtractRecipes();

		public readonly Event EventNew = new Event();

		public readonly GameTimers Timers = new GameTimers();

		public readonly Hero Hero = new Hero();

		public readonly InfoNewses InfoNewses = new InfoNewses();

		public readonly PvpLeagueBattlesHistory PvpLeagueBattleHistory = new PvpLeagueBattlesHistory();

		public readonly PvpRewards PvpRewards = new PvpRewards();

		public readonly PvpLeagues Leagues = new PvpLeagues();

		public readonly PvpMaintenance PvpMaintenance = new PvpMaintenance();

		public readonly PvpWinstreak Winstreak = new PvpWinstreak();

		public readonly JourneyMissions JourneyMissions = new JourneyMissions();

		public readonly JourneyShips JourneyShips = new JourneyShips();

		public readonly AppReview AppReview = new AppReview();

		public readonly PetSkills AbilitiySkills = new PetSkills();

		public readonly DailyPoints DailyPoints = new DailyPoints();

		public readonly Shops Shops = new Shops();

		/// <summary>
		/// Both location sets stay loaded; the BattleLocations property picks one on each read, so
		/// flipping GameplaySettings.TestDots switches what callers see without rebuilding either
		/// set.
		/// </summary>
		public readonly BattleLocations OldBattleLocations = new BattleLocations();

		public readonly BattleLocations NewBattleLocations = new BattleLocations();

		public readonly PvpLeaguePromotionInfo PvpLeaguePromotionInfo = new PvpLeaguePromotionInfo();

		/// <summary>
		/// The two stage sets differ only in the constructor flag passed.
		/// </summary>
		public readonly BattleStages FakeBattleStages = new BattleStages(false);

		public readonly BattleStages FakeBattleStagesNew = new BattleStages(true);

		public readonly NPCs NPCs = new NPCs();

		public readonly MergeRecipes MergeRecipes = new MergeRecipes();

		public readonly ChestShop ChestShop = new ChestShop();

		public readonly Bank Bank = new Bank();

		public readonly BarberShop BarberShop = new BarberShop();

		public readonly BarberShop FemaleBarberShop = new BarberShop();

		public readonly DailyBonus DailyBonus = new DailyBonus();

		public readonly Spins Spins = new Spins();

		public readonly SpinPreview EventSpinPreview = new SpinPreview();

		public readonly Qmarks Qmarks = new Qmarks();

		public readonly Items Items = new Items();

		public readonly Rankings Rankings = new Rankings();

		public readonly SecretCodes SecretCodes = new SecretCodes();

		public readonly ChestContainers ChestsContents = new ChestContainers();

		public readonly MailBox MailBox = new MailBox();

		public readonly FeaturesUnlock FeaturesUnlock = new FeaturesUnlock();

		public readonly MonthlyCard MonthlyCard = new MonthlyCard();

		public readonly LocationDialogues LocationDialogues = new LocationDialogues();

		public readonly GameHints GameHints = new GameHints();

		public readonly PremiumStore PremiumStore = new PremiumStore();

		public readonly Tavern Tavern = new Tavern();

		public readonly PlayerHeroes PlayerHeroes = new PlayerHeroes();

		public readonly CustomGraphics CustomGraphics = new CustomGraphics();

		public readonly HeroProfiles HeroProfiles = new HeroProfiles();

		public readonly HeroProfileItems HeroProfileItems = new HeroProfileItems();

		public readonly HeroProfileMulitpliers HeroProfileMulitpliers = Di.Resolve<HeroProfileMulitpliers>();

		public readonly ItemTemplates ItemTemplates = new ItemTemplates();

		/// <summary>
		/// Gets a new NetworkCdnResolver, which decides when the content host counts as resolved
		/// and sets up resources with the chosen CDN.
		/// </summary>
		public readonly GameStaticData StaticData = new GameStaticData(Di.Resolve<IDataRoot>(), new NetworkCdnResolver());

		public readonly BarterShops BarterShops = new BarterShops();

		public readonly BarterShopComponents BarterShopComponents = new BarterShopComponents();

		public readonly GuildShops GuildShops = new GuildShops();

		public readonly GuildShopLogs GuildShopLogs = new GuildShopLogs();

		public readonly GuildShopComponents GuildShopComponents = new GuildShopComponents();

		public readonly GuildShopHeroComponents GuildShopHeroComponents = new GuildShopHeroComponents();

		public readonly Translation Translation = new Translation();

		public readonly ChallengeCrafts ChallengeCrafts = new ChallengeCrafts();

		public readonly SavedItemFilters ItemFilters = new SavedItemFilters();

		public readonly HeroWelcomeOffer HeroWelcomeOffer = new HeroWelcomeOffer();

		public readonly SocialBarContainer SocialBarContainer = new SocialBarContainer();

		public readonly BossChallengeBossInfo BossChallenge = new BossChallengeBossInfo();

		public readonly BossChallengeBarContainer BossChallengeBarDataContainer = new BossChallengeBarContainer();

		public readonly NewsCarouselContainer NewsCarousel = new NewsCarouselContainer();

		public readonly QuestsGroups QuestsGroups = new QuestsGroups();

		public readonly HeroQuestsGroups HeroQuestsGroups = new HeroQuestsGroups();

		public readonly QuestsNew QuestsNew = new QuestsNew();

		public readonly MobsOnStages MobsOnStages = new MobsOnStages();

		public readonly StaticBossesList StaticBossesList = new StaticBossesList();

		public readonly ChallengeBoss ChallengeBoss = new ChallengeBoss();

		public readonly NewsFeed NewsFeed = new NewsFeed();

		public readonly BattleBonusDescriptions BattleBonusDescriptions = new BattleBonusDescriptions();

		public readonly CollectionUpgrade CollectionUpgrade = new CollectionUpgrade();

		public readonly MiniEvents MiniEvents = new MiniEvents();

		public readonly HeroMiniEvents HeroMiniEvents = new HeroMiniEvents();

		public readonly WearableSets WearableSets = new WearableSets();

		public readonly BattleEvent BattleEvent = Di.Resolve<BattleEvent>();

		public readonly Subscriptions Subscriptions = new Subscriptions();

		/// <summary>
		/// Pass-through properties; they read the owning model again each time, so they never go
		/// stale.
		/// </summary>
		public Mission CurrentMission => JourneyMissions.CurrentMission;

		public Shop ItemsShop => Shops.ItemShop;

		/// <summary>
		/// Only this and LastChestReward are writable; both stay null until other code assigns
		/// them.
		/// </summary>
		public Tornelia.Questland.Battle.BattleInfo CurrentBattleInfo;

		public BattleLocations BattleLocations => (GameplaySettings.TestDots.Get() ? NewBattleLocations : OldBattleLocations);

		public Reward LastChestReward;
	}

	/// <summary>
	/// Reads avatar data stored by position, not by name: sub-entities "h" (name 0, level 1, gender
	/// 2, power 3), "b" (face parts 0 to 7, skin 8, hair 9) and "g" (guild shortcut 0).
	/// </summary>
	public class HeroAvatar : InfoEntityData {
		private readonly InterEntity _hero;

		private readonly InterEntity _body;

		private readonly InterEntity _guild;

		public int ID { get; private set; }

		public string Name => _hero.Value<string>(true, 0);

		public int Level => _hero.Value<int>(true, 1);

		/// <summary>
		/// Only the exact string "f" gives Female; any other value, null included, falls to Male.
		/// </summary>
		public HeroCharacteristics.Gender Gender {
			get {
				switch (_hero.Value<string>(true, 2)) {
				default:
					return HeroCharacteristics.Gender.Male;
				case "f":
					return HeroCharacteristics.Gender.Female;
				}
			}
		}

		public string GuildShortcut => _guild.Value<string>(false, 0);

		public int SkinColorIndex => _body.Value<int>(true, 8);

		public int HairColorIndex => _body.Value<int>(true, 9);

		/// <summary>
		/// Read as int and widened to long, so the value never holds more than the int range.
		/// </summary>
		public long Power => _hero.Value<int>(false, 3);

		/// <summary>
		/// Taken from key "l" on the root entity as an int and widened to double for
		/// FormatLastActive.
		/// </summary>
		private double LastActiveTs => InterEntity.Value<int>(Entity, false, "l");

		public HeroAvatar(InterEntity entity, int id)
			: base(entity) {
			ID = id;
			// The three sub-entities are built once here, and every property reads through them
			// afterwards.
			_hero = new InterEntity(Entity, true, "h");
			_body = new InterEntity(Entity, true, "b");
			_guild = new InterEntity(Entity, true, "g");
		}

		/// <summary>
		/// Builds a new dictionary on each call; indices 0 to 7 of "b" map to the elements in the
		/// order listed, and 8 and 9 are read by the color properties instead.
		/// </summary>
		public Dictionary<HeroBody.Element, int> GetBodyElements() {
			return new Dictionary<HeroBody.Element, int> {
				{
					HeroBody.Element.Hair,
					_body.Value<int>(true, 0)
				},
				{
					HeroBody.Element.Eyes,
					_body.Value<int>(true, 1)
				},
				{
					HeroBody.Element.Eyebrows,
					_body.Value<int>(true, 2)
				},
				{
					HeroBody.Element.Mouth,
					_body.Value<int>(true, 3)
				},
				{
					HeroBody.Element.FaceSpecial,
					_body.Value<int>(true, 4)
					},
				{
					HeroBody.Element.FacialHair,
					_body.Value<int>(true, 5) },
				{
					HeroBody.Element.Ears,
					_body.Value <int>(true, 6) },
				{
					HeroBody.Element.Nose,
					_body.Value<int>(true, 7) }
			};
		}

		/// <summary>
		/// Passing null as the color means FormatLastActive never adds color markup for avatars.
		/// </summary>
		public string LastActive() {
			return HeroInfo.FormatLastActive(LastActiveTs, null);
		}
	}

	/// <summary>
	/// Pending ids sit in _downloadHeroIDs and the one batch in flight in _currentDownloading; at
	/// most one request is out at a time. The static _sessionID goes up on construction and on each
	/// data reset, and entries tagged with an older session get no callbacks.
	/// </summary>
	public class HeroAvatars {
		/// <summary>
		/// Holds all callbacks waiting for one hero id, tagged with the session that was current
		/// when the entry was created.
		/// </summary>
		private class AvatarRequestInfo {
			public readonly int SessionID;

			public readonly List<Action<HeroAvatar>> OnDownloaded = new List<Action<HeroAvatar>>();

			public AvatarRequestInfo(int sessionID) {
				SessionID = sessionID;
			}
		}

		private const string HEROES_AVATARS = "heroes_avatars";

		private Dictionary<int, AvatarRequestInfo> _downloadHeroIDs;

		private Dictionary<int, AvatarRequestInfo> _currentDownloading;

		private static int _sessionID;

		[Inject]
		public HeroAvatars(IDataRoot root) {
			_sessionID++;
			// Clear runs on every network data reset, so queued and in-flight requests are dropped
			// along with the data.
			NetworkManager.OnDataReset += Clear;
		}

		~HeroAvatars() {
			NetworkManager.OnDataReset -= Clear;
		}

		/// <summary>
		/// Only reads what is already cached under data/heroes_avatars/id; returns null when the
		/// entity is not valid and never downloads.
		/// </summary>
		public static HeroAvatar Get(int id) {
			InterEntity interEntity = new InterEntity(false, "data", "heroes_avatars", id);
			return interEntity.IsValid ? new HeroAvatar(interEntity, id) : null;
		}

		/// <summary>
		/// Static entry point: resolves the shared instance from Di and defers to GetOrDownload.
		/// </summary>
		public static void Get(int id, Action<HeroAvatar> onFinish) {
			Di.Resolve<HeroAvatars>().GetOrDownload(id, onFinish);
		}

		/// <summary>
		/// Drops both queues without calling their callbacks, cancels the delayed jobs this
		/// instance created, and bumps the session. A response already on its way then finds
		/// _currentDownloading null and returns early.
		/// </summary>
		private void Clear() {
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			_sessionID++;
			_downloadHeroIDs = null;
			_currentDownloading = null;
		}

		/// <summary>
		/// A cached avatar is handed back at once, in the same call. An id already in flight just
		/// adds its callback to that batch. Otherwise the id joins the pending batch, and a send is
		/// scheduled two frames later. Example: ids 5 and 9 asked for in one frame schedule two
		/// jobs; the first sends both in one request, and the second finds a batch in flight and
		/// returns. Repeated requests for one id share one entry.
		/// </summary>
		public void GetOrDownload(int id, Action<HeroAvatar> onFinish) {
			HeroAvatar hero = Get(id);
			if (hero == null) {
				AvatarRequestInfo value;
				if (_currentDownloading != null && _currentDownloading.TryGetValue(id, out value) && value != null) {
					value.OnDownloaded.Add(onFinish);
					return;
				}

				if (_downloadHeroIDs == null) {
					_downloadHeroIDs = new Dictionary<int, AvatarRequestInfo>();
				}

				if (!_downloadHeroIDs.TryGetValue(id, out value) || value == null) {
					value = new AvatarRequestInfo(_sessionID);
					_downloadHeroIDs[id] = value;
				}

				value.OnDownloaded.Add(onFinish);
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, DownloadNextAvatars, this));
				return;
			}

			onFinish?.Invoke(hero);
		}

		/// <summary>
		/// Moving the whole pending dictionary into the in-flight slot lets new requests start a
		/// fresh batch while this one is out.
		/// </summary>
		private void DownloadNextAvatars() {
			if (_downloadHeroIDs == null || _downloadHeroIDs.Count == 0 || _currentDownloading != null) {
				return;
			}

			_currentDownloading = _downloadHeroIDs;
			_downloadHeroIDs = null;
			GameMaster.Network.SendRequest(new UserGetHeroAvatarsRequest(_currentDownloading.Keys), OnAvatarsDownloaded, false, true);
		}

		/// <summary>
		/// Waits two more frames, then calls each callback in the current session with Get(key).
		/// Get(key) is null if the response stored no valid entity for that id. After that it
		/// clears the in-flight slot and sends any batch that built up meanwhile.
		/// </summary>
		private void OnAvatarsDownloaded(UserGetHeroAvatarsRequest request) {
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, delegate {
				if (_currentDownloading == null) {
					return;
				}

				foreach (KeyValuePair<int, AvatarRequestInfo> item in _currentDownloading.Each()) {
					int key = item.Key;
					AvatarRequestInfo value = item.Value;
					if (value != null && value.OnDownloaded.Count != 0 && value.SessionID == _sessionID) {
						HeroAvatar heroAvatar = Get(key);
						for (int i = 0; i < value.OnDownloaded.Count; i++) {
							value.OnDownloaded[i]?.Invoke(heroAvatar);
						}
					}
				}

				_currentDownloading = null;
				DownloadNextAvatars();
			}, this));
		}
	}

	/// <summary>
	/// Wraps one hero record read by named keys; core fields use observable reads and optional
	/// guild fields non-observable ones.
	/// </summary>
	public class HeroInfo : InfoEntityData, IComparable<HeroInfo> {
		public enum SortingType {
			RankPriority,
			HeroPower,
			LastActivityTime,
			Trophies
		}
		public int ID => InterEntity.Value<int>(Entity, true, "hero_id");

		public string Name => InterEntity.Value<string>(Entity, true, "name");

		public int Level => InterEntity.Value<int>(Entity, true, "level");

		public int Power => InterEntity.Value<int>(Entity, true, "power");

		public int Trophies => InterEntity.Value<int>(Entity, true, "score");

		/// <summary>
		/// A missing or empty "guild_rank" maps to None instead of going to the parser.
		/// </summary>
		public GuildRankType GuildRank {
			get {
				string val = InterEntity.Value<string>(Entity, false, "guild_rank");
				return string.IsNullOrEmpty(val) ? GuildRankType.None : EnumHelper.FromString<GuildRankType>(val);
			}
		}

		public int GuildJoinRequestTimestamp => InterEntity.Value<int>(Entity, false, "created_at");

		public double LastActiveTimestamp => InterEntity.Value<double>(Entity, false, "last_act");

		public int FameLevel => InterEntity.Value<int>(Entity, false, "flvl");

		public HeroInfo(InterEntity entity)
			: base(entity) {
		}

		/// <summary>
		/// Returns the localized label for a sort option; a value outside the enum gives an empty
		/// string.
		/// </summary>
		public static string SortingTypeName(SortingType type) {
			switch (type) {
			case SortingType.RankPriority:
				return Lexicon.GetByTextTag("I_SORT_ORDER_BY_GUILD_RANK");
			case SortingType.HeroPower:
				return Lexicon.GetByTextTag("I_SORT_ORDER_BY_POWER");
			case SortingType.LastActivityTime:
				return Lexicon.GetByTextTag("I_SORT_ORDER_BY_LAST_ONLINE");
			case SortingType.Trophies:
				return Lexicon.GetByTextTag("I_SORT_ORDER_BY_TROPHIES");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Puts higher rank priority first, then higher power; a null other counts as equal.
		/// Example: if this has priority 3 and other 1, it returns 1.CompareTo(3) = -1, so this
		/// comes first.
		/// </summary>
		public int CompareTo(HeroInfo other) {
			if (other == null) {
				return 0;
			}

			int rankComparison = Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(GuildRank));
			return (rankComparison != 0) ? rankComparison : other.Power.CompareTo(Power);
		}

		public string LastActive(string overrideOnlineColor = "#A7E13D") {
			return FormatLastActive(LastActiveTimestamp, overrideOnlineColor);
		}

		/// <summary>
		/// The text always comes from I_PLAYER_ONLINE with the elapsed time. It is colored only if
		/// the flag is on, a color is given and Timer.Timestamp() is less than 60.0 past the stored
		/// value. Example: now 1000, last 950 gives 50, so colored; last 930 gives 70, so not.
		/// </summary>
		public static string FormatLastActive(double lastActiveTimestamp, string overrideColor = "#A7E13D") {
			string result = Lexicon.GetByTextTag("I_PLAYER_ONLINE", StringFormatter.TimeTillNow(lastActiveTimestamp));
			if (GameMaster.Flags.ShowOnlineGuildMembers && Timer.Timestamp() - lastActiveTimestamp < 60.0 && !string.IsNullOrEmpty(overrideColor)) {
				result = $"<color={overrideColor}>{result}</color>";
			}

			return result;
		}
	}

	public static class HeroInfoExtensions {
		/// <summary>
		/// Sorts the list in place; a SortingType outside the four cases leaves it untouched.
		/// </summary>
		public static void SortList(this IList<HeroInfo> list, HeroInfo.SortingType type) {
			switch (type) {
			case HeroInfo.SortingType.RankPriority:
				SortByRankPriority(list);
				break;
			case HeroInfo.SortingType.HeroPower:
				SortByHeroPower(list);
				break;
			case HeroInfo.SortingType.LastActivityTime:
				SortByLastActivity(list);
				break;
			case HeroInfo.SortingType.Trophies:
				SortByTrophies(list);
				break;
			}
		}

		/// <summary>
		/// Each comparer compares other against info, so larger values sort first. This one goes by
		/// latest activity, then power, then rank priority.
		/// </summary>
		private static void SortByLastActivity(IList<HeroInfo> list) {
			Sort.InsertionSort(list, delegate (HeroInfo info, HeroInfo other) {
				int activityComparison = other.LastActiveTimestamp.CompareTo(info.LastActiveTimestamp);
				return (activityComparison != 0) ? activityComparison : other.Power.CompareTo(info.Power) != 0 ? other.Power.CompareTo(info.Power) : Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank));
			});
		}

		/// <summary>
		/// Power first, then rank priority, then latest activity.
		/// </summary>
		private static void SortByHeroPower(IList<HeroInfo> list) {
			Sort.InsertionSort(list, delegate (HeroInfo info, HeroInfo other) {
				int powerComparison = other.Power.CompareTo(info.Power);
				return (powerComparison != 0) ? powerComparison : Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank)) != 0 ? Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank)) : other.LastActiveTimestamp.CompareTo(info.LastActiveTimestamp);
			});
		}

		/// <summary>
		/// Same order as CompareTo, with latest activity added as a final tiebreak.
		/// </summary>
		private static void SortByRankPriority(IList<HeroInfo> list) {
			Sort.InsertionSort(list, delegate (HeroInfo info, HeroInfo other) {
				int rankComparison = Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank));
				return (rankComparison != 0) ? rankComparison : other.Power.CompareTo(info.Power) != 0 ? other.Power.CompareTo(info.Power) : other.LastActiveTimestamp.CompareTo(info.LastActiveTimestamp);
			});
		}

		/// <summary>
		/// Trophies first, then rank priority, then latest activity.
		/// </summary>
		private static void SortByTrophies(IList<HeroInfo> list) {
			Sort.InsertionSort(list, delegate (HeroInfo info, HeroInfo other) {
				int trophiesComparison = other.Trophies.CompareTo(info.Trophies);
				return (trophiesComparison != 0) ? trophiesComparison : Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank)) != 0 ? Guild.GetRankPriority(other.GuildRank).CompareTo(Guild.GetRankPriority(info.GuildRank)) : other.LastActiveTimestamp.CompareTo(info.LastActiveTimestamp);
			});
		}
	}

	/// <summary>
	/// Base for wrappers around one InterEntity; subclasses read their fields through these
	/// helpers.
	/// </summary>
	public abstract class InfoEntityData {
		protected readonly InterEntity Entity;

		protected InfoEntityData(InterEntity entity) {
			Entity = entity;
		}

		/// <summary>The value below the entity at the path.</summary>
		protected T Value<T>(params object[] path) {
			return Entity.Value<T>(path);
		}

		/// <summary>
		/// Same lookup, but passes the caller's observable flag through.
		/// </summary>
		protected T Value<T>(bool isObservable, params object[] path) {
			return Entity.Value<T>(isObservable, path);
		}

		/// <summary>
		/// Static form that reads below another parent entity, as subclasses do with their
		/// sub-entities.
		/// </summary>
		protected static T Value<T>(InterEntity parent, bool isObservable, params object[] path) {
			return InterEntity.Value<T>(parent, isObservable, path);
		}
	}

	/// <summary>
	/// A graphics entry whose name may end in a version such as "_1-2-3-4".
	/// </summary>
	public class MixedGraphics : DataObject<MixedGraphicsData> {
		private const int MIN_VERSION_DIGIT_COUNT = 4;

		private const int VERSION_SEPARATOR_COUNT = 3;

		private const char BUNDLE_SEP = '-';

		private const char VERSION_REFIX = '_';

		public string Name => Data.Name;

		public AssetBundleInfo AssetBundleInfo => GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID);

		/// <summary>
		/// Takes the text after the last '_'; with no '_', LastIndexOf gives -1 and the whole name
		/// is checked. Example: "x_1-2-3-4" gives [1,2,3,4]. Invalid text gives an empty array, and
		/// empty parts become 0, so "1--2-34" gives [1,0,2,34].
		/// </summary>
		public int[] Version() {
			int separatorIndex = Name.LastIndexOf('_');
			string versionText = Name.Substring(separatorIndex + 1);
			if (!IsVersionString(versionText)) {
				return new int[0];
			}

			string[] parts = versionText.Split('-');
			int[] version = new int[parts.Length];
			for (int i = 0; i < parts.Length; i++) {
				int.TryParse(parts[i], out int result);
				version[i] = result;
			}

			return version;
		}

		/// <summary>
		/// Allows only digits and '-', with at least 4 digits and exactly 3 separators. "1-2-3"
		/// fails on separators, and "1-2-3-a" fails on the letter.
		/// </summary>
		public static bool IsVersionString(string version) {
			if (string.IsNullOrEmpty(version)) {
				return false;
			}

			int digitCount = 0;
			int separatorCount = 0;
			foreach (char c in version) {
				if (char.IsDigit(c)) {
					digitCount++;
				} else {
					if (c != '-') {
						return false;
					}

					separatorCount++;
				}
			}

			return digitCount >= MIN_VERSION_DIGIT_COUNT && separatorCount == VERSION_SEPARATOR_COUNT;
		}

		/// <summary>
		/// A null entry sorts after a non-null one; two nulls are equal.
		/// </summary>
		public static int CompareVersions(MixedGraphics m1, MixedGraphics m2) {
			if (m1 == null && m2 == null) {
				return 0;
			}

			if (m1 == null) {
				return 1;
			}

			if (m2 == null) {
				return -1;
			}

			return CompareVersions(m1.Version(), m2.Version());
		}

		/// <summary>
		/// The shorter array is padded with zeros, so [1,2] equals [1,2,0,0], and [1,3] against
		/// [1,2,9,9] returns 1 at index 1. Null sorts last, as above.
		/// </summary>
		public static int CompareVersions(int[] v1, int[] v2) {
			if (v1 == null && v2 == null) {
				return 0;
			}

			if (v1 == null) {
				return 1;
			}

			if (v2 == null) {
				return -1;
			}

			int length = Mathf.Max(v1.Length, v2.Length);
			for (int i = 0; i < length; i++) {
				int part = ((i < v1.Length) ? v1[i] : 0);
				int otherPart = ((i < v2.Length) ? v2[i] : 0);
				if (part != otherPart) {
					return part.CompareTo(otherPart);
				}
			}

			return 0;
		}
	}

	public class NetworkCdnResolver : ICdnResolver {
		private double _startTimestamp;

		private const double MAX_RESOLVE_SEC = 10.0;

		/// <summary>
		/// Counts as resolved once the check finishes or 10 seconds pass after ResolveCdn. Before
		/// ResolveCdn runs the start is 0, so this is true from 10 seconds after startup.
		/// </summary>
		public bool IsCdnResolved => NetworkSettings.IsCdnChecked || (Time.SecondsSinceStartup - _startTimestamp > MAX_RESOLVE_SEC);

		/// <summary>
		/// The start time is taken when resolution begins, so the 10-second limit counts from this
		/// call.
		/// </summary>
		public void ResolveCdn() {
			NetworkSettings.ResolveContentHost(null);
			_startTimestamp = Time.SecondsSinceStartup;
		}

		public string GetCdn() {
			return NetworkSettings.GetCdnURL();
		}

		/// <summary>
		/// Hands the chosen CDN and the platform's graphics name to the resource manager.
		/// </summary>
		public void Setup(string cdn) {
			GameMaster.Resources.Setup(cdn, Device.PlaformGraphicName);
		}
	}

	public static class ServerRegions {
		private static string SettingsFileName => StoredSettings.Default.FileName;

		/// <summary>
		/// Forms the settings file name, an underscore and the lower-cased region name.
		/// </summary>
		private static string GetBackupFileName(RegionType region) {
			return $"{SettingsFileName}_{region.ToString().ToLower()}";
		}

		/// <summary>
		/// Store runs first so the file on disk matches memory before it is copied. Fails when the
		/// region is Unknown, the file is empty or the save fails, and sets error each time.
		/// </summary>
		private static bool BackupCurrentSettings(out string error) {
			StoredSettings.Default.Store();
			RegionType regionType = GameplaySettings.Region.Get();
			GLog.Info("backup current settings: ", regionType);
			if (regionType == RegionType.Unknown) {
				error = "cannot backup settings - region unknown";
				return false;
			}

			if (!GameplaySettings.IsProd()) {
				GameplaySettings.ForcedServerType = ServerType.Prod;
				GameplaySettings.StoredServerType.OverrideDefault(ServerType.Prod);
			}

			byte[] settingsData = FileStorage.Default.LoadFile(SettingsFileName, false, false);
			if (settingsData == null || settingsData.Length == 0) {
				error = "cannot backup settings - data is empty";
				return false;
			}

			string backupFileName = GetBackupFileName(regionType);
			FileStorage.Default.RemoveFile(backupFileName);
			if (!FileStorage.Default.SaveFile(backupFileName, settingsData, 0, settingsData.Length, null, false, false)) {
				error = "cannot backup settings - failed saving file";
				return false;
			}

			GLog.Info("backup complete: ", backupFileName);
			error = null;
			return true;
		}

		/// <summary>
		/// Saves the current region's settings and keeps their bytes, then loads the target
		/// region's backup if one exists. An Unknown region or no backup clears settings instead of
		/// copying. If writing the backup fails, the kept bytes are written back so the settings
		/// file is not left missing.
		/// </summary>
		private static bool RestoreSettings(RegionType region, out string error) {
			GLog.Info("restoring region settings: ", region);
			if (!BackupCurrentSettings(out error)) {
				return false;
			}

			byte[] currentData = FileStorage.Default.LoadFile(SettingsFileName, false, false);
			if (currentData == null || currentData.Length == 0) {
				error = "cannot restore settings - current data is empty";
				return false;
			}

			byte[] backupData = null;
			if (region != RegionType.Unknown) {
				string backupFileName = GetBackupFileName(region);
				GLog.Info("restoring from backup file: " + backupFileName);
				if (FileStorage.Default.FileExistsRelativePath(backupFileName)) {
					backupData = FileStorage.Default.LoadFile(GetBackupFileName(region), false, false);
					if (backupData == null || backupData.Length == 0) {
						error = "cannot restore settings - data is empty";
						return false;
					}
				}
			}

			if (!FileStorage.Default.RemoveFile(SettingsFileName)) {
				error = "cannot restore settings - failed removing current settings file";
				return false;
			}

			if (backupData != null) {
				if (!FileStorage.Default.SaveFile(SettingsFileName, backupData, 0, backupData.Length, null, false, false)) {
					error = "cannot restore settings - save settins file failed";
					FileStorage.Default.SaveFile(SettingsFileName, currentData, 0, currentData.Length, null, false, false);
					return false;
				}

				GLog.Info("backup file found, reloding settings");
				StoredSettings.Default.ReloadFromFile();
			} else {
				GLog.Info("no backup file, clearing settings");
				StoredSettings.Default.Clear();
			}

			error = null;
			// Settings reload after the file swap, and a non-prod server type is forced back to
			// Prod and stored.
			GameplaySettings.Load();
			if (!GameplaySettings.IsProd()) {
				GameplaySettings.ForcedServerType = ServerType.Prod;
				GameplaySettings.StoredServerType.OverrideDefault(ServerType.Prod);
				GameplaySettings.StoredServerType.Set(ServerType.Prod);
			}

			GLog.Info("gameplay settings reloaded");
			return true;
		}

		/// <summary>
		/// Needs a hero bound to the current game center account. Settings must be restored before
		/// the network cache, notifications and social login are reset, so later requests use the
		/// restored region.
		/// </summary>
		public static bool Reload(RegionType region, out string error) {
			GLog.Info("region reload: ", region);
			if (!GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero()) {
				error = "cannot reload region when hero is not assigned";
				return false;
			}

			if (!RestoreSettings(region, out error)) {
				return false;
			}

			error = null;
			GLog.Info("clearing network cached settings");
			NetworkSettings.ClearCachedSettings();
			GLog.Info("cancelling all notifications");
			NotificationManager.CancelAllNotifications(true);
			GLog.Info("resending notification toke");
			NotificationManager.ResendNotificationToken();
			GLog.Info("clearing authenticated social login");
			SocialLogin.AuthenticatedUserID = null;
			return true;
		}

		/// <summary>
		/// Does nothing without a bound hero. The rest runs only in the callback after push
		/// notifications are disabled: timers are removed, the loading panel is flagged, stored
		/// static data is loaded and the network reloads.
		/// </summary>
		public static void ShowRegionChoices() {
			if (!GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero()) {
				GLog.Warning("cannot switch with unassinged hero");
				return;
			}

			GLog.Info("disabling push notifications for current user");
			NotificationManager.DisablePushNotifications(delegate {
				GLog.Info("removing timers");
				Timer.RemoveAllTimers();
				QLLoadingPanelBehaviour.IsSwitchingRegions = true;
				GameMaster.World.StaticData.LoadStoredData();
				NetworkManager.Reload();
			});
		}
	}

	/// <summary>
	/// Keeps static data as one JSON file; Serialize returns whether the save succeeded.
	/// </summary>
	public class StaticDataSerializer : IStaticDataSerializer {
		private const string CONTENT_FILE_NAME = "static_data_content";

		public bool Serialize(Dictionary<string, object> data) {
			return FileStorage.Default.SaveFile("static_data_content", JsonHelper.Serialize(data, false), null, true, false);
		}

		/// <summary>
		/// A missing file gives an empty dictionary rather than null, so callers can read it at
		/// once.
		/// </summary>
		public Dictionary<string, object> Deserialize() {
			if (!FileStorage.Default.FileExistsRelativePath("static_data_content")) {
				return new Dictionary<string, object>();
			}

			string json = FileStorage.Default.LoadText("static_data_content", false, false);
			return JsonHelper.Deserialize<Dictionary<string, object>>(json, true);
		}

		public void DeleteStoredData() {
			FileStorage.Default.RemoveFile("static_data_content");
		}
	}

	/// <summary>
	/// Every setting created here shares one custom store, so Store and Clear act on all of them
	/// together.
	/// </summary>
	public class StaticDataSettingsFactory : ISettingFactory {
		private const string DETAILS_FILE_NAME = "static_data_config";

		private readonly StoredSettings _settings;

		public StaticDataSettingsFactory() {
			_settings = StoredSettings.Custom("static_data_config", true, false);
		}

		public ISetting<T> Create<T>(string name, T defaultValue = default(T)) {
			return new Setting<T>(_settings, name, defaultValue);
		}

		public void Store() {
			_settings.Store();
		}

		public void Clear() {
			_settings.Clear();
		}

		public string Dump() {
			return _settings.ToString();
		}
	}

	/// <summary>
	/// Adds nothing to DataObject&lt;DropRatesData&gt;.
	/// </summary>
	public class DropRates : DataObject<DropRatesData> {
	}
}

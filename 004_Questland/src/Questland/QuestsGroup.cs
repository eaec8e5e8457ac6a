/*
 * Wraps one quests_groups config entry, reading its fields by position from the underlying entity
 * and caching the type, ranking flag, quest list, milestone list and ranking tiers on their first
 * successful read. Timing properties combine the config start, end and display timestamps with the
 * hero's per-group record from HeroQuestsGroups, whose own end time, when positive, overrides the
 * config. Milestone checks, score and visibility all go through that hero record, giving false,
 * zero or empty results when the hero has no record for the group. Ranking support throttles
 * league-ranking requests, then reads the result from MiniEventRankings and maps the hero's
 * position onto the sorted reward tiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using JetBrains.Annotations;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// <para>Class representing data from config quests_groups</para>
    /// </summary>
    public class QuestsGroup : InfoEntityData, IRankingSource
    {
        private QuestsGroupType? _cachedGroupType;
        private bool? _isRankingAvailable;
        private List<QuestsGroupQuest> _cachedQuests;
        private List<QuestsGroupMilestoneTier> _cachedMilestones;
        private MiniEventRewards[] _cachedRankingTiers;
        private readonly InterEntity _rewardListEntity;

        private MiniEventRewards[] _cachedRewards;

        /// <summary>
        /// Zero means this instance has sent no ranking request yet, and in that case
        /// SendGetRankingRequest always sends.
        /// </summary>
        private double _lastGetRankingRequestTimestamp;

        public QuestsGroup(InterEntity entity, int groupID) : base(entity)
        {
            // Points at the same child (position 13) that RankingRewardsTiers reads, but
            // GetRewards keeps its own unsorted cache of it.
            _rewardListEntity = new InterEntity(Entity, false, 13);
            
            GroupID = groupID;
        }

        public string Name => Entity.Value<string>(0);
        public QuestsGroupType GroupType
        {
            get
            {
                if (_cachedGroupType.HasValue)
                {
                    return _cachedGroupType.Value;
                }
                
                // Cached after the first read, so this instance does not see later changes to
                // position 1 of the entity.
                _cachedGroupType = EnumHelper.FromStringOrDefault<QuestsGroupType>(Entity.Value<string>(1));
                return _cachedGroupType.Value;
            }
        }

        [CanBeNull]
        public List<int> GraphicsIDsList
        {
            get
            {
                // Built fresh on every access, with no cache; BackgroundGraphicID and NPCGraphicID
                // each read it once.
                var graphicsListEntity = new InterEntity(Entity, false, 2);

                if (!graphicsListEntity.IsValid)
                {
                    return null;
                }

                var list = graphicsListEntity.GetMyChildren(entity => entity.Value<int>());
                
                return list;
            }

        }

        public string Description => Entity.Value<string>(3);

        public NPCType NPCType => EnumHelper.FromStringOrDefault<NPCType>(Entity.Value<string>(4));

        public double StartTimestamp => Entity.Value<long>(5);
        public double EndTimestamp
        {
            get
            {
                var heroQuestsGroup = GameMaster.World.HeroQuestsGroups.Get(GroupID);
                
                // A positive end time on the hero's record wins over the config end time at
                // position 6. A zero value or a missing record falls back to the config.
                return heroQuestsGroup != null && heroQuestsGroup.EndTimestamp > 0 
                    ? heroQuestsGroup.EndTimestamp 
                    : Entity.Value<long>(6);
            }
        }

        public double DisplayToTimestamp
        {
            get
            {
                var heroQuestsGroup = GameMaster.World.HeroQuestsGroups.Get(GroupID);
                if (heroQuestsGroup != null && heroQuestsGroup.EndTimestamp > 0)
                {
                    // The display end is one day (3600 * 24 = 86400 seconds) after the hero's end
                    // time; for example, an end of 1000000 gives 1086400. Without a positive hero
                    // end, the config value at position 7 is used.
                    return heroQuestsGroup.EndTimestamp + 3600 * 24;
                }
                return Entity.Value<long>(7);
            }
        }

        public bool IsRankingAvailable
        {
            get
            {
                if (_isRankingAvailable.HasValue)
                {
                    return _isRankingAvailable.Value;
                }

                _isRankingAvailable = Entity.Value<bool>(8);
                return _isRankingAvailable.Value;
            }
        }

        public List<QuestsGroupQuest> Quests
        {
            get
            {
                if (_cachedQuests != null)
                {
                    return _cachedQuests;
                }
                
                var questsListEntity = new InterEntity(Entity, false, 9);

                // An invalid list returns null without caching, so every later access checks the
                // entity again until a valid list appears.
                if (!questsListEntity.IsValid)
                {
                    return null;
                }
                
                // Each quest keeps a reference back to this group so it can reach the hero's
                // record.
                var quests = questsListEntity.GetMyChildren(entity => new QuestsGroupQuest(entity, this));
                
                _cachedQuests = quests;
                return quests;
            }
        }
        public List<QuestsGroupMilestoneTier> Milestones
        {
            get
            {
                if (_cachedMilestones != null)
                {
                    return _cachedMilestones;
                }

                var milestonesListEntity = new InterEntity(Entity, false, 10);

                if (!milestonesListEntity.IsValid)
                {
                    return null;
                }

                // The child key becomes the milestone's Index. That Index is checked against the
                // hero's claimed milestones and is sent plus one when claiming.
                var milestones =
                    milestonesListEntity.GetMyChildrenWithKeys((entity, key) 
                        => new QuestsGroupMilestoneTier(this, entity, (int)key));

                _cachedMilestones = milestones;
                return milestones;
            }
        }

        public uint ItemToDisplayTemplateID => Entity.Value<uint>(11);
        public long PointsRequiredForRanking => Entity.Value<int>(12);

        [CanBeNull]
        public MiniEventRewards[] RankingRewardsTiers
        {
            get
            {
                if (_cachedRankingTiers != null)
                {
                    return _cachedRankingTiers;
                }
                
                var rewardsListEntity = new InterEntity(Entity, false, 13);

                if (!rewardsListEntity.IsValid)
                {
                    return null;
                }
                
                // Tiers are sorted by PlaceMin, so when ranges overlap, GetMyRewardsTier returns
                // the tier with the lowest start.
                var tiers = rewardsListEntity.GetMyChildrenWithKeys((entity, key) => new MiniEventRewards(entity))
                                            .OrderBy(x => x.PlaceMin)
                                            .ToArray();
                
                _cachedRankingTiers = tiers;
                return tiers;
            }
        }

        public int SortOrder => Entity.Value<int>(14);
        public int DialogID => Entity.Value<int>(15);

        public int NextQuestsGroupInChain => Entity.Value<int>(16);

        [CanBeNull]
        public List<uint> ItemsToDisplay
        {
            get
            {
                var itemsListEntity = new InterEntity(Entity, false, 17);
                if (!itemsListEntity.IsValid)
                {
                    return null;
                }

                return itemsListEntity.GetMyChildren(entity => entity.Value<uint>());
            }
        }

        public string ExtraName => Entity.Value<string>(18);

        public bool IsPriorityQuest => Entity.Value<bool>(19);

        /// <summary>
        /// Set only by the constructor. It is the key for hero-record lookups, ranking requests and
        /// the seen and next-group settings.
        /// </summary>
        public int GroupID { get; private set; }

        public int BackgroundGraphicID
        {
            get
            {
                var list = GraphicsIDsList;
                if (list == null || list.Count < 1)
                {
                    return 0;
                }

                // Position 0 of the graphics list is the background and position 1 is the NPC; a
                // missing entry yields 0.
                return list[0];
            }
        }
        
        public int NPCGraphicID
        {
            get
            {
                var list = GraphicsIDsList;
                if (list == null || list.Count < 2)
                {
                    return 0;
                }

                return list[1];
            }
        }

        public double SecondsTillDisplayToEnds => DisplayToTimestamp - Timer.Timestamp();

        public bool IsTimed => StartTimestamp > 0;
        
        /// <summary>
        /// Quest visibility on quests page. 
        /// If quests are IsTimed, they are visible until the display end timestamp
        /// </summary>
        public bool ShouldBeDisplayed
        {
            get
            {
                var heroQuestsGroup = GetHeroQuestsGroup();

                if (heroQuestsGroup == null)
                {
                    return false;
                }
                
                // && binds tighter than ||, so an untimed group (start 0) always passes this
                // check. A timed one passes only strictly between its start and its display end.
                var isVisible = StartTimestamp == 0 || Timer.Timestamp() > StartTimestamp &&
                                Timer.Timestamp() < DisplayToTimestamp;
                
                
                // A group the hero has no record for is never shown, whatever the dates.
                return isVisible && heroQuestsGroup.ShouldBeVisible;
            }
        }

        /// <summary>
        /// The badge appears only for non-Normal groups that are shown, running and unseen, and,
        /// when timed, have more than the flag's minimum seconds left.
        /// </summary>
        public bool ShouldShowExclamationBadge =>
            ShouldBeDisplayed 
            && IsActive 
            && (!IsTimed || SecondsTillEnd > GameMaster.Flags.QuestEventMinSecondsTillEndNewBadge) 
            && !IsQuestsGroupMarkedAsSeen
            &&  GroupType != QuestsGroupType.Normal;

        public double SecondsTillEnd => EndTimestamp - Timer.Timestamp();
        /// <summary>
        /// An untimed group (start 0) never ends. A timed one ends once now reaches EndTimestamp,
        /// including a hero-specific end.
        /// </summary>
        public bool HasEnded => StartTimestamp > 0 && Timer.Timestamp() >= EndTimestamp;
        public bool IsActive => StartTimestamp == 0 || Timer.Timestamp() > StartTimestamp &&
                                Timer.Timestamp() < EndTimestamp;
        public bool IsQuestsGroupMarkedAsSeen => GameplaySettings.SeenQuestsGroups.Get().Contains(GroupID);

        public bool ShouldBeVisibleInQuestsPage => GroupType == QuestsGroupType.Normal;
        public bool ShouldBeVisibleInChampionshipsPage => GroupType == QuestsGroupType.Event;
        public bool IsChampionship => IsRankingAvailable && GroupType == QuestsGroupType.Event;

        /// <summary>
        /// Non-championship groups are always available; a championship needs the
        /// QuestsChampionships feature unlocked.
        /// </summary>
        public bool IsAvailable =>
            GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.QuestsChampionships) || !IsChampionship;

        /// <summary>
        /// News page should show "Coming soon" tag on image of closing events.
        /// </summary>
        public bool IsNearEnd
        {
            get
            {
                if (!IsTimed || HasEnded)
                {
                    return false;
                }

                // The last 1/24 of the event counts as near end, and the int cast drops fractional
                // seconds. For example, a 48-hour event (172800 s) gives 7200 s, so it is near end
                // in its final two hours.
                var totalSecondsOfEvent = (int)(EndTimestamp - StartTimestamp);
                var minSecondsFromStart = totalSecondsOfEvent / 24;
                return SecondsTillEnd <= minSecondsFromStart;
            }
        }

        [CanBeNull]
        public HeroQuestsGroup GetHeroQuestsGroup()
        {
            return GameMaster.World.HeroQuestsGroups.Get(GroupID);
        }

        [CanBeNull]
        public QuestsGroupQuest GetQuestsGroupQuest(int questId)
        {
            // Returns null when Quests is null, which happens when the config has no quest list.
            return Quests?.FirstOrDefault(x => x.QuestID == questId);
        }

        public bool CanAnyMilestoneBeClaimed()
        {
            var heroQuestsGroup = GetHeroQuestsGroup();
            if (heroQuestsGroup == null)
            {
                return false;
            }
            
            // Milestones is read again in the loop; after the first successful build it returns
            // the cached list.
            if (Milestones == null || Milestones.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < Milestones.Count; ++i)
            {
                var milestone = Milestones[i];
                if (milestone.CanBeClaimed(heroQuestsGroup))
                {
                    return true;
                }
            }
            
            return false;
        }

        [NotNull]
        public QuestsGroupMilestoneTier[] GetMilestoneToClaim()
        {
            if (Milestones == null || Milestones.Count == 0)
            {
                return new QuestsGroupMilestoneTier[0];
            }

            var heroQuestsGroup = GetHeroQuestsGroup();
            if (heroQuestsGroup == null)
            {
                return new QuestsGroupMilestoneTier[0];
            }
            
            // Every reached, unclaimed milestone is returned in list order, so several can be
            // claimable at once.
            return Milestones.Where(x => x.CanBeClaimed(heroQuestsGroup))
                .ToArray();
        }
        
        public MiniEventRewards[] GetRewards()
        {
            if (!_rewardListEntity.IsValid)
            {
                // Clearing here means that a list which becomes valid again is rebuilt from
                // scratch.
                _cachedRewards = null;
                return null;
            }
            
            if (_cachedRewards == null)
            {
                BuildRewardsCache();
            }
            
            return _cachedRewards;
        }

        private void BuildRewardsCache()
        {
            _cachedRewards = _rewardListEntity
                .GetChildren(entity => new MiniEventRewards(entity))
                .ToArray();
        }
        
        public void SendGetRankingRequest(Action callback, bool force = false)
        {
            var currentTimestamp = Timer.Timestamp();
            // Math.Abs makes a clock that moved backwards count as elapsed time too.
            var timeDifference = Math.Abs(currentTimestamp - _lastGetRankingRequestTimestamp);
            // Inside the throttle window the callback runs at once, with no network call. For
            // example, with a 60-second flag, a last send at 100 and now 130, the difference of 30
            // is under 60, so no request is made. force skips the window.
            if (_lastGetRankingRequestTimestamp != 0 && 
                !force && 
                timeDifference < GameMaster.Flags.SecondsBetweenQuestEventRankingsReload)
            {
                callback();
                return;
            }
            
            var request = new GetLeagueRankingRequest(GroupID, GetLeagueRankingRequest.RankingType.QuestEvent);
            // The callback runs when the response arrives, whatever the response contains.
            GameMaster.Network.SendRequest(request, r => callback(), true);

            // The timestamp is stored at send time, not at reply time, so calls made while a
            // request is pending are throttled as well.
            _lastGetRankingRequestTimestamp = currentTimestamp;
        }

        public long GetPointsToLastMilestone()
        {
            var milestones = Milestones;
            
            // Null or empty milestones give 0; otherwise the result is the largest RequiredPoints,
            // in whatever order the tiers are.
            return milestones?.Count > 0
                ? milestones.Max(x => x.RequiredPoints)
                : 0;
        }

        public void RefreshAndGetRanking(Action<MiniEventRankingList> callback, bool forceRefresh = false)
        {
            // The ranking is read only after SendGetRankingRequest calls back, so it reflects
            // either the reply or the earlier data that is still fresh.
            SendGetRankingRequest(() => callback(Di.Resolve<MiniEventRankings>().GetQuestEventRanking(GroupID)),
                forceRefresh);
        }

        [CanBeNull]
        public IRankingList GetRanking()
        {
            return Di.Resolve<MiniEventRankings>().GetQuestEventRanking(GroupID);
        }

        [CanBeNull]
        public MiniEventRewards GetMyRewardsTier()
        {
            return GetMyRewardsTier(out _);
        }

        [CanBeNull]
        public MiniEventRewards GetMyRewardsTier(out int myPosition)
        {
            // Stays -1 if the ranking, the hero's position or the reward tiers are missing.
            myPosition = -1;
            
            var rankingList = GetRanking();
            if (rankingList == null)
            {
                return null;
            }
            
            var myPositionData = rankingList.GetMyPosition();
            if (myPositionData == null)
            {
                return null;
            }
            
            var rewardsTiers = RankingRewardsTiers;
            if (rewardsTiers == null)
            {
                return null;
            }

            // Set before the tier search, so the real position is reported even when no tier
            // covers it and null is returned.
            myPosition = myPositionData.Position;
            
            for (var i = 0; i < rewardsTiers.Length; ++i)
            {
                var tier = rewardsTiers[i];
                // Both bounds are inclusive; for example, position 3 falls in a tier of 1..3 but
                // not in 4..10.
                if (myPosition >= tier.PlaceMin && myPosition <= tier.PlaceMax)
                {
                    return tier;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if popup to play is shown
        /// </summary>
        public bool TryShowDialog()
        {
            // A zero or negative dialog id means the group has no dialog.
            if (DialogID <= 0)
            {
                GLog.Info("Not playing dialog - Dialog ID is zero");
                return false;
            }
            
            var alreadyPlayed = GameplaySettings.QuestsGroupsWithPlayedDialogues.Get();
            if (alreadyPlayed != null && alreadyPlayed.Contains(DialogID))
            {
                GLog.Info("Not playing dialog - already played. Dialog ID: " + DialogID);
                return false;
            }
            
            var dialog = GameMaster.World.LocationDialogues.GetDialogue(DialogID);
            if (dialog == null)
            {
                GLog.Warning("Could not find dialog for quest group", "Dialog ID: ", DialogID);
                return false;
            }
            
            var popupConfig = new QLLocationDialoguePopup.Config
            {
                Id = dialog.Id,
                DialogueData = dialog.Data,
            };
            
            GLog.Info("Playing dialog. Dialog ID: " + DialogID);
            // The dialog is recorded as played before the popup opens, so it is offered only once;
            // the list is created on first use.
            GameplaySettings.QuestsGroupsWithPlayedDialogues.Modify(x =>
            {
                x ??= new List<int>();
                x.Add(DialogID);
                return x;
            });
            
            PopupManager.Instance.ShowPopup(PopupType.LocationDialoguePopup, popupConfig);
            return true;
        }

        public void EnqueueToShowNextTime()
        {
            // Stores this group as the one to show next, then raises an event so listeners can try
            // to show it right away.
            GameplaySettings.QuestsGroupToShowOnNextEnter.Set(GroupID);
            GameMaster.Events.Rise(GameEventType.TryToShowNextQuestsGroup);
        }

        public long GetCurrentScore()
        {
            var group = GetHeroQuestsGroup();
            // The score is 0 when the hero has no record for the group.
            return group == null ? 0 : group.GetTotalScore();
        }
    }
}

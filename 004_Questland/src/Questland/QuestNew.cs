/*
 * Wraps one quest's server record, read field by field at fixed positions, and turns it into
 * navigation. Go either opens a find-the-mob popup, or moves the player to the target place and
 * then opens a stage info popup or a stage list, depending on what is unlocked. Enum fields arrive
 * as strings and are mapped through ServerDictionary converters. The difficulty comes from the
 * record, or else from the target place. GoToLocation writes the chosen difficulty and the last
 * location into static settings, which its no-location branch reads back on a later call.
 */
using DataEntity;
using Tornelia.Questland.Battle;
using Tornelia.Stone;

namespace Questland
{
	public class QuestNew : InfoEntityData
	{
		public QuestNew(InterEntity entity, int questID) : base(entity)
		{
			QuestID = questID;
		}


		public int QuestID { get; private set; }
		/// <summary>
		/// Each property calls Entity.Value again at its fixed index, from 0 to 13, every time it
		/// is read.
		/// </summary>
		public string Description => Entity.Value<string>(0);
		public uint RequiredItemTemplateID => Entity.Value<uint>(1);
		public Place TargetPlace => ParseEnumFrom(Entity.Value<string>(2), ServerDictionary.GetPlace);
		public BattleLocationType TargetLocation => ParseEnumFrom(Entity.Value<string>(3), ServerDictionary.BattleLocation);
		public int TargetLocationID => Entity.Value<int>(4);
		public int TargetStageNumber => Entity.Value<int>(5);
		public BattleDifficulty TargetDifficulty => ParseEnumFrom(Entity.Value<string>(6), ServerDictionary.GetBattleDifficultyFromString);
		public GearItem.EquipSlot TargetWearableSlot => ParseEnumFrom(Entity.Value<string>(7), ServerDictionary.GearSlot);
		public GearItem.ItemQuality TargetQuality => ParseEnumFrom(Entity.Value<string>(8), ServerDictionary.GearItemQuality);
		/// <summary>
		/// Unlike the other enum fields, this string goes straight to the converter, so an empty or
		/// "0" value is not turned into the default here.
		/// </summary>
		public GearItem.ItemGroup TargetItemGroup => ServerDictionary.ItemGroup(Entity.Value<string>(9));
		public uint TargetEmblemID => Entity.Value<uint>(10);
		public int MobID => Entity.Value<int>(11);
		public int CustomIconGraphicsID => Entity.Value<int>(12);
		public int CustomMobGraphicsID => Entity.Value<int>(13);

		/// <summary>
		/// Returns default(TValue) for null, empty or "0", so the converter never sees those
		/// values. For example, an empty string at index 6 gives the default BattleDifficulty,
		/// while any other string is passed to the converter unchanged.
		/// </summary>
		private static TValue ParseEnumFrom<TValue>(string data, System.Func<string, TValue> converter) where TValue : struct, System.IConvertible
		{
			if (string.IsNullOrEmpty(data) || data == "0")
			{
				return default;
			}

			return converter(data);
		}

		
		private void ShowFindThemAllPopup(int mobId)
		{
			PopupManager.Instance.ShowPopup(PopupType.FindThemAll, new FindThemAllParams { TargetMobID = mobId, TargetDifficulty = TargetDifficulty });
		}

		/// <summary>
		/// True when the quest names a mob but no stage, and the location is Unknown or Custom. For
		/// example, MobID 42 with stage 0 and location Custom gives true, but the same quest with
		/// stage 3 gives false.
		/// </summary>
		public bool ShouldShowFindThemAll()
		{
			return MobID != 0 && TargetStageNumber == 0 && (TargetLocation == BattleLocationType.Unknown || TargetLocation == BattleLocationType.Custom);
		}

		public void Go()
		{
			int mobId = MobID;

			if (ShouldShowFindThemAll())
			{
				ShowFindThemAllPopup(mobId);
				return;
			}

			GoToLocation();
		}

		private void GoToLocation()
		{
			// An explicit difficulty in the record wins. Unknown falls back to the difficulty
			// implied by TargetPlace, so BattleLocationStage_Hard gives Hard.
			BattleDifficulty difficulty = TargetDifficulty != BattleDifficulty.Unknown ? TargetDifficulty : GetBattleDifficulty();

			// This is stored before the unlock check, so it is saved even when the alert below
			// stops navigation.
			GameplaySettings.LastPlayedDifficulty = difficulty;

			if (!GameMaster.World.FeaturesUnlock.IsDifficultyUnlocked(difficulty))
			{
				AlertManager.Instance.ShowAlert("I_LOWER_DIFFICULTY_NOT_FINISHED");
				return;
			}

			// Everything after the place switch happens in the callback given to GoToPlace, and it
			// reads the quest's properties again at that point.
			GameMaster.Switcher.GoToPlace(TargetPlace, TargetLocation, null, () =>
			{
				// With no location ID, the stage list reopens only if an earlier pass through the
				// branch below set ShowLastBattleStage and LastLocationType.
				if (TargetLocationID <= 0)
				{
					if (QLBattleMapBehaviour.ShowLastBattleStage)
					{
						QLStageListBehaviour.Config listConfig = new QLStageListBehaviour.Config
						{
							LocationDifficulty = GameplaySettings.LastPlayedDifficulty,
							LocationType = QLBattleMapBehaviour.LastLocationType
						};

						PopupManager.Instance.ShowPopup(PopupType.BattleStages, listConfig);
					}

					return;
				}

				BattleLocation location = GameMaster.World.BattleLocations.GetLocationById(TargetLocationID);

				if (location == null)
				{
					GLog.Warning("Location is null");
					return;
				}

				if (location.TryShowLockedPopup())
				{
					return;
				}
			
				// A quest with no stage counts as unlocked. A locked stage drops the target to 0,
				// so the stage list opens instead of the stage info.
				bool stageUnlocked = IsStageUnlocked(difficulty);
				int targetStageNumber = stageUnlocked ? TargetStageNumber : 0;
				// Navigation stops here only when the stage is locked and the quest's explicit
				// difficulty is also locked for this location; a difficulty derived from the place
				// never reaches this check.
				if (!stageUnlocked && TargetDifficulty != BattleDifficulty.Unknown && !location.IsDifficultyUnlocked(TargetDifficulty))
				{
					// e.g. Quest is asking for Normal stage and "Hard" + Unlock quest is given & is not completed yet => 
					// shows locked message
					AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_NEED_TO_UNLOCK_FIRST);
					return;
				}

				// Recorded so that a later quest without a location ID can reopen this stage list.
				QLBattleMapBehaviour.LastLocationType = TargetLocation;
				QLBattleMapBehaviour.ShowLastBattleStage = true;

				if (targetStageNumber > 0)
				{
					QLStageListInfoPopup.Config config = new QLStageListInfoPopup.Config
					{
						LocationID = TargetLocationID,
						StageNumber = targetStageNumber,
						Difficulty = difficulty
					};

					PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, config);
				}
				else
				{
					QLStageListBehaviour.Config listConfig = new QLStageListBehaviour.Config
					{
						LocationDifficulty = difficulty,
						LocationType = location.Type
					};

					PopupManager.Instance.ShowPopup(PopupType.BattleStages, listConfig);
					
					// The list still opens for a locked stage, and the alert is shown on top of
					// it.
					if (!stageUnlocked)
					{
						AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_NEED_TO_UNLOCK_FIRST);
					}
				}
			});
		}

		/// <summary>
		/// A missing stage or an Unknown difficulty counts as locked. Hell and Hard read their own
		/// flags, and every other difficulty, Normal included, falls through to AreCriteriaMet.
		/// </summary>
		private bool IsStageUnlocked(BattleDifficulty difficulty = BattleDifficulty.Normal)
		{
			if (TargetStageNumber == 0)
			{
				return true;
			}

			BattleStage stage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(TargetLocationID, TargetStageNumber);
			if (stage == null)
			{
				return false;
			}

			if (difficulty == BattleDifficulty.Unknown)
			{
				return false;
			}

			if (difficulty == BattleDifficulty.Hell)
			{
				return stage.HellUnlocked;
			}

			if (difficulty == BattleDifficulty.Hard)
			{
				return stage.HardUnlocked;
			}

			return stage.AreCriteriaMet();
		}

		/// <summary>
		/// Maps the six stage and stage-loot places to their difficulty; any other place gives
		/// Normal.
		/// </summary>
		public BattleDifficulty GetBattleDifficulty()
		{
			switch (TargetPlace)
			{
				case Place.BattleLocationStage_Normal:
				case Place.BattleLocationStageLoot_Normal:
					return BattleDifficulty.Normal;

				case Place.BattleLocationStage_Hard:
				case Place.BattleLocationStageLoot_Hard:
					return BattleDifficulty.Hard;

				case Place.BattleLocationStage_Hell:
				case Place.BattleLocationStageLoot_Hell:
					return BattleDifficulty.Hell;

				default:
					return BattleDifficulty.Normal;
			}
		}
	}
}

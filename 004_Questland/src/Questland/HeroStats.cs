/*
 * Exposes the current hero's stored data as properties and applies local changes to it. Most
 * properties read through the weak hero reference on each access, so they show the latest Data
 * rather than a copy. Mutators write to that data and raise HeroStatsChanged or
 * HeroCurrencyChanged. The Schedule*Recover methods each keep one chained timer per resource:
 * every tick adds one point, reschedules until the cap and asks the server for fresh values.
 * Battle HP and the pre-battle experience snapshot live only in this object. SaveStatsBeforeBattle
 * has to run before a battle's experience lands, or the EXP bar has no old values to animate from.
 */
using System;
using System.Collections.Generic;
using Questland;
using UnityEngine;
using Tornelia.Stone.Network;

namespace Questland {
	public class HeroStats {
		public HeroStats(Hero hero) {
			// The hero is reached through this wrapper on every access instead of being stored
			// directly; Get() can return null, and only GetCollectionSlotUpgrade checks for that.
			_heroRef = new HeroWeakReference(hero);
		}
		private readonly HeroWeakReference _heroRef;

		#region General info
		public bool SpecialOfferSwitchOldNew {
			get { return _heroRef.Get().Data.SpecialOfferSwitchOldNew; }
		}

		public int GenderChangesLeft {
			// When the female-character setting is off, the stored count is hidden and 0 is
			// reported.
			get { return GameplaySettings.EnableFemaleCharacter.Get() ? _heroRef.Get().Data.GenderChangesLeft : 0; }
		}

		public int NameChangesLeft {
			get { return _heroRef.Get().Data.NameChangesLeft; }
		}

		public string Name {
			get { return _heroRef.Get().Data.Name; }
		}

		public HeroCharacteristics.Gender Gender {
			get { return _heroRef.Get().Data.Gender; }
		}

		public HeroCharacteristics.Race Race {
			get { return _heroRef.Get().Data.Race; }
		}

		public HeroCharacteristics.FightingClass FightingClass {
			get { return _heroRef.Get().Data.FightingClass; }
		}

		public int Level {
			get { return _heroRef.Get().Data.Level; }
		}

		public int Experience {
			get { return _heroRef.Get().Data.Experience; }
		}

		public int ExperienceNextLevel {
			get { return _heroRef.Get().Data.ExperienceNextLevel; }
		}

		public int ExperiencePreviousLevel {
			get { return _heroRef.Get().Data.ExperiencePreviousLevel; }
		}

		public int Energy {
			get { return _heroRef.Get().Data.Energy; }
		}

		public int Stamina {
			get { return _heroRef.Get().Data.Stamina; }
		}

		public Currency Money {
			// A new Currency is built from the two stored int balances on every read, so changing
			// the returned value leaves the hero's money untouched; use the Spend and Add methods
			// instead.
			get { return new Currency(_heroRef.Get().Data.MoneyBasic, _heroRef.Get().Data.MoneyPremium); }
		}

		public int GuildID {
			get { return _heroRef.Get().Data.GuildID; }
		}

		#region before battle stats - for EXP bar to be able to animate properly

		/// <summary>
		/// These snapshot values are set only by SaveStatsBeforeBattle, start at zero and keep
		/// their last values until the next call.
		/// </summary>
		public float NextLevelProgressBeforeBattle { get; private set; }

		public int LevelBeforeBattle { get; private set; }

		public int PrevExperience { get; private set; }

		public int PrevExperienceNextLevel { get; private set; }

		public int PrevExperiencePreviousLevel { get; private set; }

		#endregion

		#endregion

		#region Timers

		/// <summary>
		/// These are raw server values; the Schedule*Recover methods treat zero or less as no
		/// pending time when no local timer exists.
		/// </summary>
		public int NextEnergyTime {
			get { return _heroRef.Get().Data.NextEnergyTime; }
		}

		public int NextEventMapTicketTime {
			get { return _heroRef.Get().Data.NextEventMapTicketTime; }
		}

		public int NextStaminaTime {
			get { return _heroRef.Get().Data.NextStaminaTime; }
		}

		public int NextFreeGoldChestTime {
			get { return _heroRef.Get().Data.NextFreeGoldChestTime; }
		}

		public int NextFreeSilverChestTime {
			get { return _heroRef.Get().Data.NextFreeSilverChestTime; }
		}

		public int NextFreeBronzeChestTime {
			get { return _heroRef.Get().Data.NextFreeBronzeChestTime; }
		}

		public int NextAutoBattleTime {
			get { return _heroRef.Get().Data.NextAutoBattleTime; }
		}

		public int FightPointsNextRenewTime {
			get { return _heroRef.Get().Data.FightPointsNextRenewTime; }
		}

		public int DailyResetTime {
			get { return _heroRef.Get().Data.DailyResetTime; }
		}

		#endregion

		#region Additional info

		public int VipStatus {
			get { return _heroRef.Get().Data.VipStatus; }
		}

		public int PremiumPurchased {
			get { return _heroRef.Get().Data.PremiumPurchased; }
		}

		public int NextJourneysTime {
			get { return _heroRef.Get().Data.NextJourneysTime; }
		}

		public bool JourneyReward {
			// The stored flag is an int, and only exactly 1 reads as true; any other value reads
			// as false.
			get { return _heroRef.Get().Data.JourneyReward == 1; }
		}

		public bool IsEventActive {
			get { return _heroRef.Get().Data.IsEventActive; }
		}
		public int MonthlyCardExpireIn {
			get { return _heroRef.Get().Data.MonthlyCardExpireIn; }
		}

		public HeroOptions Options {
			// Each read wraps the current option bits in a new HeroOptions whose change callback,
			// OnOptionsChanged, stores the new bits and sends them to the server.
			get { return new HeroOptions(_heroRef.Get().Data.Options, OnOptionsChanged); }
		}

		/// <summary>
		/// Returns the capacity for gear or glyph inventories and -1 for any other type, so callers
		/// should check for a negative result before using it as a size.
		/// </summary>
		public int MaxInventorySize(InventoryType inventoryType)
		{
			switch (inventoryType)
			{
				case InventoryType.Gear:
					return _heroRef.Get().Data.MaxInventorySize;
				case InventoryType.Glyphs:
					return _heroRef.Get().Data.MaxInventoryGlyphsSize;
				default:
					return -1;
			}
		}

		#endregion

		#region Stats

		public int MaxHP {
			// HealthStat is a float truncated toward zero, so 99.9 gives MaxHP 99; Heal and
			// ResetHP use this value as the HP cap.
			get { return (int)_heroRef.Get().Data.HealthStat; }
		}

		public int Armor {
			get { return _heroRef.Get().Data.Armor; }
		}

		public float ReductionPct {
			get { return _heroRef.Get().Data.ReductionPct; }
		}

		public float Defence {
			get { return _heroRef.Get().Data.Defence; }
		}

		public float DefenceChance {
			get { return _heroRef.Get().Data.DefenceChance; }
		}

		public float Dodge {
			get { return _heroRef.Get().Data.Dodge; }
		}

		public float SkillPower {
			get { return _heroRef.Get().Data.SkillPower; }
		}

		public int MinDamage {
			// The damage range is AttackStat minus and plus five percent, truncated: AttackStat
			// 200 gives 190 to 210, and AttackStat 15 gives 14 to 15.
			get { return (int)(_heroRef.Get().Data.AttackStat * 0.95f); }
		}

		public int MaxDamage {
			get { return (int)(_heroRef.Get().Data.AttackStat * 1.05f); }
		}

		public float CriticalHitChancePct {
			get { return _heroRef.Get().Data.CriticalHitChance; }
		}

		public float CriticalHitMultiplier {
			get { return _heroRef.Get().Data.CriticalHitMultiplier; }
		}

		public int SaveFromDyingPricePremium { get { return _heroRef.Get().Data.SaveFromDyingPricePremium; } }
		#endregion

		#region PvP data

		public int ShipId
		{
			get { return _heroRef.Get().Data.ShipId; }
		}

		public int ShipRentSecondsLeft
		{
			get { return _heroRef.Get().Data.ShipRentSecondsLeft; }
		}

		public int BodyColor
		{
			get { return _heroRef.Get().Data.BodyColor; }
		}

		public int HairColor
		{
			get { return _heroRef.Get().Data.HairColor; }
		}

		public int DailyTaskPoints {
			get { return _heroRef.Get().Data.DailyTaskPoints; }
		}

		public int EnergyRenewUsed {
			get { return _heroRef.Get().Data.EnergyRenewUsed; }
		}

		public int StaminaRenewUsed {
			get { return _heroRef.Get().Data.StaminaRenewUsed; }
		}

		public int JourneyReloadsDone {
			get { return _heroRef.Get().Data.JourneyReloadsDone; }
		}

		public int UnreadMessages {
			get { return _heroRef.Get().Data.UnreadMessages; }
		}

		public float AttackStat {
			get { return _heroRef.Get().Data.AttackStat; }
		}

		public float DefenceStat {
			get { return _heroRef.Get().Data.DefenceStat; }
		}

		public float HealthStat {
			get { return _heroRef.Get().Data.HealthStat; }
		}

		public float MagicStat {
			get { return _heroRef.Get().Data.MagicStat; }
		}

		public float MagicReductionPct {
			get { return 170f; }
		}

		public int LastSurvivalResult {
			get { return _heroRef.Get().Data.LastSurvivalResult; }
		}

		public int LastPowerTrialResult {
			get { return _heroRef.Get().Data.LastPowerTrialResult; }
		}

		public int HeroPower {
			get { return _heroRef.Get().Data.HeroPower; }
		}

		public int ItemShopReloadsDone {
			get { return _heroRef.Get().Data.ItemShopReloadsDone; }
		}

		public uint TutorialStep {
			get { return _heroRef.Get().Data.TutorialStep; }
		}

		public int WatchAdsViewed {
			get { return _heroRef.Get().Data.WatchAdsViewed; }
		}

		public int EnergyAdsViewed {
			get { return _heroRef.Get().Data.EnergyAdsViewed; }
		}

		public int LeagueNumber {
			get { return _heroRef.Get().Data.HeroLeague; }
		}

		public int LeagueIndex {
			get { return _heroRef.Get().Data.HeroLeagueIndex; }
		}

		public bool IsUnranked {
			// League number 0 is the only unranked value; every other number counts as ranked.
			get { return LeagueNumber == 0; }
		}

		public int PvpPossibleLeagueBattles {
			get { return _heroRef.Get().Data.PvpPossibleLeagueBattles; }
		}

		public int PvpLeagueRenewUsed {
			get { return _heroRef.Get().Data.PvpLeagueRenewUsed; }
		}

		public int PvpUnrankedBattleWinsCount {
			get { return _heroRef.Get().Data.PvpUnrankedBattleWinsCount; }
		}

		public int BattleX10Used {
			get { return _heroRef.Get().Data.BattleX10Used; }
		}

		public string SecretCode {
			get { return _heroRef.Get().Data.SecretCode; }
		}
		public int SecretCodeLength {
			// Null and empty codes both report length 0, so callers need no null check.
			get { return String.IsNullOrEmpty(SecretCode) ? 0 : SecretCode.Length; }
		}

		public int DailyBonusRewardsTaken {
			get { return _heroRef.Get().Data.DailyBonusRewardsTaken; }
		}

		public int DailyTasksTaken {
			get { return _heroRef.Get().Data.DailyTasksTaken; }
		}

		public int FreeNormalSpins {
			get { return _heroRef.Get().Data.FreeNormalSpins; }
		}

		public int FreeEventSpins {
			get { return _heroRef.Get().Data.FreeEventSpins; }
		}

		public int PremiumNormalSpins {
			get { return _heroRef.Get().Data.PremiumNormalSpins; }
		}

		public String Language {
			get { return _heroRef.Get().Data.Language; }
		}

		public int LeagueLostFights {
			get { return _heroRef.Get().Data.LeagueLostFights; }
		}

		public bool MaxLevelReached {
			// True at or above the configured cap, so a level past the cap still counts as maxed.
			get { return _heroRef.Get().Data.Level >= GameMaster.World.Config.MaxHeroLevel; }
		}

		public int BossChallengeEnergy {
			get { return _heroRef.Get().Data.ChBossEnergy; }
		}

		public int JourneyWatchAdsTaken {
			get { return _heroRef.Get().Data.JourneyWatchAdsUsed; }
		}

		public int BankWatchAdsTaken {
			get { return _heroRef.Get().Data.BankWatchAdsUsed; }
		}

		public int SpinWatchAdsTaken {
			get { return _heroRef.Get().Data.SpinWatchAdsUsed; }
		}

		public int CurrentItemsIndexPoints {
			get { return _heroRef.Get().Data.CurrentItemsIndexPoints; }
		}

		public int GuildTresureBits {
			get { return _heroRef.Get().Data.GuildTreasureBits; }
		}

		public int FamePoints {
			get {
				return _heroRef.Get().Data.FamePoints;
			}
		}

		public int FameLevel {
			get {
				return _heroRef.Get().Data.FameLevel;
			}
		}

		#endregion

		#region Battle Stats
		/// <summary>
		/// Battle HP is kept here rather than in hero data, and it stays 0 until ResetHP or
		/// ForceSetHP sets it.
		/// </summary>
		public int HP { get; private set; }

		/// <summary>
		/// Damage is subtracted and floored at 0: HP 30 hit for 50 ends at 0, not -20.
		/// </summary>
		public void GetHit(int damage) {
			HP -= damage;
			if (HP < 0)
				HP = 0;
		}

		/// <summary>
		/// Healing is capped at the current MaxHP: HP 80 with MaxHP 100, healed by 50, ends at 100.
		/// </summary>
		public void Heal(int amount) {
			HP += amount;
			if (HP > MaxHP) {
				HP = MaxHP;
			}
		}

		public void ResetHP() {
			HP = MaxHP;
		}

		/// <summary>
		/// Sets HP with no clamping to 0 or MaxHP, unlike GetHit and Heal.
		/// </summary>
		public void ForceSetHP(int hp) {
			HP = hp;
		}

		/// <summary>
		/// Each league's reward flag is one bit, with league N at bit N-1. League 3 tests mask 4,
		/// so a stored mask of 5 (bits 0 and 2) reports leagues 1 and 3 as taken.
		/// </summary>
		public bool IsLeageuPromiotionRewardTaken(int leagueNumber) {
			int bitMask = _heroRef.Get().Data.LeagueAdvanceRewardsTaken;
			int shift = leagueNumber - 1;
			return (bitMask & (1 << shift)) != 0;
		}

		/// <summary>
		/// Progress is the fraction of the current level completed. With previous-level 1000,
		/// next-level 1500 and experience 1200, progress is 200 / 500 = 0.4.
		/// </summary>
		public void SaveStatsBeforeBattle() {
			PrevExperience = Experience;
			PrevExperienceNextLevel = ExperienceNextLevel;
			PrevExperiencePreviousLevel = ExperiencePreviousLevel;

			int level = Experience - ExperiencePreviousLevel;
			int nextLevel = ExperienceNextLevel - ExperiencePreviousLevel;

			// When the level span is zero, the division is skipped and
			// NextLevelProgressBeforeBattle keeps its earlier value.
			if (nextLevel != 0) {
				NextLevelProgressBeforeBattle = (float)level / ((float)nextLevel);
			}

			LevelBeforeBattle = Level;
		}
		#endregion

		#region Spin stuff
		public int NextFreeEventChestTime {
			get { return _heroRef.Get().Data.NextFreeEventChestTime; }
		}

		/// <summary>
		/// Returns -1 when the subevent has no stored timestamp or a non-positive one; otherwise it
		/// returns the time left until that timestamp, floored at 0. A stored 1000 with
		/// Timer.Timestamp() 1030 gives 0, and a stored 1060 gives 30.
		/// </summary>
		public int GetFreeEventChestTime(SubeventType type) {
			double time = 0;
			if (!(_heroRef.Get().Data.FreeEventChestTimestamps.TryGetValue(type, out time))) {
				return -1;
			} else {
				if (time <= 0) {
					return -1;
				}
			}

			return Mathf.Max( 0, (int)(time - Timer.Timestamp()) );
		}

		public bool IsFreeEventChestAvailableForSubEventType(SubeventType type) {
			return GetFreeEventChestTime(type) >= 0;
		}

		public bool IsEventChestForFree(SubeventType type) {
			// The first check only rules out the -1 no-chest case; the second requires the
			// countdown to have reached 0.
			return IsFreeEventChestAvailableForSubEventType(type) && GetFreeEventChestTime(type) == 0;
		}


		/// <summary>
		/// A subevent with no entry reads as 0 free spins.
		/// </summary>
		public int GetFreeEventSpinsForSubEventType(SubeventType type) {
			int value = 0;
			if (!(_heroRef.Get().Data.FreeEventSpinsAmount.TryGetValue(type, out value))) {
				return 0;
			}

			return value;
		}

		#endregion

		#region Stat Getters

		/// <summary>
		/// Each stat getter reads one of four server-supplied dictionaries keyed by the stat's int
		/// value and returns 0 when the stat has no entry.
		/// </summary>
		public int GetBaseStat(HeroCharacteristics.Stat statType) {
			Dictionary<int, int> stats = _heroRef.Get().Data.BaseStats;
			return stats.ContainsKey((int)statType) ? stats[(int)statType] : 0;
		}

		public int GetTrainedStat(HeroCharacteristics.Stat statType) {
			Dictionary<int, int> stats = _heroRef.Get().Data.TrainedStats;
			return stats.ContainsKey((int)statType) ? stats[(int)statType] : 0;
		}

		public int GetItemStat(HeroCharacteristics.Stat statType) {
			Dictionary<int, int> stats = _heroRef.Get().Data.ItemsStats;
			return stats.ContainsKey((int)statType) ? stats[(int)statType] : 0;
		}

		public int GetConsumableStat(HeroCharacteristics.Stat statType) {
			Dictionary<int, int> stats = _heroRef.Get().Data.ConsumableStats;
			return stats.ContainsKey((int)statType) ? stats[(int)statType] : 0;
		}

		/// <summary>
		/// The final value sums base, item and consumable entries; trained stats are read
		/// separately through GetTrainedStat. Base 10, items 5 and no consumable entry give 15.
		/// </summary>
		public int GetFinalStat(HeroCharacteristics.Stat statType) {
			int stat = GetBaseStat(statType);
			stat += GetItemStat(statType);
			stat += GetConsumableStat(statType);
			return stat;
		}
		#endregion

		/// <summary>
		/// Raises HeroStatsChanged; the methods that change energy, boss energy or base stats call
		/// this after writing.
		/// </summary>
		public static void StatsChanged() {
			GameMaster.Events.Rise(GameEventType.HeroStatsChanged);
		}

		#region Energy
		/// <summary>
		/// Keeps a single HeroEnergy timer chained while energy is below the cap; the check at the
		/// top ends the chain once the cap is reached.
		/// </summary>
		public void ScheduleEnergyRecover() {
			if (Energy >= GameMaster.World.Config.EnergyMax) {
				return;
			}

			// The configured renew interval is used only when no HeroEnergy timer exists and the
			// server gives no positive next-energy time; otherwise NextEnergyTime is used as it
			// stands.
			int newTime = (!Timer.HasTimer(TimerType.HeroEnergy) && NextEnergyTime <= 0) ?
				GameMaster.World.Config.EnergyRenewRateTime : NextEnergyTime;

			Log.Message(MessageType.Debug, "scheduling energy recover in " + newTime);
			Timer.AddOrUpdateTimer(TimerType.HeroEnergy, newTime, () => {
				// Energy rises locally first, so the reschedule that follows sees the new value
				// and stops at the cap.
				_heroRef.Get().Data.Energy++;
				ScheduleEnergyRecover();

				GameMaster.Network.SendRequest(new UserGetEnergyRequest());
			});

			// Time to full energy is the wait for the next point plus one full interval for each
			// point after it. With newTime 120, cap 30, energy 27 and interval 300, that is 120 +
			// 2 × 300 = 720 seconds.
			int secondsToFullEnergy = newTime + (GameMaster.World.Config.EnergyMax - Energy - 1) * GameMaster.World.Config.EnergyRenewRateTime;
			NotificationManager.ScheduleTimerNotification(TimerType.HeroEnergy, secondsToFullEnergy);
		}
		#endregion

		#region Event Map Ticket
		/// <summary>
		/// This uses the same chaining as energy, but the cap is measured by how many event-map
		/// ticket items the inventory holds rather than by a hero data field.
		/// </summary>
		public void ScheduleEventTicketRecover() {
			if (GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets) >= GameMaster.World.Config.EventMapTicketsMax) {
				return;
			}

			int newTime = (!Timer.HasTimer(TimerType.EventMapTicketRecover) && NextEventMapTicketTime <= 0) ?
				GameMaster.World.Config.EventMapTicketsRecoverTime : NextEventMapTicketTime;

			Log.Message(MessageType.Debug, "scheduling event map ticket recover in " + newTime);
			Timer.AddOrUpdateTimer(TimerType.EventMapTicketRecover, newTime, () => {

				Questland.GearItem item = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.BattleEventMapTickets);
				// If the ticket item is not in the inventory, nothing is added, but the inventory
				// event, the reschedule and the server request still run.
				if (item != null) {
					GameMaster.World.Items.ChangeItemAmount(item, 1);
				}
				GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
				ScheduleEventTicketRecover();

				GameMaster.Network.SendRequest(new UserGetEnergyRequest());
			});
		}
		#endregion

		#region Stamina
		/// <summary>
		/// Mirrors ScheduleEnergyRecover using the stamina fields, timer and config values,
		/// including the same time-to-full formula for the notification.
		/// </summary>
		public void ScheduleStaminaRecover() {
			if (Stamina >= GameMaster.World.Config.StaminaMax) {
				return;
			}

			int newTime = (!Timer.HasTimer(TimerType.HeroStamina) && NextStaminaTime <= 0) ?
				GameMaster.World.Config.StaminaRenewRateTime : NextStaminaTime;

			Log.Message(MessageType.Debug, "scheduling stamina recover in " + newTime);
			Timer.AddOrUpdateTimer(TimerType.HeroStamina, newTime, () => {
				_heroRef.Get().Data.Stamina++;
				ScheduleStaminaRecover();

				GameMaster.Network.SendRequest(new UserGetEnergyRequest());
			});

			int secondsToFullStamina = newTime + (GameMaster.World.Config.StaminaMax - Stamina - 1) * GameMaster.World.Config.StaminaRenewRateTime;
			NotificationManager.ScheduleTimerNotification(TimerType.HeroStamina, secondsToFullStamina);
		}
		#endregion

		#region Arena Fight point
		/// <summary>
		/// Arena fight points chain one timer per point, but the callback re-checks the cap before
		/// adding and reschedules only while still below it.
		/// </summary>
		public void ScheduleArenaFightsRecover() {

			if (PvpPossibleLeagueBattles >= GameMaster.World.Config.MaximumPossiblePvpFightPoints) {
				return;
			}

			int newTime = (!Timer.HasTimer(TimerType.ArenaFightRenew) && FightPointsNextRenewTime <= 0) ?
				GameMaster.World.Config.FightPointsRenewRateSec : FightPointsNextRenewTime;

			Log.Message(MessageType.Debug, "scheduling arena fights recover in " + newTime);
			Timer.AddOrUpdateTimer(TimerType.ArenaFightRenew, newTime, () => {
				// At the cap the callback returns before the server request, so a tick that
				// arrives when full adds nothing and sends nothing.
				if (_heroRef.Get().Data.PvpPossibleLeagueBattles >= GameMaster.World.Config.MaximumPossiblePvpFightPoints) {
					return;
				} else {
					_heroRef.Get().Data.PvpPossibleLeagueBattles++;

					if (_heroRef.Get().Data.PvpPossibleLeagueBattles < GameMaster.World.Config.MaximumPossiblePvpFightPoints) {
						ScheduleArenaFightsRecover();
					}
				}
				GameMaster.Network.SendRequest(new UserGetEnergyRequest());
			});
		}
		#endregion

		#region Ship
		public void SetShipId(int id ) {
			_heroRef.Get().Data.ShipId = id;
		}
		#endregion

		#region Energy
		public void AddEnergy(int amount) {
			_heroRef.Get().Data.Energy += amount;
			// The sum is clamped to the configured maximum: energy 28 with cap 30, plus 5, ends at
			// 30.
			_heroRef.Get().Data.Energy = Math.Min( Energy, GameMaster.World.Config.EnergyMax);
			StatsChanged();
		}
		#endregion

		#region Boss Challenge Energy
		public void AddBossChallengeEnergy(int amount) {
			_heroRef.Get().Data.ChBossEnergy += amount;
			StatsChanged();
		}
		#endregion

		#region Experience
		public void AddExperience(int amount) {
			// Only the stored experience changes; no event is raised and Level is not recomputed
			// here.
			_heroRef.Get().Data.Experience += amount;
		}
		#endregion

		public void SpendEnergy(int energyToSpend) {
			// A request above the current energy is ignored: nothing is spent, no timer is
			// scheduled and no event is raised.
			if (energyToSpend > Energy) {
				return;
			}
			_heroRef.Get().Data.Energy -= energyToSpend;
			// Spending can take energy below the cap, so the recover chain is scheduled or
			// refreshed here.
			ScheduleEnergyRecover();
			StatsChanged();
		}

		public bool HasEnoughEnergy(int energyToSpend, bool showEnergyPopup = false) {
			// Spending exactly all energy counts as enough; the popup opens only when the check
			// fails and the caller asked for it.
			if( (Energy - energyToSpend) >= 0 ) { return true; }

			if (showEnergyPopup)
			{
				PopupManager.Instance.ShowPopup(PopupType.EnergyPopup);
			}

			return false;
		}

		/// <summary>
		/// Looks up the cost of raising a stat one step above its current base value; base 4 looks
		/// up level 5 in that stat's price table. Returns false with price 0 when the stat or that
		/// level has no price. BaseStats must hold the stat, because it is read with the indexer.
		/// </summary>
		public bool GetPriceForNextStat(HeroCharacteristics.Stat stat, out int price) {
			price = 0;
			Dictionary<int, Dictionary<int, int>> StatPrices = _heroRef.Get().Data.StatPrices;
			if (!StatPrices.ContainsKey((int)stat)) return false;

			int level = _heroRef.Get().Data.BaseStats[(int)stat] + 1;   //We have to check for the next level
			if (!StatPrices[(int)stat].ContainsKey(level)) return false;

			price = StatPrices[(int)stat][level];
			return true;
		}

		#region Spend & Add Money
		/// <summary>
		/// The basic and premium parts are spent separately, each with its own balance check, so a
		/// shortfall in one does not stop the other from being taken.
		/// </summary>
		public void SpendMoney(Currency amount) {
			GLog.Info("Current Hero Currencies: Basic(" + _heroRef.Get().Data.MoneyBasic + ") Premium(" + _heroRef.Get().Data.MoneyPremium + ")");
			GLog.Info("Spending currency: " + amount);
			SpendBasic(amount.Basic);
			SpendPremium(amount.Premium);
		}

		public void SpendBasic(int amount)
		{
			// An amount above the balance is logged as an error and ignored; an equal amount is
			// allowed and leaves 0.
			if (Money.Basic < amount) {
				Log.Message(MessageType.Error, "trying to spend to much of basic currency:\n" +
					"current: " + Money.Basic + "\ncost: " + amount);
				return;
			}
			GLog.Info("Current Hero Currencies: Basic(" + _heroRef.Get().Data.MoneyBasic + ") Premium(" + _heroRef.Get().Data.MoneyPremium + ")");
			GLog.Info("Spending basic: " + amount);
			_heroRef.Get().Data.MoneyBasic -= amount;

			GameMaster.Events.Rise(GameEventType.HeroCurrencyChanged);
		}

		public void SpendPremium(int amount)
		{
			if(Money.Premium < amount)
			{
				Log.Message(MessageType.Error, "trying to spend to much of premium currency:\n" +
					"current: " + Money.Premium + "\ncost: " + amount);
				return;
			}
			GLog.Info("Current Hero Currencies: Basic(" + _heroRef.Get().Data.MoneyBasic + ") Premium(" + _heroRef.Get().Data.MoneyPremium + ")");
			GLog.Info("Spending premium: " + amount);
			_heroRef.Get().Data.MoneyPremium -= amount;
			GameMaster.Events.Rise(GameEventType.HeroCurrencyChanged);
		}

		public void AddBasicCurrency(int amount)
		{
			_heroRef.Get().Data.MoneyBasic += amount;

			GameMaster.Events.Rise(GameEventType.HeroCurrencyChanged);
		}
		#endregion

		#region Add / Sub Stamina
		public void AddStamina(int amount) {
			_heroRef.Get().Data.Stamina += amount;

			if (_heroRef.Get().Data.Stamina >= GameMaster.World.Config.StaminaMax) {
				// Reaching the cap removes the pending stamina timer, but the amount itself is not
				// clamped, so stamina can end above StaminaMax.
				Timer.RemoveTimer(TimerType.HeroStamina);
			}

			GameMaster.Events.Rise(GameEventType.HeroStatsChanged);
		}
		#endregion

		public void AddPremiumCurrency(int amount) {
			_heroRef.Get().Data.MoneyPremium += amount;

			GameMaster.Events.Rise(GameEventType.HeroCurrencyChanged);
		}

		#region Attribute methods
		/// <summary>
		/// Uses += on the indexer, so BaseStats must already hold the stat key.
		/// </summary>
		private void AddAttribute(HeroCharacteristics.Stat stat) {
			_heroRef.Get().Data.BaseStats[(int)stat] += 1;

			StatsChanged();
		}
		#endregion

		#region  DailyBonus
		public int SecondsToDailyBonusReward() {
			return Timer.GetSecondsLeft(TimerType.DailyBonus);
		}
		#endregion
		#region ranking collection
		/// <summary>
		/// Maps the two collection types to list positions 0 and 1; any other type gives -1, which
		/// every caller here answers with 0.
		/// </summary>
		private int CollectionIndex(CollectionsType type) {
			switch (type) {

				case CollectionsType.Collection1:
					return 0;
				case CollectionsType.Collection2:
					return 1;
			}
			return -1;
		}

		public int GetMaximalCollectionSlotNumber(CollectionsType type) {
			int index = CollectionIndex(type);
			var collections = _heroRef.Get().Data.Collections;
			if (index < 0 || index >= collections.Count) {
				return 0;
			}
			// The slot count is the number of upgrade entries stored for that collection.
			return collections[index].SlotsUpgrade.Count;
		}

		/// <summary>
		/// Slot numbers are 1-based, so slot 1 reads SlotsUpgrade[0]. An out-of-range collection or
		/// slot, or a missing hero, gives 0.
		/// </summary>
		public float GetCollectionSlotUpgrade(CollectionsType type, int slotNumber) {
			if (_heroRef.Get() == null) {
				return 0f;
			}


			int collectionindex = CollectionIndex(type);
			int slotindex = slotNumber - 1;

			var collections = _heroRef.Get().Data.Collections;
			if (collectionindex < 0 || collectionindex >= collections.Count) {
				return 0f;
			}

			if (slotindex < 0 || slotindex >= GetMaximalCollectionSlotNumber(type)) {
				return 0f;
			}

			return collections[collectionindex].SlotsUpgrade[slotindex];
		}

		public int GetCollectionUnlockedSlots(CollectionsType type) {
			int index = CollectionIndex(type);
			var collections = _heroRef.Get().Data.Collections;
			if (index < 0 || index >= collections.Count) {
				return 0;
			}
			return collections[index].UnlockedSlots;
		}

		/// <summary>
		/// Checks run in this order: feature unlocked, hero level meets the slot's required level,
		/// slot within the maximum, slots unlocked in sequence, and enough collection tokens. Level
		/// and slot counts come from GameMaster.Hero.Stats, not from this instance.
		/// </summary>
		public bool CollectionSlotCanBeUnlocked(CollectionsType type, int slotNumber) {

			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeaturesUnlock.TypeFromCollection(type)))
				return false;

			int lvlneeded = GameMaster.World.Config.GetCollectionSlotUnlockLevel(type, slotNumber);

			bool lvlenough = lvlneeded <= GameMaster.Hero.Stats.Level;
			if (!lvlenough) return false;

			int unlockedslots = GameMaster.Hero.Stats.GetCollectionUnlockedSlots(type);
			int maxslots = GameMaster.Hero.Stats.GetMaximalCollectionSlotNumber(type);

			// Slot numbers past the maximum are never reported as unlockable.
			if (slotNumber > maxslots) {
				return false;
			}

			// Only the next slot in sequence passes: with 2 slots open, only slotNumber 3 can be
			// unlocked.
			if (unlockedslots != slotNumber - 1) {
				return false;
			}

			int tokensinstock = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.GetCollectionCurrencyTemplateID(type));
			int cost = GameMaster.World.Config.GetCollectionUnlockCost(type);

			return tokensinstock >= cost;
		}
		#endregion

		#region items index

		public static int HERO_LEVEL_AFTER_INITIAL_TUTORIAL = 2;

		#endregion

		#region fake ranking
		RankingPosition _fakeRankingProfile;

		/// <summary>
		/// The profile is created once on first read, then its HeroId is overwritten with the
		/// current hero's ID on every read.
		/// </summary>
		public RankingPosition FakeRankingProfile {
			get {
				if (_fakeRankingProfile == null) {
					_fakeRankingProfile = DataObject<RankingPositionData>.Create<RankingPosition>(new RankingPositionData());
				}

				_fakeRankingProfile.Data.HeroId = (int)_heroRef.Get().ID;

				return _fakeRankingProfile;
			}
		}
		#endregion

		/// <summary>
		/// The new bits are written locally before the request, so later reads of Options show the
		/// change without waiting for the server.
		/// </summary>
		private void OnOptionsChanged(int options) {
			_heroRef.Get().Data.Options = options;
			GameMaster.Network.SendRequest(new UserSetOptionsRequest(options));
		}
	}
}

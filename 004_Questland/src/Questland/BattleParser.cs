/*
 * Turns a server battle response into a Battle.BattleInfo and hands it to StoreParsedData, which
 * by default sets GameMaster.World.CurrentBattleInfo. ParseData reads the "init" section for the
 * seed, turn settings and an expiry timer. It then builds attacker and defender waves through
 * ParseWarriorWaves and ParseWarriorStats, adds location info and rewards, and feeds the "log"
 * list to BattleSimParser. ParseWarriorStats fills one Warrior.Stats and then passes that same
 * object to helpers that add spells, passives, active buffs, bonuses and battle dots.
 * GameplaySettings.TestDots decides which tag or format several of these fields are read from, and
 * three virtual hooks let subclasses change the mode, the location step and where the result goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Tornelia.Stone;
using Tornelia.Questland.MVC;
using BattleSimulator = Tornelia.Questland.Battle2.BattleSimulator;
using static Questland.HeroCharacteristics;
using Battle = Tornelia.Questland.Battle;
using Items = Tornelia.Questland.Items;

namespace Questland {
	/// <summary>
	/// The NullData storage argument is never written; the parsed battle leaves only through
	/// StoreParsedData.
	/// </summary>
	public class BattleParser : Parser<NullRevertible, NullData> {
		/// <summary>
		/// One instance, reused by every ParseRewards call, turns the rewards "items" list into
		/// ItemData.
		/// </summary>
		private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

		protected override void ParseData(Dictionary<string, object> data, NullData storage) {
			// The whole response is serialized, not only "init", so RawData and the replay's
			// BattleInit both carry the log and rewards sections too.
			string rawData = JsonHelper.Serialize(data);
			var battleConfig = new Battle.BattleInfo.BattleConfig {
				RawData = rawData,
				ParserDelegate = BattleSimParser.ParseBattleSim,
				Replay = new BattleReplay { BattleInit = rawData }
			};

			// Without an "init" section nothing is stored, no event fires and any running
			// BattleFight timer is left as it was.
			Dictionary<string, object> init = ConvertToDict(TAG_INIT, data);
			if(init == null) {
				return;
			}
			TryParseType(TAG_SEED, init, ref battleConfig.CrossRandSeed);
			TryParseType(TAG_FIRST_TEAM, init, ref battleConfig.FirstTeam);
			TryParseType(TAG_TURNS_LIMIT, init, ref battleConfig.TurnsLimit);
			TryParseType(TAG_TURNS_SELECT_BONUS, init, ref battleConfig.TurnsSelectBonus);
			TryParseType(TAG_TURNS_DAMAGE_INCREMENT, init, ref battleConfig.TurnsDamageIncrement);

			int expirationSec = 0;
			TryParseType(TAG_TIME, init, ref expirationSec);
			// Example: expire_sec 60 read at SecondsSinceStartup 100 gives ExpireTimestamp 170
			// (100 + 60 + EXPIRE_TIMESTAMP_DELAY 10), while the timer itself fires after 60
			// seconds. The lambda captures this one battleParam object.
			if(expirationSec > 0) {
				double timestamp = Time.SecondsSinceStartup + expirationSec + EXPIRE_TIMESTAMP_DELAY;
				var battleParam = new BattleExpireParam {ExpireTimestamp = timestamp};
				Timer.ResetTimer(TimerType.BattleFight, expirationSec, () => { GameMaster.Events.Rise(GameEventType.BattleExpired, battleParam); });
			} else {
				// A missing, zero or negative expire_sec removes any BattleFight timer still
				// running from an earlier response.
				Timer.RemoveTimer(TimerType.BattleFight);
			}

			var firstTeam = ConvertToList(TAG_TEAM_1, init);
			var secondTeam = ConvertToList(TAG_TEAM_2, init);
			// This return comes after the timer has already been reset or removed, so a response
			// missing a team still changes the timer.
			if(firstTeam == null || secondTeam == null) {
				return;
			}
			List<List<IWarriorModel>> aWave;
			List<List<IWarriorModel>> dWave;
			ParseWarriorWaves(out aWave, firstTeam);
			ParseWarriorWaves(out dWave, secondTeam);

			// Empty waves are dropped here, so a team of [[a,b],"x",[c]] becomes two attacker
			// waves, [a,b] and [c]. ParseWarriorWaves keeps an empty list for every non-list
			// entry, which is why this filter is needed.
			battleConfig.AttackerWaves = aWave.Where(a => a.Count > 0).Select(a => a.ToArray()).ToArray();
			battleConfig.DefenderWaves = dWave.Where(a => a.Count > 0).Select(a => a.ToArray()).ToArray();

			// The replay copies the mode only after the hook has been called, so both always hold
			// the same value.
			battleConfig.Mode = CurrentMode();

			battleConfig.Replay.Mode = battleConfig.Mode;

			if(ShouldParseBattleLocationInfo()) {
				// Location, difficulty and stage come from the world's last visited battle
				// location, not from this response. The replay stores the difficulty cast to
				// BattleDifficulty.
				GameMaster.World.BattleLocations.GetLastLocationInfo(out battleConfig.LocationType, out battleConfig.Difficulty, out battleConfig.StageNumber);

				battleConfig.Replay.LocationType = battleConfig.LocationType;
				battleConfig.Replay.Difficulty = (BattleDifficulty)battleConfig.Difficulty;
				battleConfig.Replay.StageNumber = battleConfig.StageNumber;
			}

			// ParseRewards returns an empty list for a missing rewards section, so ToArray never
			// runs on null.
			List<Tornelia.Questland.Items.Reward> rewards = ParseRewards(ConvertToDict(TAG_REWARDS, data));
			battleConfig.Rewards = rewards.ToArray();

			// BattleInfo is built from the finished config before the log is parsed, because
			// ParseLog works on that built object.
			var battleInfo = new Battle.BattleInfo(battleConfig);
			var log = ConvertToList(TAG_LOG, data);
			if(log != null) {
				BattleSimParser.ParseLog(log, battleInfo);
			}

			StoreParsedData(battleInfo);
		}

		/// <summary>
		/// Default target for the parsed battle. Overrides can send it somewhere else instead of
		/// CurrentBattleInfo.
		/// </summary>
		protected virtual void StoreParsedData(Battle.BattleInfo battleInfo) {
			GameMaster.World.CurrentBattleInfo = battleInfo;
		}

		/// <summary>
		/// Default battle mode. It is written to both the config and the replay.
		/// </summary>
		protected virtual Battle.BattleModeType CurrentMode() {
			return Battle.BattleModeType.Campaign;
		}

		/// <summary>
		/// Return false to skip the location lookup. The config and replay then keep their initial
		/// location, difficulty and stage values.
		/// </summary>
		protected virtual bool ShouldParseBattleLocationInfo() {
			return true;
		}

		/// <summary>
		/// When the section is present, gold and exp rewards are always added first, even with an
		/// amount of 0. Item rewards follow in list order, and entries that are null or have
		/// TemplateID 0 are skipped.
		/// </summary>
		private List<Tornelia.Questland.Items.Reward> ParseRewards(Dictionary<string, object> rewardsData) {
			var rewards = new List<Tornelia.Questland.Items.Reward>();
			if(rewardsData == null) {
				return rewards;
			}

			int gold = 0;
			TryParseType(TAG_GOLD, rewardsData, ref gold);
			rewards.Add(new Tornelia.Questland.Items.Reward { TemplateID = (int)TemplateID.ResourceGold, Amount = gold });

			int exp = 0;
			TryParseType(TAG_EXP, rewardsData, ref exp);
			rewards.Add(new Tornelia.Questland.Items.Reward { TemplateID = (int)TemplateID.ResourceExp, Amount = exp });

			var itemsData = ConvertToList(TAG_ITEMS, rewardsData);
			if(itemsData == null) {
				return rewards;
			}

			var items = _templateRewardParser.ParseMultipleItems(itemsData, true);

			if(items == null) {
				return rewards;
			}

			for(int t = 0; t < items.Count; t++) {
				ItemData item = items[t];
				if(item == null || item.TemplateID == 0) {
					continue;
				}
				rewards.Add(new Tornelia.Questland.Items.Reward { TemplateID = (int)item.TemplateID, Amount = item.Amount });
			}
			return rewards;
		}

		/// <summary>
		/// Adds one wave list per team entry before reading that entry's contents, so wave i always
		/// matches team entry i. Entries that are not lists, and warriors that are not
		/// dictionaries, give empty or shorter waves instead of an error.
		/// </summary>
		private static void ParseWarriorWaves(out List<List<IWarriorModel>> result, List<object> team) {
			result = new List<List<IWarriorModel>>();
			if(team == null) {
				return;
			}
			for(int i = 0; i < team.Count; i++) {
				List<IWarriorModel> wave = new List<IWarriorModel>();
				result.Add(wave);

				List<object> warriors = ConvertToList(i, team);
				if(warriors == null) {
					continue;
				}
				for(int t = 0; t < warriors.Count; t++) {
					Dictionary<string, object> warriorData = ConvertToDict(t, warriors);
					if(warriorData == null) {
						continue;
					}
					Battle.Warrior.Stats stats = ParseWarriorStats(warriorData);
					if(stats != null) {
						wave.Add(new Battle.Warrior(stats));
					}
				}
			}
		}

		/// <summary>
		/// Raised once parsing is done, so listeners can react to the new battle.
		/// </summary>
		public override void NotifyFinished() {
			GameMaster.Events.Rise(GameEventType.NewBattles);
		}

		/// <summary>
		/// Returns null only for null input. Any dictionary gives a Stats object, even when none of
		/// its tags are present.
		/// </summary>
		public static Battle.Warrior.Stats ParseWarriorStats(Dictionary<string, object> data) {
			if(data == null) {
				return null;
			}

			Battle.Warrior.Stats result = new Battle.Warrior.Stats();

			TryParseType(TAG_ID, data, ref result.ID);
			TryParseType(TAG_HP_MAX, data, ref result.HPMax);
			TryParseType(TAG_HP_INITIAL, data, ref result.HPInitial);
			TryParseType(TAG_SHIELD, data, ref result.Shield);
			TryParseType(TAG_SHIELD_MAX, data, ref result.ShieldMax);
			TryParseType(TAG_POSITION, data, ref result.Position);
			TryParseType(TAG_BATTLE_LINE, data, ref result.BattleLine);
			TryParseType(TAG_WAIT, data, ref result.Wait);
			TryParseType(TAG_WAIT2, data, ref result.Wait2);
			// Under TestDots the level comes from "lvl" and the attack from "attack"; otherwise
			// they come from "blvl" and "damage".
			if(GameplaySettings.TestDots.Get()) {
				TryParseType(TAG_WARRIOR_LVL, data, ref result.Level);
			} else {
				TryParseType(TAG_BOSS_LEVEL, data, ref result.Level);
			}
			TryParseType(TAG_WAIT_INITIAL, data, ref result.WaitInitial);
			TryParseType(TAG_ACTION_POINTS, data, ref result.ActionPoints);
			TryParseType(TAG_BONUS_POINTS, data, ref result.BonusPoints);
			TryParseType(TAG_LIVES, data, ref result.Lives);
			TryParseType(TAG_GRAPHIC_ID, data, ref result.GraphicID);
			TryParseType(TAG_GRAPHIC_SCALE, data, ref result.GraphicScale);
			TryParseType(TAG_NAME, data, ref result.Name);
			if(GameplaySettings.TestDots.Get()) {
				TryParseType(TAG_ATTACK, data, ref result.Attack);
			} else {
				TryParseType(TAG_DAMAGE, data, ref result.Attack);
			}
			TryParseType(TAG_DEFENCE, data, ref result.Defense);
			TryParseType(TAG_MAGIC, data, ref result.Magic);
			TryParseType(TAG_CRIT, data, ref result.CritPct);
			TryParseType(TAG_CRIT_VAL, data, ref result.CritMultiplier);
			TryParseType(TAG_DODGE, data, ref result.DodgePct);
			TryParseEnum(TAG_AI, data, ref result.AI, ServerDictionary.GetWarriorAI);
			TryParseEnum(TAG_SEX, data, ref result.Gender, ServerDictionary.Gender);
			TryParseType(TAG_AVATAR_ID, data, ref result.AvatarID);

			TryParseType(TAG_DOT_POWERUP_COLOR, data, ref result.DotPowerUpColor);
			TryParseType(TAG_DOT_POWERUP_VALUE, data, ref result.DotPowerUpValue);

			// Missing-data warnings are switched off only around the immunity lookup. Afterwards
			// the flag is set back to true, whatever value it had before this call.
			ServerDictionary.WarnAboutMissingData = false;
			TryParseEnum(TAG_FIGHTER_IMMUNITY, data, ref result.Immunity, ServerDictionary.GetWarriorImmunity);
			ServerDictionary.WarnAboutMissingData = true;

			// The helpers run in this order and all write into the same result. The short "askl"
			// updates are stored apart from the full "askills" list and do not change it.
			ParseSpells(ConvertToList(TAG_SPELLS, data), result);
			ParsePassives(ConvertToList(TAG_PASSIVES, data), result);
			ParseUpdatedSpells(ConvertToList(TAG_SPELLS_SHORT, data), result);
			ParsePassivesActive(ConvertToList(TAG_PASSIVES_ACTIVE, data), result);
			ParseBonusActive(ConvertToList(TAG_BONUS_ACTIVE, data), result);

			ParseBattleDots(data, result);

			return result;
		}

		/// <summary>
		/// Reads the "balls" string only under TestDots. The format is two equal-length rows of
		/// single digits, split by '|'. Example: " |12|30| " is trimmed to "12|30", which gives a
		/// 2x2 grid of PetOne, PetTwo, PetThree, Unknown.
		/// </summary>
		private static void ParseBattleDots(Dictionary<string, object> data, Battle.Warrior.Stats stats) {
			if(!GameplaySettings.TestDots.Get()) {
				return;
			}
			string raw = null;
			if(!TryParseType(TAG_BATTLE_DOTS, data, ref raw) || String.IsNullOrEmpty(raw)) {
				return;
			}
			raw = raw.Trim();
			// Outer '|' characters are removed only after the whitespace trim. Leading or trailing
			// pipes would otherwise give empty rows and fail the two-row check.
			raw = raw.Trim('|');
			var rows = raw.Split('|');
			// "1|2|3" or a string with no '|' is logged and leaves BattleDots unchanged.
			if(rows.Length != 2) {
				GLog.Error("wrong number of battle dots", raw);
				return;
			}
			if(rows[0].Length != rows[1].Length) {
				GLog.Error("number of battle dots is not equal in both rows");
				return;
			}
			int cols = rows[0].Length;
			stats.BattleDots = new GearItem.EquipSlot[2, cols];
			for(int r = 0; r < 2; r++) {
				for(int c = 0; c < cols; c++) {
					int number;
					// A non-digit character is logged, and its cell keeps the array's default enum
					// value. Parsing goes on with the next cell.
					if(Int32.TryParse(rows[r][c].ToString(), out number)) {
						stats.BattleDots[r, c] = ConvertDotSlot(number);
					} else {
						GLog.Error("cannot parse battle dot type");
					}
				}
			}
		}

		/// <summary>
		/// Only digits 1 to 3 name a pet slot; 0 and 4 to 9 map to Unknown.
		/// </summary>
		private static GearItem.EquipSlot ConvertDotSlot(int number) {
			switch(number) {
				case 1: return GearItem.EquipSlot.PetOne;
				case 2: return GearItem.EquipSlot.PetTwo;
				case 3: return GearItem.EquipSlot.PetThree;
				default: return GearItem.EquipSlot.Unknown;
			}
		}

		/// <summary>
		/// Appends to any spells already on storage, one per valid dictionary entry. For each spell
		/// the array is copied to a list and rebuilt, so the order of the input is kept.
		/// </summary>
		private static void ParseSpells(List<object> data, Battle.Warrior.Stats storage) {
			if(data == null) {
				return;
			}
			for(int s = 0; s < data.Count; s++) {
				Dictionary<string, object> spellData = ConvertToDict(s, data);
				if(spellData == null) {
					continue;
				}
				Battle.Spell.InitialStats stats = new Battle.Spell.InitialStats();

				TryParseType(TAG_SPELL_ID, spellData, ref stats.ID);
				TryParseType(TAG_SPELL_NAME, spellData, ref stats.Name);
				TryParseType(TAG_SPELL_DESC, spellData, ref stats.Description);
				TryParseType(TAG_SPELL_WAIT, spellData, ref stats.Wait);
				// TAG_SPELL_COOLDOWN and TAG_SPELL_COOLDOWN_INITIAL are both "cd", so
				// CooldownRequired and CooldownCurrent get the same value.
				TryParseType(TAG_SPELL_COOLDOWN, spellData, ref stats.CooldownRequired);
				TryParseType(TAG_SPELL_COOLDOWN_INITIAL, spellData, ref stats.CooldownCurrent);
				TryParseType(TAG_SPELL_AP, spellData, ref stats.ActionPointsRequired);
				TryParseEnum(TAG_SPELL_TARGET, spellData, ref stats.Target, ServerDictionary.GetSpellTarget);
				// Under TestDots "eff" is read as raw effect attributes; otherwise it is mapped to
				// the Effect enum through ServerDictionary.
				if(GameplaySettings.TestDots.Get()) {
					TryParseType(TAG_SPELL_EFFECT, spellData, ref stats.EffectAttributes);
				} else {
					TryParseEnum(TAG_SPELL_EFFECT, spellData, ref stats.Effect, ServerDictionary.GetSpellEffect);
				}
				TryParseType(TAG_SPELL_VALUE, spellData, ref stats.Value);
				TryParseType(TAG_SPELL_GROW, spellData, ref stats.Grow);
				TryParseType(TAG_SPELL_MULTI, spellData, ref stats.Multiplier);
				TryParseBoolFromInt(TAG_SPELL_ON_DEAD, spellData, ref stats.IsUsedOnDead);
				TryParseType(TAG_SPELL_REQ_LVL, spellData, ref stats.LevelRequired);

				// A missing "disabled" tag leaves 0, so the spell counts as active. Any non-zero
				// value turns it off.
				int disabled = 0;
				TryParseType(TAG_SPELL_DISABLED, spellData, ref disabled);
				stats.IsActive = disabled == 0;

				var spells = storage.Spells != null? storage.Spells.ToList() : new List<ISpellModel>();
				spells.Add(new Battle.Spell(stats));

				storage.Spells = spells.ToArray();
			}
		}

		/// <summary>
		/// Each entry is a positional list [id, cooldown, _, value], and index 2 is not read.
		/// Example: [12, 3, 0, 40] stores a spell with ID 12, CooldownCurrent 3 and Value 40 under
		/// key 12. A later entry with the same id replaces an earlier one.
		/// </summary>
		private static void ParseUpdatedSpells(List<object> data, Battle.Warrior.Stats storage) {
			if(data == null) {
				return;
			}
			for(int i = 0; i < data.Count; i++) {
				List<object> elementData = ConvertToList(i, data);
				if(elementData == null) {
					continue;
				}

				Battle.Spell.InitialStats stats = new Battle.Spell.InitialStats();

				TryParseFromList(0, elementData, ref stats.ID);
				TryParseFromList(1, elementData, ref stats.CooldownCurrent);
				TryParseFromList(3, elementData, ref stats.Value);

				storage.SpellsStatsUpdate[stats.ID] = new Battle.Spell(stats);
			}
		}

		/// <summary>
		/// Passives are keyed by ID, so a repeated id keeps only the last entry.
		/// </summary>
		private static void ParsePassives(List<object> data, Battle.Warrior.Stats storage) {
			if(data == null) {
				return;
			}
			for(int p = 0; p < data.Count; p++) {
				Dictionary<string, object> passiveData = ConvertToDict(p, data);
				if(passiveData == null) {
					continue;
				}
				Battle.PassiveEffect.InitialStats stats = new Battle.PassiveEffect.InitialStats();

				TryParseType(TAG_PASSIVE_ID, passiveData, ref stats.ID);
				TryParseType(TAG_PASSIVE_NAME, passiveData, ref stats.Name);
				TryParseType(TAG_PASSIVE_DESC, passiveData, ref stats.Description);
				if(!GameplaySettings.TestDots.Get()) {
					TryParseEnum(TAG_PASSIVE_EFFECT, passiveData, ref stats.Effect, ServerDictionary.GetPassiveEffect);
				} else {
					TryParseType(TAG_PASSIVE_EFFECT, passiveData, ref stats.EffectAttributes);
				}
				TryParseEnum(TAG_PASSIVE_TRIGGER, passiveData, ref stats.Trigger, ServerDictionary.GetPassiveTrigger);
				TryParseType(TAG_PASSIVE_CHANCE, passiveData, ref stats.Chance);
				TryParseType(TAG_PASSIVE_DURATION, passiveData, ref stats.Duration);
				TryParseType(TAG_PASSIVE_VALUE, passiveData, ref stats.Value);
				// Cost comes from "price". "format" is tried only when "price" could not be
				// parsed.
				if(!TryParseType(TAG_BONUS_PRICE, passiveData, ref stats.Cost)) {
					TryParseType(TAG_BONUS_FORMAT, passiveData, ref stats.Cost);
				}
				TryParseType(TAG_PASSIVE_ASSET, passiveData, ref stats.AnimationAssetID);

				storage.Passives[stats.ID] = new Battle.PassiveEffect(stats);
			}
		}

		/// <summary>
		/// Reads one positional entry [id, effect, value, duration]. Under TestDots the effect is a
		/// string converted with EnumHelper.FromString to BuffEffect; otherwise it is a server code
		/// mapped through ServerDictionary to Effect.
		/// </summary>
		private static void ParseSinglePassiveActive(List<object> passiveData, Battle.PassiveEffect.InitialStats stats) {
			if(passiveData == null) {
				return;
			}
			if(GameplaySettings.TestDots.Get()) {
				TryParseFromList(0, passiveData, ref stats.ID);
				string effect = null;
				TryParseFromList(1, passiveData, ref effect);
				stats.Buff = EnumHelper.FromString<BattleSimulator.BuffEffect>(effect);
				TryParseFromList(2, passiveData, ref stats.Value);
				TryParseFromList(3, passiveData, ref stats.Duration);
			} else {
				TryParseFromList(0, passiveData, ref stats.ID);
				TryParseEnumFromList(1, passiveData, ref stats.Effect, ServerDictionary.GetPassiveEffect);
				TryParseFromList(2, passiveData, ref stats.Value);
				TryParseFromList(3, passiveData, ref stats.Duration);
			}
		}

		/// <summary>
		/// Active buffs ("buf") are keyed by ID, so a repeated id overwrites the earlier one.
		/// </summary>
		private static void ParsePassivesActive(List<object> data, Battle.Warrior.Stats storage) {
			if(data == null || storage == null) {
				return;
			}
			for(int p = 0; p < data.Count; p++) {
				List<object> passiveData = ConvertToList(p, data);
				if(passiveData == null) {
					continue;
				}
				Battle.PassiveEffect.InitialStats stats = new Battle.PassiveEffect.InitialStats();
				ParseSinglePassiveActive(passiveData, stats);

				storage.PassivesActive[stats.ID] = new Battle.PassiveEffect(stats);
			}
		}

		/// <summary>
		/// Uses the same entry format as active buffs, but appends to Bonuses. Repeated ids are all
		/// kept, in input order.
		/// </summary>
		private static void ParseBonusActive(List<object> data, Battle.Warrior.Stats storage) {
			if(data == null || storage == null) {
				return;
			}
			for(int p = 0; p < data.Count; p++) {
				List<object> passiveData = ConvertToList(p, data);
				if(passiveData == null) {
					continue;
				}
				Battle.PassiveEffect.InitialStats stats = new Battle.PassiveEffect.InitialStats();
				ParseSinglePassiveActive(passiveData, stats);

				storage.Bonuses.Add(new Battle.PassiveEffect(stats));
			}
		}

		/// <summary>
		/// Several tags share a key string (id, name, desc, ap, eff, val, cd). This works because
		/// each is looked up in a different dictionary: battle init, warrior, spell or passive.
		/// </summary>
		private const string TAG_ID = "id";
		private const string TAG_SEED = "seed";
		private const string TAG_FIRST_TEAM = "first_team";
		private const string TAG_TURNS_LIMIT = "turns_limit";
		private const string TAG_TURNS_SELECT_BONUS = "turns_select_dialogue";
		private const string TAG_TURNS_DAMAGE_INCREMENT = "turns_damage_increment";
		private const string TAG_LOG = "log";

		private const string TAG_HP_MAX = "hp";
		private const string TAG_HP_INITIAL = "hp0";
		private const string TAG_SHIELD = "shield";
		private const string TAG_SHIELD_MAX = "shield0";
		private const string TAG_POSITION = "pos";
		private const string TAG_BATTLE_LINE = "back";
		private const string TAG_WARRIOR_LVL = "lvl";
		private const string TAG_WAIT = "w";
		private const string TAG_WAIT2 = "w2";
		private const string TAG_WAIT_INITIAL = "w0";
		private const string TAG_ACTION_POINTS = "ap";
		private const string TAG_BONUS_POINTS = "bp";
		private const string TAG_LIVES = "lives";
		private const string TAG_GRAPHIC_ID = "graphic";
		private const string TAG_GRAPHIC_SCALE = "scale";
		private const string TAG_NAME = "name";
		private const string TAG_INIT = "init";
		private const string TAG_TEAM_1 = "team1";
		private const string TAG_TEAM_2 = "team2";
		private const string TAG_DAMAGE = "damage";
		private const string TAG_ATTACK = "attack";
		private const string TAG_DEFENCE = "defence";
		private const string TAG_MAGIC = "magic";
		private const string TAG_CRIT = "crit";
		private const string TAG_CRIT_VAL = "crit_val";
		private const string TAG_DODGE = "dodge";
		private const string TAG_TIME = "expire_sec";
		private const string TAG_AI = "ai";
		private const string TAG_SEX = "sex";
		private const string TAG_BOSS_LEVEL = "blvl";
		private const string TAG_AVATAR_ID = "avatar";

		private const string TAG_REWARDS = "battle_rewards";
		private const string TAG_GOLD = "gold";
		private const string TAG_EXP = "exp";
		private const string TAG_ITEMS = "items";

		private const string TAG_SPELLS = "askills";
		private const string TAG_SPELLS_SHORT = "askl";
		private const string TAG_SPELL_ID = "id";
		private const string TAG_SPELL_NAME = "name";
		private const string TAG_SPELL_DESC = "desc";
		private const string TAG_SPELL_COOLDOWN = "cd";
		private const string TAG_SPELL_COOLDOWN_INITIAL = "cd";
		private const string TAG_SPELL_AP = "ap";
		private const string TAG_SPELL_TARGET = "dst";
		private const string TAG_SPELL_EFFECT = "eff";
		private const string TAG_SPELL_VALUE = "val";
		private const string TAG_SPELL_GROW = "grow";
		private const string TAG_SPELL_ON_DEAD = "on_dead";
		private const string TAG_SPELL_DISABLED = "disabled";
		private const string TAG_SPELL_REQ_LVL = "req_lvl";
		private const string TAG_SPELL_MULTI = "mmul";
		private const string TAG_SPELL_WAIT = "wt";

		private const string TAG_PASSIVES = "pskills";
		private const string TAG_PASSIVES_ACTIVE = "buf";
		private const string TAG_PASSIVE_ID = "id";
		private const string TAG_PASSIVE_NAME = "name";
		private const string TAG_PASSIVE_DESC = "desc";
		private const string TAG_PASSIVE_EFFECT = "eff";
		private const string TAG_PASSIVE_TRIGGER = "trigger";
		private const string TAG_PASSIVE_CHANCE = "ch";
		private const string TAG_PASSIVE_DURATION = "dur";
		private const string TAG_PASSIVE_VALUE = "val";
		private const string TAG_BONUS_PRICE = "price";
		private const string TAG_BONUS_FORMAT = "format";
		private const string TAG_PASSIVE_ASSET = "asset";
		private const string TAG_BONUS_ACTIVE = "buf2";
		
		private const string TAG_BATTLE_DOTS = "balls";

		private const string TAG_DOT_POWERUP_COLOR = "en_c";
		private const string TAG_DOT_POWERUP_VALUE = "en_p";

		private const string TAG_FIGHTER_IMMUNITY = "immunity";

		/// <summary>
		/// Seconds added to the ExpireTimestamp sent with BattleExpired only. The timer duration
		/// itself is not extended.
		/// </summary>
		private const int EXPIRE_TIMESTAMP_DELAY = 10;
	}
}

/*
 * Reads a battle simulator log and replays it into a BattleInfo as a series of Attack records.
 * ParseBattleSim finds battle_sim.log, and ParseLog walks its entries in order and sends each one
 * to a parser chosen by its type code. Those parsers turn stats dictionaries and "key=value"
 * tokens into attacks through the shared ParseAttack. Order matters: info entries set the Turn and
 * Wave that later attacks are stamped with, and a skill entry leaves its skill and merged-dot
 * values for the effect entries after it. The instance ParseData does nothing, so all work goes
 * through the static methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Network;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using Battle = Tornelia.Questland.Battle;

namespace Questland
{
    public class BattleSimParser: Parser<NullRevertible, NullData>
    {
        public override void NotifyFinished() { }

        protected override void ParseData(Dictionary<string, object> data, NullData storage) { }

		public static void ParseBattleSim(Dictionary<string, object> data, BattleInfo battleInfo)
		{
			// Expects data["battle_sim"]["log"]. If either level is missing, an error is logged
			// and nothing is added to battleInfo.
			Dictionary<string, object> battleSimData = ConvertToDict("battle_sim", data);
			if (battleSimData == null)
            {
                GLog.Error("missing battle_sim tag");
                return;
            }

			List<object> logData = ConvertToList("log", battleSimData);
			if (logData == null)
			{
				GLog.Error("missing log tag");
				return;
			}

			ParseLog(logData, battleInfo);
		}

        public static void ParseLog(List<object> data, BattleInfo battleInfo)
        {
            if (data == null || battleInfo == null) { return; }

            // These values carry over between entries. An "S" entry sets all three, "E" and "PE"
            // keep the skill IDs but drop the merged dots, and every other type clears all three.
            // For the sequence S, E, E, A, the first E gets the skill asset and merged dots, the
            // second E gets only the skill IDs, and A starts clean.
            int lastSkillID = 0;
            int lastUsedSkillID = 0;
            int? lastDotsMerged = null;

            int entriesCount = data.Count;
            for (int i = 0; i < entriesCount; i++)
            {
                string type = null;
                // Item 0 of each entry is its type code. An entry that is not a list is skipped
                // before the clearing below, so the carried skill state survives it.
                List<object> logEntry = ConvertToList(i, data);
                if (logEntry == null) { continue; }
                TryParseFromList(0, logEntry, ref type);

                var clearSkill = true;
                var clearMerge = true;
                switch (type)
                {
                    case "B"  : ParseInfo(logEntry, battleInfo); break;          // info 
                    case "A"  : ParseAttack(logEntry, battleInfo); break;        // normal attack
                    case "W"  : ParseWait(logEntry, battleInfo); break;          // wait
                    case "I"  : ParseStats(logEntry, battleInfo); break;         // stats info
                    case "D"  : ParseBonus(logEntry, battleInfo); break;         // bonus choice
                    case "S"  : lastUsedSkillID = ParseAbilitySkill(logEntry, battleInfo, out lastSkillID, out lastDotsMerged); clearSkill = false; clearMerge = false; break; // skills with log entry
                    // Neither E nor PE leaves clearMerge false, so only the first effect after a
                    // skill inherits its merged dots.
                    case "E"  : ParseAttackEffect(logEntry, battleInfo, lastSkillID, lastDotsMerged, lastUsedSkillID); clearSkill = false; break;            // skills effecting targets
                    case "PE" : ParseAttackEffect(logEntry, battleInfo, lastSkillID, lastDotsMerged, lastUsedSkillID); clearSkill = false; break;            // passive effects messages

                    // Unknown codes are dropped. The warning appears only when
                    // GameplaySettings.IsEditor() is true.
                    default   : if(GameplaySettings.IsEditor()) GLog.Warning("unknown battle sim entry, type: " + type); break;
                }
                
                if(clearSkill) { lastSkillID = 0; lastUsedSkillID = 0; }
                if(clearMerge) { lastDotsMerged = null; }
            }
        }
        
        private static void ParseBonus(List<object> data, BattleInfo battleInfo)
        {
			// Item 1 lists the offered bonuses, each as [effect name, value, cost, duration]. The
			// effect name is mapped through ServerDictionary.GetPassiveEffect.
			List<object> dataHeroes = ConvertToList(1, data);
			if (dataHeroes == null) { return; }

            List<IWarriorModel> attackers = battleInfo.GetAllAttackers();
            // The choice is credited to the first attacker in battleInfo. If there are no
            // attackers, the whole entry is dropped.
            IWarriorModel warrior = (attackers != null && attackers.Count > 0) ? attackers[0] : null;
            if (warrior == null) { GLog.Warning("cannot find attacker for bonus choice"); return; }
			
			List<IPassiveEffectModel> bonusChoice = new List<IPassiveEffectModel>();
            
            int heroesCount = dataHeroes.Count;
            for (int i = 0; i < heroesCount; i++)
            {
                var entry = Converter.ConvertToObject<List<object>>(dataHeroes[i]);
                if (entry == null) { continue; }
 
                Battle.PassiveEffect.InitialStats stats = new Battle.PassiveEffect.InitialStats();
				TryParseEnumFromList(0, entry, ref stats.Effect, ServerDictionary.GetPassiveEffect);
                TryParseFromList(1, entry, ref stats.Value);
                TryParseFromList(2, entry, ref stats.Cost);
                TryParseFromList(3, entry, ref stats.Duration);
                bonusChoice.Add(new Battle.PassiveEffect(stats));
            }

			// A Bonus attack has no defenders and carries the options through SetBonusesToChoose.
			Attack attack = new Attack(AttackType.Bonus,
				new Attack.AttackerInfo { ID = warrior.InitialStats.ID },
				new Attack.DefenderInfo[0],
				battleInfo.Turn, battleInfo.Wave);
			
			attack.SetBonusesToChoose(bonusChoice);
			battleInfo.AddAttack(attack);
        }
        
        private static void ParseAttack(List<object> data, BattleInfo battleInfo)
        {
			// Item 1 holds the attacker stats, item 2 the defender stats and item 3 the token
			// list. Passing Unknown lets ParseAttack choose Spell or Attack depending on whether a
			// positive "+skl" ID was read.
			Battle.Warrior.Stats attackerStats = BattleParser.ParseWarriorStats(ConvertToDict(1, data));
            if (attackerStats == null) { GLog.Error("missing attacker stats", data != null ? JsonHelper.Serialize(data) : "<empty data>"); return; }
			
			Battle.Warrior.Stats defenderStats = BattleParser.ParseWarriorStats(ConvertToDict(2, data)); // defender may become null
			List<object> logEntry = ConvertToList(3, data);
			
			Attack attack = ParseAttack(attackerStats, defenderStats, logEntry, battleInfo.Turn, battleInfo.Wave, AttackType.Unknown, 0, null);
			
			battleInfo.AddAttack(attack);
        }

		
		
		/// <summary>
		/// Returns the ID of the cast skill, which the following effect entries carry.
		/// </summary>
		private static int ParseAbilitySkill(List<object> data, BattleInfo battleInfo, out int skillID, out int? mergedDots)
        {
            skillID = 0;
            mergedDots = null;
			
			Battle.Warrior.Stats attackerStats = BattleParser.ParseWarriorStats(ConvertToDict(1, data));
            if (attackerStats == null) { GLog.Error("missing attacker stats in pet skill parsing", data != null ? JsonHelper.Serialize(data) : "<empty data>"); return 0; }

			// "+pos=N" is the position of the target the player chose (0 when the simulator picks
			// it); the skill is logged against that defender of the current wave.
			int position = 0;
			// For example, "+pos=3" picks the defender with Position 3 in battleInfo.Wave. A
			// missing or unparsable value leaves position at 0, so no defender is looked up. The
			// token also reaches ParseAttack, where it matches no key.
			string pos = data.OfType<string>().FirstOrDefault(value => value.StartsWith("+pos="));
			if (pos != null) int.TryParse(pos.Substring(5), out position);
			IWarriorModel[] defenders = position > 0 ? battleInfo.GetDefendersInWave(battleInfo.Wave) : null;
			IWarriorModel chosen = defenders != null ? defenders.FirstOrDefault(d => d.InitialStats.Position == position) : null;

			// Here the tokens start at item 2 and the type is always Spell. With no chosen
			// defender, the attack gets a null defender list.
			Attack attack = ParseAttack(attackerStats, chosen != null ? chosen.InitialStats : null, data.GetRange(2, data.Count - 2), battleInfo.Turn, battleInfo.Wave, AttackType.Spell, 0, null);
			
            Attack.AttackerInfo attacker = attack.GetAttacker();
            PetSkill activePetSkill = GameMaster.World.AbilitiySkills.GetSkill(attacker.UsedAttackID);
            // skillID is the graphics ID of the skill's animation bundle, or 0 when the skill or
            // bundle is not found. The return value is the skill's own ID, so the caller tracks
            // both.
            skillID = activePetSkill?.GetSkillAnimationBundleInfo()?.GraphicsId ?? 0;
            mergedDots = attacker.DotsMerged;
            
            // The skill entry goes to BattlePlayerLog, not battleInfo. Only the effect entries
            // after it become attacks in battleInfo.
            BattlePlayerLog.AppendAttack(attack);
            return attacker.UsedAttackID;
		}
		
		private static void ParseAttackEffect(List<object> data, BattleInfo battleInfo, int lastSkillAssetID, int? lastMergedDots, int lastUsedSkillID)
        {
			Battle.Warrior.Stats attackerStats = BattleParser.ParseWarriorStats(ConvertToDict(1, data));
            if (attackerStats == null) { GLog.Error("missing attacker stats in effect parsing", data != null ? JsonHelper.Serialize(data) : "<empty data>"); return; }
            
			Battle.Warrior.Stats defenderStats = BattleParser.ParseWarriorStats(ConvertToDict(2, data));
            if (defenderStats == null) { GLog.Error("missing defender stats in effect parsing", data != null ? JsonHelper.Serialize(data) : "<empty data>"); return; }

			// Both stats are required and the tokens start at item 3. Without an "asset" token,
			// lastSkillAssetID is used, and without a "+move" token, lastMergedDots is used.
			Attack attack = ParseAttack(attackerStats, defenderStats, data.GetRange(3, data.Count - 3), battleInfo.Turn, battleInfo.Wave, AttackType.Spell, lastSkillAssetID, lastMergedDots);
			// An effect is the work of the skill cast before it, unless it names its own.
			if (attack.GetAttacker().UsedAttackID == 0) attack.GetAttacker().UsedAttackID = lastUsedSkillID;
			
			battleInfo.AddAttack(attack);
        }
        
        private static void ParseStats(List<object> data, BattleInfo battleInfo)
        {
			// Every item after the type code that parses as warrior stats becomes a separate Info
			// attack, with its HP set to that warrior's HPMax.
			for (int i = 1; i < data.Count; i++)
			{
				Battle.Warrior.Stats stats = BattleParser.ParseWarriorStats(ConvertToDict(i, data));
				if (stats == null) { continue; }
				
				battleInfo.AddAttack(new Attack(AttackType.Info,
				                                new Attack.AttackerInfo { ID = stats.ID, HPAfterAttack = stats.HPMax, StatsAfterAttack = stats },
				                                new Attack.DefenderInfo[0],
				                                battleInfo.Turn, battleInfo.Wave));
            }
        }

        
        private static Attack ParseAttack(Battle.Warrior.Stats attackerStats, Battle.Warrior.Stats defenderStats, List<object> data, int turn, int wave, AttackType forceType, int lastSkillAssetID, int? lastMergedDots)
        {
			// HP after the attack starts at HPMax, and the token loop never changes it.
			Attack.AttackerInfo attacker = new Attack.AttackerInfo
			{
				ID = attackerStats.ID,
				HPAfterAttack = attackerStats.HPMax,
				StatsAfterAttack = attackerStats
			};
			
			Attack.DefenderInfo defender = new Attack.DefenderInfo
			{
				ID = (defenderStats != null) ? defenderStats.ID : 0,
                HPAfterAttack  = (defenderStats != null) ? defenderStats.HPMax : 0L,
                StatsAfterAttack = defenderStats
			};
			
            int assetID = 0;
			if (data != null)
			{
				int parts = data.Count;
				for (int i = 0; i < parts; ++i)
				{
					string value = data[i] as string;
					if (value == null) { continue; }
					string[] part = value.Split('=');
					if (part.Length < 1) { continue; }
					switch (part[0])
					{
                        case "flow" :
						{
							// For example, "flow=3,1" gives HitCounter 3 and TargetType 1.
							string[] subValues = part[1].Trim().Split(',');
							TryParseFromArray(0, subValues, ref attacker.HitCounter);
							TryParseFromArray(1, subValues, ref attacker.TargetType);
							break;
						}

                        case "+move" :
						{
							int dotsMerged = 0;
							// An unparsable count still sets DotsMerged, as 0. That blocks the
							// fallback to lastMergedDots below.
							TryParseFromArray(1, part, ref dotsMerged);
							attacker.DotsMerged = dotsMerged;
							break;
						}
						
                        case "asset" : TryParseFromArray(1, part, ref assetID); break;
                        case "+skl" : TryParseFromArray(1, part, ref attacker.UsedAttackID); break;
                        
						case "+leach" : TryParseFromArray(1, part, ref attacker.Leach); break;
						case "+heal" :
                        case "heal" : TryParseFromArray(1, part, ref attacker.Heal); break;

                        case "+passive":
                        case "passive":
                            ParsePassive(part[1], attacker);
                            break;

						// Damage, crit, dodge, stun and "-passive" all describe the defender, even
						// for keys that start with "+".
						case "+dmg" : TryParseFromArray(1, part, ref defender.DamageInitial); break;
						case "-dmg" : TryParseFromArray(1, part, ref defender.DamageAcquired); break;

						case "+crit" : defender.IsCritical = true; break;

						case "-dodge" : defender.Defense = DefenseType.Dodge; break;

						case "-stun" : TryParseFromArray(1, part, ref defender.Stun); break;

                        case "-passive":
                            ParsePassive(part[1], defender);
                            break;
					}
				}
			}

            var hasSkill = attacker.UsedAttackID > 0;
            if (attacker.DotsMerged == null && lastMergedDots != null)
            {
                attacker.DotsMerged = lastMergedDots;
            }
			
			// The type is forceType unless that is Unknown; otherwise it is Spell when "+skl" gave
			// a positive ID and Attack when it did not. The defender list is null without defender
			// stats. The asset falls back to lastSkillAssetID when no non-zero "asset" was read.
			var attack = new Attack((forceType != AttackType.Unknown) ? forceType : hasSkill ? AttackType.Spell : AttackType.Attack,
				attacker,
                defenderStats != null ? new [] { defender } : null,
				turn, wave, (assetID != 0) ? assetID : lastSkillAssetID);
			
			return attack;
        }
		
		private static void ParsePassive(string info, Attack.ParticipantInfo storage)
		{
			if (info == null || storage == null) { return; }
			
			// Items are read by position from the text after "passive=": 0 is the ID, 1 the effect
			// name, 3 the value and 4 the duration. Item 2 is never read.
			List<object> data = new List<object>(info.Split(','));
            Battle.PassiveEffect.InitialStats stats = new Battle.PassiveEffect.InitialStats();
			TryParseFromList(0, data, ref stats.ID);
			TryParseEnumFromList(1, data, ref stats.Effect, ServerDictionary.GetPassiveEffect);
            TryParseFromList(3, data, ref stats.Value);
            TryParseFromList(4, data, ref stats.Duration);
			storage.PassivesActivated.Add(new Battle.PassiveEffect(stats));
		}
        
        private static void ParseWait(List<object> data, BattleInfo battleInfo)
        {
			// A missing attacker drops the entry without a log message. Wait entries never carry a
			// defender.
			Battle.Warrior.Stats attackerStats = BattleParser.ParseWarriorStats(ConvertToDict(1, data));
            if (attackerStats == null) { return; }
			
			List<object> logEntry = ConvertToList(2, data);
			Attack attack = ParseAttack(attackerStats, null, logEntry, battleInfo.Turn, battleInfo.Wave, AttackType.Wait, 0, null);
			
			battleInfo.AddAttack(attack);
        }
        
        private static void ParseInfo(List<object> data, BattleInfo battleInfo)
        {
            if (data == null) { return; }
             
            int entriesCount = data.Count;
            // Tokens without "=" are skipped. "turns" and "wave" set the Turn and Wave that every
            // later entry is stamped with, until another info entry changes them.
            for (int i = 0; i < entriesCount; i++)
            {
                string value = data[i] as string;
                if (value == null) { continue; }
                string[] part = value.Split('=');
                if (part.Length < 2) { continue; }
                switch (part[0])
                {
                    case "turns" : Converter.TryConvert((object)part[1], ref battleInfo.Turn); break;
                    case "wave" : Converter.TryConvert((object)part[1], ref battleInfo.Wave); break;

					case "end" :
						int result = 0;
						if (Converter.TryConvert((object)part[1], ref result))
						{
							// "end=1" sets Win, "end=2" sets Lost, and any other number sets Draw.
							// A non-numeric value leaves the result untouched and skips
							// UpdateResult.
							switch (result)
							{
								case 1 : battleInfo.Config.Result = Battle.BattleResultType.Win; break;
								case 2 : battleInfo.Config.Result = Battle.BattleResultType.Lost; break;
								default : battleInfo.Config.Result = Battle.BattleResultType.Draw; break;
							}

							// everything is set from server, update back fast
							battleInfo.UpdateResult();
						}
					break;
                }
            }
		}
	}
}

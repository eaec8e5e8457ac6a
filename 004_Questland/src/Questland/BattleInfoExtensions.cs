/*
 * Extension helpers that answer questions about a BattleInfo from its Config (location type, stage
 * number, difficulty, mode) and its attack list, resolving stages through
 * GameMaster.World.BattleLocations. Most helpers return 0, null or false for a null battle instead
 * of throwing.
 */
namespace Questland
{
    using Tornelia.Questland;
    using Tornelia.Questland.Battle;
    using Tornelia.Questland.MVC;
    using System;
    using System.Collections.Generic;

    public static class BattleInfoExtensions
    {
        /// <summary>
        /// Resolves the location from the config's location type, then the stage by that location's
        /// ID and the stage number, and returns the wins at the config's difficulty; any missing
        /// link along the way yields 0.
        /// </summary>
        public static int BattlesWon(this BattleInfo battle)
        {
            if (battle == null)
            {
                return 0;
            }
            BattleLocation battleLocationByType = GameMaster.World.BattleLocations.GetBattleLocationByType(battle.Config.LocationType);
            if (battleLocationByType == null)
            {
                return 0;
            }
            BattleStage stageByLocationAndNumber = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(battleLocationByType.ID, battle.Config.StageNumber);
            return ((stageByLocationAndNumber != null) ? stageByLocationAndNumber.GetBattlesWon((BattleDifficulty) battle.Config.Difficulty) : 0);
        }

        /// <summary>
        /// Walks the attack list by index and counts attacks of the given type, skipping null
        /// entries.
        /// </summary>
        public static int GetAttacksCount(this BattleInfo battle, AttackType type)
        {
            if (battle == null)
            {
                return 0;
            }
            int matchingCount = 0;
            int attacksCount = battle.GetAttacksCount();
            for (int index = 0; index < attacksCount; index++)
            {
                IAttackModel attack = battle.GetAttack(index);
                if ((attack != null) && (attack.Type == type))
                {
                    matchingCount++;
                }
            }
            return matchingCount;
        }

        public static BattleStage GetStage(this BattleInfo battle)
        {
            if (battle == null)
            {
                return null;
            }
            return GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(battle.Config.LocationType, battle.Config.StageNumber);
        }

        /// <summary>
        /// Compares attack IDs, not list positions: true once any non-null attack with an ID equal
        /// to or above attackID is a Bonus attack, so a Bonus with ID 7 gives true for attackID 5
        /// but not for 8.
        /// </summary>
        public static bool HasBonusSelectionScheduled(this BattleInfo battle, int attackID)
        {
            int attacksCount = battle.GetAttacksCount();
            for (int index = 0; index < attacksCount; index++)
            {
                IAttackModel attack = battle.GetAttack(index);
                if ((attack == null) || (attack.ID < attackID))
                {
                    continue;
                }
                if (attack.Type == AttackType.Bonus)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsBoss(this BattleInfo battle)
        {
            if (battle == null)
            {
                return false;
            }
            BattleModeType mode = battle.Config.Mode;
            return ((mode == BattleModeType.BossChallenge) || (mode == BattleModeType.EventBoss));
        }

        public static bool IsPvP(this BattleInfo battle)
        {
            if (battle == null)
            {
                return false;
            }
            BattleModeType mode = battle.Config.Mode;
            return ((mode == BattleModeType.Unranked) || ((mode == BattleModeType.League) || (mode == BattleModeType.Winstreak)));
        }

        /// <summary>
        /// Hands the raw log list to BattleSimParser.ParseLog together with this battle; a null
        /// battle or list is ignored.
        /// </summary>
        public static void ParseAttacks(this BattleInfo battle, List<object> data)
        {
            if ((battle != null) && (data != null))
            {
                BattleSimParser.ParseLog(data, battle);
            }
        }
    }
}

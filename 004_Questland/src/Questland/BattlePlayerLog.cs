/*
 * Builds the string of the player's moves for a battle replay and packs it into replay data. In
 * TestDots mode, AppendAttack adds each attack during the battle to a static buffer, and
 * GenerateBattleInfoMoves copies that buffer. In normal mode, the moves are rebuilt from the
 * attacks stored in BattleInfo. Get generates the moves, logs the replay data, saves it as a file
 * outside production servers, and returns the moves. Each move is written as "attack-position." in
 * normal mode and "merged-position-attack." in TestDots mode; BattleReplay.ParseMoves reads the
 * string back in that order.
 */
using System.IO;
using System.Text;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Resources;

namespace Questland
{
    public static class BattlePlayerLog
    {
        private const string ATTACK_FORMAT = "{0}-{1}.";
        /// <summary>
        /// The arguments are attack id, defender position and dots merged, so the output is
        /// reversed. For example, attack 12, position 3 and 4 merged give "4-3-12.".
        /// </summary>
        private const string SKILL_ATTACK_FORMAT = "{2}-{1}-{0}.";
        public const string LAST_BATTLE_FILE = "last_battle.json";
        private const string BATTLES_FOLDER = "battles";

        /// <summary>
        /// Shared by every battle; ClearLog has to be called between battles, or moves from earlier
        /// battles stay at the front of the buffer.
        /// </summary>
        private static StringBuilder _log = new StringBuilder();

        public static string FullReplayFilePath(string fileName)
        {
            // For example, "last_battle.json" becomes "battles/last_battle.json", joined with the
            // platform's separator.
            return Path.Combine(BATTLES_FOLDER, fileName);
        }

        public static void GenerateBattleInfoMoves(BattleInfo info)
        {
            // In TestDots mode the buffer filled during the battle is used as it is, and the
            // stored attacks are ignored.
            if (GameplaySettings.TestDots.Get())
            {
                info.Config.Replay.PlayerMoves = _log.ToString();
                return;
            }
            
            StringBuilder log = new StringBuilder();

            int attacksCount = info.GetAttacksCount();
            for (int i = 0; i < attacksCount; i++)
                AddAttack(log, info, info.GetAttack(i));
            
            info.Config.Replay.PlayerMoves = log.ToString();
        }

        public static string GetBattleInfoDebug(BattleInfo info)
        {
            string replayData = info.Config.Replay.GenerateData();
            StringBuilder debugReplayData = new StringBuilder();
            debugReplayData.AppendLine("---- battle replay data start ----");
            debugReplayData.AppendLine(replayData);
            debugReplayData.Append("---- battle replay data end ----");
            
            return replayData;
        }
        
        public static string Get(BattleInfo info)
        {
            GenerateBattleInfoMoves(info);
            string debugReplayData = GetBattleInfoDebug(info);
            Log.Message(MessageType.Debug, debugReplayData);

            // Only non-production servers write the replay file to local storage.
            if (GameplaySettings.StoredServerType.Get() != ServerType.Production)
            {
                FileStorage.Default.SaveFile(FullReplayFilePath(LAST_BATTLE_FILE), debugReplayData);
            }

            return info.Config.Replay.PlayerMoves;
        }

        public static void AppendAttack(IAttackModel attack)
        {
            if (_log == null)
                ClearLog();

            // Uses the world's current battle, so it has to be called while that battle is the one
            // being played.
            AddAttack(_log, GameMaster.World.CurrentBattleInfo, attack);
        }

        public static void ClearLog()
        {
            _log = new StringBuilder();
        }
        
        public static void AddAttack(StringBuilder log, BattleInfo info, IAttackModel attack)
        {
            // A missing log, battle or attack adds nothing and raises no error.
            if (log == null || info == null || attack == null)
                return;
            
            string format = GameplaySettings.TestDots.Get() ? SKILL_ATTACK_FORMAT : ATTACK_FORMAT;
            if (attack.Type == AttackType.Melee || attack.Type == AttackType.Spell)
            {
                var attackerInfo = attack.GetAttacker();
                if (attackerInfo == null)
                    return;
                
                int attackerId = attackerInfo.ID;
                var attackerWarrior = info.GetWarrior(attackerId);
                // Only attacks made by the player's own warriors are written; enemy attacks are
                // left out.
                if (attackerWarrior == null || !attackerWarrior.IsPlayer)
                    return;

                // Position 0 is written when the attack has no defenders or the first defender
                // can't be found.
                int defenderPosition = 0;
                if (attack.DefendersCount > 0)
                {
                    var defenderId = attack.GetAllDefenders()[0].ID;
                    var defender = info.GetWarrior(defenderId);
                    if (defender != null)
                        defenderPosition = defender.InitialStats.Position;
                }
                
                if (GameplaySettings.TestDots.Get())
                {
                    // In TestDots mode, an attack with no merge count is skipped completely.
                    if (attackerInfo.DotsMerged.HasValue)
                        log.AppendFormat(format, attackerInfo.UsedAttackID, defenderPosition, attackerInfo.DotsMerged);
                }
                else
                {
                    log.AppendFormat(format, attackerInfo.UsedAttackID, defenderPosition);
                }
            }
            else if (attack.Type == AttackType.Bonus)
            {
                // A bonus uses a fixed attack id and puts the selected bonus number in the
                // position slot; in TestDots mode its merge count is 0.
                int attackId = GameplaySettings.TestDots.Get() ? 255 : 100;
                log.AppendFormat(format, attackId, attack.GetSelectedBonusNumber(), 0);
            }
        }
    }
}

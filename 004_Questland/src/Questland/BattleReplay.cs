using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Turns one battle into a JSON replay and rebuilds a BattleInfo from one. GenerateData writes
    /// a dictionary with server, region, mode, location, stage, difficulty, version, the
    /// battle-init JSON and the move string, plus the equipped gear in TestDots mode. Generate
    /// reads the same keys back. It parses the nested battle-init JSON into a BattleInfo, adds the
    /// parsed moves, copies mode, location, difficulty and stage into its config and, in TestDots
    /// mode, replaces its gear. A missing or unreadable part makes Generate log a warning and
    /// return null. Generate also overwrites this object's own LocationType, StageNumber,
    /// Difficulty and Mode fields.
    /// </summary>
    public class BattleReplay
    {
        #region Parse settings

        private const char TAG_PLAYER_MOVE_TURN_SEPARATOR = '.';
        private const char TAG_PLAYER_MOVE_ATTACK_SEPARATOR = '-';
        private const string TAG_BATTLE_INIT = "battle";
        private const string TAG_PLAYER_MOVES = "moves";
        private const string TAG_LOCATION = "location";
        private const string TAG_STAGE = "stage";
        private const string TAG_DIFFICULTY = "difficulty";
        private const string TAG_MODE = "mode";
        private const string TAG_SERVER = "server";
        private const string TAG_REGION = "region";
        private const string TAG_VERSION = "version";
        private const string TAG_GEAR = "gear";

        #endregion

        #region Definitions

        /// <summary>
        /// Holds the battle's setup as a JSON string of its own, nested as one string value inside
        /// the replay JSON.
        /// </summary>
        public string BattleInit;
        /// <summary>
        /// The move string built by BattlePlayerLog, for example "12-3.7-1.".
        /// </summary>
        public string PlayerMoves;
        public BattleLocationType LocationType;
        public int StageNumber;
        public BattleDifficulty Difficulty;
        public BattleModeType Mode;

        #endregion

        #region Logic

        public string GenerateData()
        {
            var dict = new Dictionary<string, object>();
            dict[TAG_SERVER] = GameplaySettings.StoredServerType.Get().ToString();
            dict[TAG_REGION] = GameplaySettings.Region.Get().ToString();
            dict[TAG_MODE] = Mode.ToString();
            dict[TAG_LOCATION] = LocationType.ToString();
            dict[TAG_STAGE] = StageNumber;
            dict[TAG_DIFFICULTY] = Difficulty.ToString();
            dict[TAG_BATTLE_INIT] = BattleInit;
            dict[TAG_PLAYER_MOVES] = PlayerMoves;
            dict[TAG_VERSION] = GameMaster.BundleVersion;

            if (GameplaySettings.TestDots.Get())
            {
                // Always five entries in a fixed order: main hand, off hand, then the three pet
                // slots. An empty slot becomes a null entry in the JSON list.
                List<GearItem> gears = new List<GearItem>(){
                    GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.MainHand), 
                    GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.OffHand),
                    GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetOne), 
                    GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetTwo), 
                    GameMaster.Hero.Gear.GetPetFromSlot(GearItem.EquipSlot.PetThree)};
                
                List<ItemData> datas = new List<ItemData>();
                for (int i = 0; i < gears.Count; i++)
                {
                    var gear = gears[i];
                    datas.Add(gear != null ? gear.Data : null);
                }

                dict[TAG_GEAR] = datas;
            }
            
            return JsonHelper.Serialize(dict);
        }

        public BattleInfo Generate(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                Log.Message(MessageType.Warning, "null battle data");
                return null;
            }

            Dictionary<string, object> dict = JsonHelper.Deserialize<Dictionary<string, object>>(content);
            if (dict == null || dict.Count == 0)
            {
                Log.Message(MessageType.Warning, "cannot parse battle file");
                return null;
            }

            if (!dict.TryGetValue(TAG_BATTLE_INIT, out var battleData))
            {
                Log.Message(MessageType.Warning, "missing battle init data");
                return null;
            }

            // The init value is deserialized a second time because it was stored as a string, not
            // as a nested object.
            Dictionary<string, object> battleInit = JsonHelper.Deserialize<Dictionary<string, object>>(battleData as string);
            BattleReplayParser replayParser = new BattleReplayParser();
            BattleInfo info = replayParser.Parse(battleInit);
            if (info == null)
            {
                Log.Message(MessageType.Warning, "cannot parse battle info");
                return null;
            }

            if (!dict.ContainsKey(TAG_PLAYER_MOVES))
            {
                Log.Message(MessageType.Warning, "no moves setting");
                return null;
            }
            
            // The moves have to be set before this check, because a move string that won't parse
            // leaves the move count at zero.
            ParseMoves(info, dict[TAG_PLAYER_MOVES] as string);
            if (info.GetTotalMovesCount() == 0)
            {
                Log.Message(MessageType.Warning, "no moves after battle parsing");
                return null;
            }

            string val = Converter.ConvertDictValueTo<string>(TAG_LOCATION, dict);
            LocationType = EnumHelper.FromString<BattleLocationType>(val);
            StageNumber = Converter.ConvertDictValueTo<int>(TAG_STAGE, dict);
            val = Converter.ConvertDictValueTo<string>(TAG_DIFFICULTY, dict);
            Difficulty = EnumHelper.FromString<BattleDifficulty>(val);
            val = Converter.ConvertDictValueTo<string>(TAG_MODE, dict);
            Mode = EnumHelper.FromString<BattleModeType>(val);
            
            info.Config.Mode = Mode;
            info.Config.LocationType = LocationType;
            // The config stores the difficulty as its int enum value.
            info.Config.Difficulty = (int)Difficulty;
            info.Config.StageNumber = StageNumber;

            if (GameplaySettings.TestDots.Get())
            {
                List<object> gear = Converter.ConvertDictValueTo<List<object>>(TAG_GEAR, dict);
                // Gear from the replay replaces whatever the parsed battle had. Each item is
                // placed by its own slot, so a later item for the same slot overwrites an earlier
                // one.
                info.Gear.Clear();
                for (int i = 0; i < gear.Count; i++)
                {
                    // Each entry is already a generic JSON object, so it is serialized again and
                    // read back as a typed ItemData.
                    string serialized = JsonHelper.Serialize(gear[i], false);
                    var data = JsonConvert.DeserializeObject<ItemData>(serialized);
                    GearItem gearItem = data != null ? DataObject<ItemData>.Create<GearItem>(data) : null;
                    if (gearItem != null)
                        info.Gear[gearItem.Slot] = gearItem;
                }
            }
            
            return info;
        }

        private static void ParseMoves(BattleInfo battleInfo, string moves)
        {
            if (string.IsNullOrEmpty(moves))
                return;

            // Removes the trailing '.' so that Split doesn't produce an empty last turn. For
            // example, "12-3.7-1." becomes ["12-3", "7-1"].
            moves = moves.TrimEnd(TAG_PLAYER_MOVE_TURN_SEPARATOR);
            string[] turns = moves.Split(TAG_PLAYER_MOVE_TURN_SEPARATOR);
            if (turns.Length == 0)
                return;

            BattleInfo.Move[] playerMoves = new BattleInfo.Move[turns.Length];

            for (int i = 0; i < turns.Length; i++)
            {
                string[] data = turns[i].Split(TAG_PLAYER_MOVE_ATTACK_SEPARATOR);
                if (GameplaySettings.TestDots.Get())
                {
                    // Any turn that is too short or doesn't parse ends the method before SetMoves,
                    // so none of the parsed moves are stored.
                    if (data.Length < 3)
                        return;    
                }
                else
                {
                    if (data.Length < 2)
                        return;
                }
                
                int attackType = 0, position = 0, dotsMerged = 0;
                if (GameplaySettings.TestDots.Get())
                {
                    // The field order is reversed compared with normal mode, to match the
                    // "{2}-{1}-{0}." format that writes merged count, position and attack.
                    if (!Converter.TryConvert(data[0], ref dotsMerged))
                        return;
                    if (!Converter.TryConvert(data[1], ref position))
                        return;
                    if (!Converter.TryConvert(data[2], ref attackType))
                        return;
                }
                else
                {
                    if (!Converter.TryConvert(data[0], ref attackType))
                        return;
                    if (!Converter.TryConvert(data[1], ref position))
                        return;
                }

                playerMoves[i] = new BattleInfo.Move
                {
                    AttackType = attackType,
                    Warrior = new Warrior(new Warrior.Stats{Position = position}),
                    DotsMerged = dotsMerged
                };
            }
            
            battleInfo.SetMoves(playerMoves);
        }

        #endregion
    }
}

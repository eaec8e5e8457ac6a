/*
 * Models one combatant of the battle simulation: its base stats, current and maximum hp and
 * shield, timed buffs, active and passive skills, and, for player-controlled fighters, a 7-by-2
 * board of coloured spirits that moves are made from. ParseFighter turns a parsed json dictionary
 * into a Fighter through the long constructor, which keys active skills either by colour and
 * spirit count (players) or by order (mobs). DecreaseWaits is the per-turn step: it advances skill
 * waits and the turn counter, applies boss increments and buff regeneration, ages buffs and writes
 * a client log line through the shared BattleSimulator. Player moves arrive as bit masks that
 * DecodeMoveAndConsumeSpirits maps to board cells, and RandomizeMissingSpirits then compacts and
 * refills the board. Stat getters combine base values, summed buff effects and boss increments on
 * every call instead of caching them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// Fighter - main entity - represents a mob, a player - and also provides all basic properties used in combat.
    /// </summary>
    public partial class Fighter
    {
        #region Fields

        private readonly int _id;
        private readonly string _name;

        /// <summary>
        /// Current hp. AlterHp lets it fall below zero on damage, and any value of zero or less
        /// counts as dead.
        /// </summary>
        private long _hp;
        /// <summary>
        /// Maximum hp. It caps healing and is the base of GetHpPct and of percentage heals. The
        /// constructor floors it at 1.
        /// </summary>
        private long _hp0;
        /// <summary>
        /// Hp restored by ResetFighter. SetHpMax moves it together with the maximum.
        /// </summary>
        private long _hpStart;
        private readonly long _attack;
        private readonly long _magic;
        /// <summary>
        /// Current shield, kept between 0 and _shield0 by AlterShield.
        /// </summary>
        private long _shield;
        /// <summary>
        /// Maximum shield. Unlike the other stats it can change during the fight through the boss
        /// shield increments in DecreaseWaits.
        /// </summary>
        private long _shield0;
        private long _shieldStart;
        private readonly long _def;
        private readonly int _meleeResistancePct;
        private readonly int _magicResistancePct;
        private readonly int _critChance;
        private readonly double _critVal;
        private readonly int _dodgeChance;
        private readonly int _position;
        private readonly bool _isBack;
        private readonly FighterAi _ai;
        private readonly BattleSimulator _battle;
        private readonly int _teamNo;

        /// <summary>
        /// Players key these by colour * 10 + required spirits, and mobs by 1 and 2 in parse order;
        /// see the constructor.
        /// </summary>
        private readonly Dictionary<int, ActiveSkill> _activeSkills = new Dictionary<int, ActiveSkill>();
        /// <summary>
        /// At most one buff per BuffId and effect pair, because PutBuff replaces a match.
        /// DecreaseWaits ages them once per call, and GetBuffEffect sums them per effect.
        /// </summary>
        private readonly List<Buff> _buffs = new List<Buff>();
        private readonly List<PassiveSkill> _passiveSkills = new List<PassiveSkill>();
        /// <summary>
        /// Turns passed since the last reset. It drives the boss attribute increments and the boss
        /// challenge level written by ToShortDataArray.
        /// </summary>
        private int _turnsCnt;
        /// <summary>
        /// Countdown to the end of the mob's current wait cycle. DecreaseWaits refills it from
        /// _wait1_0 when it reaches 0, and ProlongWait can push it back.
        /// </summary>
        private int _wait1;
        /// <summary>
        /// Counts down once per completed _wait1 cycle. When it reaches 0, GetMobSkillByWait picks
        /// the second skill and refills it from _wait2_0.
        /// </summary>
        private int _wait2;
        private readonly int _wait1_0;
        private readonly int _wait2_0;
        /// <summary>
        /// Spirit board indexed [column 0..6, row 0..1]. A 0 marks an empty cell, and
        /// RandomizeMissingSpirits and the tutorial sets fill cells with colours 1 to 3.
        /// </summary>
        private int[,] _spirits = new int[7, 2];
        private readonly Dictionary<int, int> _bossAttackArray;
        private readonly Dictionary<int, int> _bossMagicArray;
        private readonly Dictionary<int, int> _bossShieldArray;
        private readonly int _attributeLevelIncreaseInterval;
        /// <summary>
        /// Boss shield increment already added to _shield0, so that DecreaseWaits applies only the
        /// difference when the increment changes.
        /// </summary>
        private long _lastShieldArrayBonus;
        private readonly double _ticketMultiplier;
        /// <summary>
        /// Counters reported by GetSpiritsUsageJson. The colour arrays below are indexed by colour
        /// - 1, and the 2 and 4 variants count moves rather than spirits.
        /// </summary>
        private int _usedSpirits;
        private readonly int[] _usedSpiritsColor = new int[3];
        private readonly int[] _used2SpiritsColor = new int[3];
        private readonly int[] _used4SpiritsColor = new int[3];
        private bool _usedAnyMoveByAI;
        private readonly List<string> _tutorialSpiritsSetsList;
        /// <summary>
        /// Position of the next tutorial set. Each RandomizeMissingSpirits call consumes one set
        /// until the list runs out.
        /// </summary>
        private int _tutorialSpiritsSetIdx;

        /// <summary>
        /// Tainted target computed by the AI, used to handle the "forced attack".
        /// </summary>
        public int _aiTaintedTarget = 0;

        /// <summary>
        /// Attack order used when encoding AI decisions.
        /// </summary>
        private readonly int _aiAttackOrder;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Default constructor for: json serializing
        /// </summary>
        public Fighter()
        {
            // Only the battle reference is set here. Every other field keeps its default of zero,
            // null or empty, so this fighter has no stats, skills or AI until something fills them
            // in.
            _battle = new BattleSimulator();
        }

        public Fighter(BattleSimulator battle, int teamNo, int id, string name, long attack, long shield, long shield0, long hp, long hp0, long magic, long def, int meleeResistancePct, int magicResistancePct, int critChance, double critVal, int dodgeChance, int position, bool isBackRow, FighterAi fighterAi, List<object> activeSkillsJson, List<object> passiveSkillsJson, Dictionary<int, int> bossAttackArray, Dictionary<int, int> bossMagicArray, Dictionary<int, int> bossShieldArray, int attributeLevelIncreaseInterval, double ticketMultiplier, List<string> tutorialSpiritsSetsList, int aiAttackOrder)
        {
            this._battle = battle;
            this._teamNo = teamNo;
            this._id = id;
            this._name = name;
            this._attack = attack;
            // Start and max hp are floored at 1, so a fighter always begins alive and GetHpPct
            // does not divide by zero at construction.
            this._hp = this._hpStart = Math.Max(1L, hp);
            this._hp0 = Math.Max(1L, hp0);
            this._shield = this._shieldStart = shield;
            this._shield0 = shield0;
            this._magic = magic;
            this._def = def;
            this._meleeResistancePct = meleeResistancePct;
            this._magicResistancePct = magicResistancePct;
            this._critChance = critChance;
            this._critVal = critVal;
            this._dodgeChance = dodgeChance;
            this._position = position;
            this._isBack = isBackRow;
            this._ai = fighterAi;
            this._aiAttackOrder = aiAttackOrder;
            var activeSkills = ActiveSkill.Parse(this, activeSkillsJson);
            var passiveSkills = PassiveSkill.Parse(this, passiveSkillsJson);

            // These defaults stay in effect for players, whose skills are chosen by spirits
            // instead of waits: a first wait of 1 and no second wait.
            this._wait1 = 1;
            this._wait2 = 0;
            int skillNo = 1;
            foreach (var skill in activeSkills)
            {
                if (this._ai.IsPlayer())
                {
                    // Example: a colour 2 skill needing 4 spirits is stored under 24. A later
                    // skill with the same colour and count overwrites the earlier one.
                    this._activeSkills[ GetActiveSkillAccessCode(skill.Color, skill.RequiredSpirits) ] = skill;
                }
                else
                {
                    // Mobs number their skills from 1 in parse order, and the first two skills
                    // supply the two wait cycles. Skills beyond the second are stored, but
                    // GetMobSkillByWait reaches only keys 1 and 2.
                    this._activeSkills[skillNo] = skill;
                    if (skillNo == 1) this._wait1 = skill.Wait;
                    if (skillNo == 2) this._wait2 = skill.Wait;
                    skillNo++;
                }
                
            }
            // The original waits are kept so that DecreaseWaits and GetMobSkillByWait can refill
            // the countdowns.
            this._wait1_0 = this._wait1;
            this._wait2_0 = this._wait2;
            // The second countdown starts one short. With a wait2 of 3 it starts at 2, so the
            // second skill is first due after two completed _wait1 cycles and then every three
            // cycles after its refill.
            if (this._wait2 > 1) this._wait2--;
            foreach (var skill in passiveSkills)
            {
                this._passiveSkills.Add(skill);
            }
            this._bossAttackArray = bossAttackArray;
            this._bossMagicArray = bossMagicArray;
            this._bossShieldArray = bossShieldArray;
            this._attributeLevelIncreaseInterval = attributeLevelIncreaseInterval;
            this._ticketMultiplier = ticketMultiplier;
            this._tutorialSpiritsSetsList = tutorialSpiritsSetsList;
        }

        #endregion Constructors

        #region Properties

        public int Id
        {
            get { return _id; }
        }

        public BattleSimulator Battle
        {
            get { return _battle; }
        }

        public int Wait1
        {
            get { return _wait1; }
        }

        public int Team
        {
            get { return _teamNo; }
        }

        public bool IsFrontRow
        {
            get { return !_isBack; }
        }

        public bool IsBackRow
        {
            get { return _isBack; }
        }

        public int Position
        {
            get { return _position; }
        }

        public long InflictedHitDamage { get; set; }

        public FighterAi FighterAi {
            get { return _ai; }    
        }

        public List<PassiveSkill> PassiveSkills {
            get { return _passiveSkills; }
        }

        public int LastSpiritColorUsed { get; set; }

        public int LastSpiritCountUsed { get; set; }

        public int IntensityColor { get; set; }

        public int IntensityPower { get; set; }

        public int IntensityFadingCounter { get; set; }

        /// <summary>
        /// Blocking the interaction of passive skills for dead.
        /// </summary>
        public bool LastPassiveTriggerWasKilled { get; set; }

        public int[,] Spirits
        {
            get { return _spirits; }
        }

        public int AiAttackOrder
        {
            get { return _aiAttackOrder; }
        }

        public int AiNextHeal { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds a copy with an empty name, null skill json, an empty buff list, no tutorial sets
        /// and a ticket multiplier of 0. The current hp and shield become the copy's start values.
        /// Without a spirits argument the copy's board is all zeros. With one, the 7x2 cells go
        /// into a fresh array, so later moves on either board do not touch the other.
        /// </summary>
        public Fighter Clone(int[,] spirits = null)
        {
            var f = new Fighter(_battle,
                _teamNo,
                _id,
                "",
                _attack,
                _shield,
                _shield0,
                _hp,
                _hp0,
                _magic,
                _def,
                _meleeResistancePct,
                _magicResistancePct,
                _critChance,
                _critVal,
                _dodgeChance,
                _position,
                _isBack,
                _ai,
                null,
                null,
                this._bossAttackArray,
                this._bossMagicArray,
                this._bossShieldArray,
                this._attributeLevelIncreaseInterval,
                0d,
                null,
                this._aiAttackOrder
                );
            if (spirits != null)
            {
                f._spirits = new int[7, 2];
                for (int y = 0; y < 2; y++)
                {
                    for (int x = 0; x < 7; x++)
                    {
                        f._spirits[x, y] = spirits[x, y];
                    }
                }

            }
            return f;
        }

        /// <summary>
        /// Convenient info when printed to console...
        /// </summary>
        public override string ToString()
        {
            return "_id=" + _id + " " + _name;
        }

        /// <summary>
        /// Fighter fresh again...
        /// </summary>
        public void ResetFighter(bool isResurrection = false)
        {
            // Restores start hp and shield and clears the turn-based state, so boss increments
            // start again from turn 0. Buffs are left untouched here.
            _hp = _hpStart;
            _shield = _shieldStart;
            _turnsCnt = 0;
            _lastShieldArrayBonus = 0;
            IntensityColor = 0;
            IntensityPower = 0;
            IntensityFadingCounter = 0;
            // A resurrection keeps the current board. A full reset empties the board and deals a
            // new one, which may be the next tutorial set.
            if (!isResurrection)
            {
                ClearSpirits();
                RandomizeMissingSpirits();
            }
        }

        /// <summary>
        /// Brings the fighter back with the given hp, without buffs and shield.
        /// </summary>
        public void ResurrectFighter(long hp)
        {
            // Order matters. ResetFighter restores _hpStart and _shieldStart, and only afterwards
            // are hp and shield overwritten with the given hp and an empty shield.
            _buffs.Clear();
            ResetFighter(true);
            _hp = hp;
            _shield = 0;
        }

        /// <summary>
        /// Builds by hand the compact JSON object used in client log lines. The board and energy
        /// fields are written only for players, and the level only for the boss challenge AI.
        /// </summary>
        public string ToShortDataArray()
        {
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"id\":" + _id + ",");
            sb.Append("\"w\":" + _wait1 + ",");
            sb.Append("\"w2\":" + _wait2 + ",");
            sb.Append("\"hp\":" + GetHp() + ",");
            sb.Append("\"hp0\":" + GetHp0() + ",");
            sb.Append("\"shield\":" + GetShield() + ",");
            sb.Append("\"shield0\":" + GetShield0() + ",");
            if (IsPlayer())
            {
                sb.Append("\"balls\":\"" + SpiritsToString() + "\",");
                sb.Append("\"en_c\":" + IntensityColor + ",");
                // The reported power is capped at 3 even when IntensityPower is higher.
                sb.Append("\"en_p\":" + Math.Min(3, IntensityPower) + ",");
            }
            sb.Append("\"attack\":" + GetAttack() + ",");
            sb.Append("\"magic\":" + GetMagic() + ",");
            // The level rises every three turns. After 7 turns it is 1 + 7 / 3 = 3.
            if (_ai == FighterAi.mob_boss_challenge) sb.Append("\"lvl\":" + (1 + _turnsCnt / 3) + ",");
            sb.Append("\"buf\":[");
            if (_buffs.Count != 0)
            {
                string res = "";
                for (int i = 0; i < _buffs.Count; i++)
                {
                    res += _buffs[i].ToDataArray() + ",";
                }
                // Drops the comma left after the last buff entry.
                if (res.Length > 0) sb.Append(res.Substring(0, res.Length - 1));
            }
            sb.Append("]");
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Creates a fighter from its parsed json data.
        /// </summary>
        public static Fighter ParseFighter(BattleSimulator battle, int teamNo, Dictionary<string, object> json)
        {
            // An array stays null when its key is missing or is not a json object, and the getters
            // then add no boss increment.
            Dictionary<int, int> attackArray = null;
            Dictionary<int, int> magicArray = null;
            Dictionary<int, int> shieldArray = null;

            TryParseAttributeIncrementArray("atk_array", json, ref attackArray);
            TryParseAttributeIncrementArray("mgc_array", json, ref magicArray);
            TryParseAttributeIncrementArray("shd_array", json, ref shieldArray);

            // The default interval of 1 lets the boss increments grow every turn.
            int attributeLevelIncreaseInterval = 1;
            if (json.ContainsKey("level_inc_interval"))
            {
                attributeLevelIncreaseInterval = int.Parse(json["level_inc_interval"].ToString());
            }

            // A fighter without this key gets a multiplier of 0.
            double ticketMultiplier = 0d;
            if (json.ContainsKey("ticket_multiplier"))
            {
                ticketMultiplier = double.Parse(json["ticket_multiplier"].ToString());
            }

            List<string> tutorialSpiritsSetsList = null;
            if (json.ContainsKey("tutorial_spirits_sets"))
            {
                tutorialSpiritsSetsList = new List<string>();
                var tutorialSpiritsSetsJson = (List<object>) json["tutorial_spirits_sets"];
                foreach (var tutorialSpiritsSet in tutorialSpiritsSetsJson)
                {
                    tutorialSpiritsSetsList.Add(tutorialSpiritsSet.ToString());
                }
            }

            int aiAttackOrder = 0;
            if (json.ContainsKey("ai_attack_order"))
            {
                aiAttackOrder = int.Parse(json["ai_attack_order"].ToString());
            }
            
            // These keys are required. A missing key throws from the dictionary indexer, and a
            // value that does not parse throws from Parse. A "back" value of exactly 1 puts the
            // fighter in the back row, and any other number puts it in the front row.
            return new Fighter(battle, 
                teamNo, 
                int.Parse(json["id"].ToString()),
                json["name"].ToString(),
                long.Parse(json["attack"].ToString()),
                long.Parse(json["shield"].ToString()),
                long.Parse(json["shield0"].ToString()),
                long.Parse(json["hp"].ToString()),
                long.Parse(json["hp0"].ToString()),
                long.Parse(json["magic"].ToString()),
                long.Parse(json["def"].ToString()),
                int.Parse(json["mel_res"].ToString()),
                int.Parse(json["mag_res"].ToString()),
                int.Parse(json["crit"].ToString()),
                double.Parse(json["crit_val"].ToString()),
                int.Parse(json["dodge"].ToString()),
                int.Parse(json["pos"].ToString()),
                int.Parse(json["back"].ToString()) == 1,
                FighterAiMethods.Parse(json["ai"].ToString()),
                (List<object>) json["askills"],
                (List<object>) json["pskills"],
                attackArray,
                magicArray,
                shieldArray,
                attributeLevelIncreaseInterval,
                ticketMultiplier,
                tutorialSpiritsSetsList,
                aiAttackOrder
                );
        }

        /// <summary>
        /// Fills arr with level-to-increment pairs from a json object, so {"3":"10"} becomes 3
        /// -&gt; 10. A key or value that does not parse as an integer becomes 0, and two keys that
        /// end up at the same level make Add throw. When the key is missing or is not an object,
        /// arr keeps the value passed in.
        /// </summary>
        private static void TryParseAttributeIncrementArray(string key, Dictionary<string, object> json, ref Dictionary<int, int> arr) 
        {
            if (json.ContainsKey(key))
            {
                var tmpArr = json[key] as Dictionary<string, object>;
                if (tmpArr != null)
                {
                    arr = new Dictionary<int, int>();
                    foreach (KeyValuePair<string, object> o in tmpArr)
                    {
                        int level = 0;
                        int.TryParse(o.Key, out level);
                        int increment = 0;
                        int.TryParse(o.Value.ToString(), out increment);
                        arr.Add(level, increment);
                    }
                }                
            }
        }

        /// <summary>
        /// Debug helper that sets every cell of the board to colour 1.
        /// </summary>
        public void TestFunc()
        {
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    _spirits[x, y] = 1;
                }
            }
        }

        /// <summary>
        /// Returns msg followed by the board, in the same row order and with the same "|" separator
        /// as SpiritsToString.
        /// </summary>
        public string WriteSpiritsDebug(string msg)
        {
            string res = "";
            res += msg;
            for (int y = 0; y < 7; y++)
            {
                res += _spirits[y, 0].ToString();
            }
            res += "|";
            for (int y = 0; y < 7; y++)
            {
                res += _spirits[y, 1].ToString();
            }
            return res;
        }

        /// <summary>
        /// Test routine. It fills the leading empty cells of each row, then ten times prints the
        /// board, empties the first three columns of both rows and refills them, which shows the
        /// compaction and refill at work.
        /// </summary>
        public void TestEatSpirits()
        {
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    if (_spirits[x, y] != 0)
                    {
                        break;
                    }
                    _spirits[x, y] = Battle.Rand.NextRange(1, 3);
                }
            }
            Console.WriteLine("Testing for: " + _name);
            for (int i = 0; i < 10; i++)
            {
                Console.WriteLine(SpiritsToString());
                _spirits[0, 0] = 0;
                _spirits[1, 0] = 0;
                _spirits[2, 0] = 0;
                _spirits[0, 1] = 0;
                _spirits[1, 1] = 0;
                _spirits[2, 1] = 0;
                RandomizeMissingSpirits();
            }
        }

        /// <summary>
        /// Whether the fighter is controlled by a player.
        /// </summary>
        public bool IsPlayer()
        {
            return _ai.IsPlayer();
        }

        /// <summary>
        /// Extends the wait of the first skill.
        /// </summary>
        public void ProlongWait(int by)
        {
            // Only the first countdown is pushed back. With _wait1 at 1 and by = 2, the current
            // cycle ends two turns later than planned.
            _wait1 += by;
        }

        /// <summary>
        /// Lifepoints - aka HP - management - positive for healing - negative for damage
        /// </summary>
        public void AlterHp(long hp)
        {
            // Healing works only on a living fighter and stops at _hp0, so 950 of 1000 healed by
            // 100 ends at 1000. Damage, and a zero value, is added without a floor, so hp can go
            // negative.
            if (hp > 0)
            {
                if (this._hp > 0)
                {
                    _hp = Math.Min(_hp + hp, _hp0);
                }
            }
            else
            {
                _hp += hp;
            }
        }

        /// <summary>
        /// Applies a hit to the shield and reports how much went to the shield and how much remains for hp.
        /// </summary>
        public void TakeShieldHit(long hitPoints, out long hpTaken, out long shieldTaken)
        {
            // Only the shield changes here, and the caller must apply hpTaken itself. Example: a
            // shield of 30 hit for 50 ends at 0, giving shieldTaken 30 and hpTaken 20.
            long shieldBefore = _shield;
            AlterShield(-hitPoints);
            shieldTaken = shieldBefore - _shield;
            if (hitPoints > shieldTaken)
            {
                hpTaken = hitPoints - shieldTaken;
            }
            else
            {
                hpTaken = 0;
            }

        }

        /// <summary>
        /// Shield management - positive for charging (capped at max) - negative for damage
        /// </summary>
        public void AlterShield(long shieldPoints, bool isRevive = false)
        {
            // Charging is capped at _shield0 and damage is floored at 0. A zero value falls into
            // the damage branch and changes nothing.
            if (shieldPoints > 0)
            {
                _shield += shieldPoints;
                if (_shield > _shield0)
                {
                    _shield = _shield0;
                }
            }
            else
            {
                _shield = Math.Max(_shield + shieldPoints, 0);
            }
        }

        public bool IsAlive()
        {
            return _hp > 0;
        }

        public bool IsDead()
        {
            return _hp <= 0;
        }

        /// <summary>
        /// Passive skills of a dead fighter are blocked - unless the last trigger was its own death.
        /// </summary>
        public bool IsBlockedPassiveSkillForDead()
        {
            // fighter not dead
            if (!this.IsDead())
            {
                return false;
            }
            // dead - but applies for its buffs
            if (this.IsDead() && this.LastPassiveTriggerWasKilled)
            {
                return false;
            }
            // dead - blocked
            return true;
        }

        /// <summary>
        /// Hp as a whole-number percentage of max hp, rounded with GMath.Ceil.
        /// TryDeactivateLevelBuffs compares it against HpAbove and HpBelow thresholds.
        /// </summary>
        public int GetHpPct()
        {
            return (int)GMath.Ceil((double)(_hp) / (double)(_hp0) * 100d);
        }

        /// <summary>
        /// Fighter's current hp
        /// </summary>
        public long GetHp()
        {
            return _hp;
        }

        /// <summary>
        /// Fighter's max hitpoints
        /// </summary>
        public long GetHp0()
        {
            return _hp0;
        }

        /// <summary>
        /// Fighters max hp (for a moment of a battle) will be adjusted - to support: Advanced Modes
        /// </summary>
        public void SetHpMax(double pct) 
        {
            // Sets max, start and current hp together, so current hp is set to the new maximum. A
            // pct of 20 on 1000 gives 1000 + 200 = 1200, and a negative pct lowers all three.
            long res = _hp0 + (long)Math.Round(_hp0 * pct / 100);
            _hpStart = _hp0 = _hp = res;
        }

        /// <summary>
        /// Fighters max shield (for a moment of a battle) will be adjusted
        /// </summary>
        public void SetShieldMax(double pct)
        {
            // Same scaling for the shield: max, start and current shield all become the new value,
            // so the shield is full afterwards.
            long res = _shield0 + (long)Math.Round(_shield0 * pct / 100);
            _shield = _shield0 = _shieldStart = res;
        }

        public double GetTicketMultiplier()
        {
            return _ticketMultiplier;
        }

        /// <summary>
        /// Converts a boss increment table into a flat bonus. The turn count is rounded down to a
        /// multiple of the interval, and each level at or below that index adds (index - level) *
        /// increment. Example: interval 3 and 7 turns give index 6, and {2:5, 5:10} yields (6-2)*5
        /// + (6-5)*10 = 30. The loop stops at the first level above the index, so entries are read
        /// in enumeration order as ascending levels.
        /// </summary>
        public long GetAttributeIncreaseFromArray(Dictionary<int, int> array)
        {
            // An interval below 1 is treated as 1, which keeps the division below from failing.
            int interval = Math.Max(1, this._attributeLevelIncreaseInterval);
            long res = 0;
            int idx = this._turnsCnt / interval * interval;
            foreach (var bs in array)
            {                
                int lvl = bs.Key;
                int val = bs.Value;
                if (idx < lvl)
                {
                    break;
                }
                res += (idx - lvl) * val;
            }
            return res;
        }

        /// <summary>
        /// Attack including buffs and boss increments
        /// </summary>
        public long GetAttack()
        {
            double bonusPct = GetBuffEffect(BuffEffect.AttackPct);
            long bossBonusVal = (this._bossAttackArray == null ? 0 : GetAttributeIncreaseFromArray(this._bossAttackArray));
            // The buff percentage scales only the base attack, and the boss bonus is added flat.
            // Example: 100 with +25% and a boss bonus of 30 gives 100 + 25 + 30 = 155.
            double v = this._attack + this._attack * bonusPct / 100d + bossBonusVal;
            return (long)Math.Round(v);
        }

        public long GetShield()
        {
            return _shield;
        }

        public long GetShield0()
        {
            return _shield0;
        }

        public int GetShieldPct()
        {
            // no max shield - avoid dividing by zero
            if (_shield0 == 0)
            {
                return 0;
            }
            return (int)GMath.Round((double)(GetShield()) / (double)(_shield0) * 100d);
        }

        public long GetMagic()
        {
            double bonusPct = GetBuffEffect(BuffEffect.MagicPct);
            long bossBonusVal = (this._bossMagicArray == null ? 0 : GetAttributeIncreaseFromArray(this._bossMagicArray));
            // Same formula as GetAttack, applied to magic with the magic buffs and the boss magic
            // table.
            double v = this._magic + this._magic * bonusPct / 100d + bossBonusVal;
            return (long)GMath.Round(v);
        }

        public long GetDefence()
        {
            return _def;
        }

        public int GetDodge()
        {
            // Buff points are added to the base chance directly, so a base of 10 with DodgePct
            // buffs summing to 5 gives 15.
            return (int)GMath.Round(_dodgeChance + GetBuffEffect(BuffEffect.DodgePct));
        }

        public double GetMagicResistancePct()
        {
            // Unlike dodge, the resistances keep their fractional part.
            return _magicResistancePct + GetBuffEffect(BuffEffect.MagicResistancePct);
        }

        public double GetMeleeResistancePct()
        {
            return _meleeResistancePct + GetBuffEffect(BuffEffect.MeleeResistancePct);
        }

        public int GetCritChance()
        {
            return _critChance;
        }

        public double GetCritValue()
        {
            return _critVal;
        }

        /// <summary>
        /// Energy-Boost - and its intrinsic value
        /// </summary>
        public int GetIntensityValuePct(int usedSkillColor)
        {
            // The energy boost counts only when the skill's colour equals the stored intensity
            // colour and power is positive. The percentage then comes from the battle, looked up
            // by power.
            if (usedSkillColor == this.IntensityColor && this.IntensityPower > 0)
            {
                return this._battle.GetIntensityValue(this.IntensityPower);
            }
            return 0;
        }

        /// <summary>
        /// Wait calculations - for both skills (where mob has only one...)
        /// </summary>
        public void DecreaseWaits()
        {
            // Example with _wait1_0 of 3: the countdown goes 3, 2, 1, 0 and is refilled to 3 on
            // that same call. The second countdown drops only on refill and only for a fighter
            // with a second wait.
            _wait1--;
            if (_wait1 == 0)
            {
                _wait1 = _wait1_0;
                if (_wait2_0 > 0) _wait2--;
            }
            // The turn count rises before the boss tables are read, so the first call already
            // evaluates turn 1.
            this._turnsCnt++;

            // The shield bonus is applied only when the boss increment changes. Both max and
            // current shield grow by the change since the last applied total.
            if (this._bossShieldArray != null)
            {
                long bossShdVal = GetAttributeIncreaseFromArray(this._bossShieldArray);
                if (bossShdVal != this._lastShieldArrayBonus)
                {
                    // A shrinking increment gives a negative delta, which lowers both the max and
                    // the current shield.
                    long bossShdDelta = bossShdVal - this._lastShieldArrayBonus;
                    this._lastShieldArrayBonus = bossShdVal;
                    this._shield0 += bossShdDelta;
                    this.AlterShield(bossShdDelta);
                }
            }

            // Collects the heal and shield entries appended to this turn's log line.
            var heal = new List<string>();
            double bBonusPct = GetBuffEffect(BuffEffect.HpPct);
            // HpPct buffs heal a share of max hp, so 5% of 1000 heals 50. A sum that rounds to 0
            // is skipped, and a negative one deals damage through AlterHp.
            if ((int)GMath.Round(bBonusPct) != 0)
            {
                long bBonusVal = (long)GMath.Round(_hp0 * bBonusPct / 100);
                AlterHp(bBonusVal);
                heal.Add("heal=" + bBonusVal);
            }
            // Flat healing plus shares of attack and magic. The base _attack and _magic are used,
            // not the buffed values from GetAttack and GetMagic.
            long bonusByAttackMagic =
                (long)
                    GMath.Round(GetBuffEffect(BuffEffect.HpVal) + GetBuffEffect(BuffEffect.HpByAttackPct)*_attack/100d +
                                GetBuffEffect(BuffEffect.HpByMagicPct)*_magic/100d);
            if (bonusByAttackMagic != 0)
            {
                AlterHp(bonusByAttackMagic);
                heal.Add("heal=" + bonusByAttackMagic);
            }

            // Shield regeneration works like the hp part: a percentage of max shield, then a flat
            // value, both capped by AlterShield.
            double dBonusPct = GetBuffEffect(BuffEffect.ShieldPct);
            if ((int) GMath.Round(dBonusPct) != 0)
            {
                long dBonusVal = (long) GMath.Round(_shield0*dBonusPct/100);
                AlterShield(dBonusVal);
                heal.Add("def=" + dBonusVal);
            }
            long aBonusVal = (long) GMath.Round(GetBuffEffect(BuffEffect.ShieldVal));
            if (aBonusVal != 0)
            {
                AlterShield(aBonusVal);
                heal.Add("def=" + aBonusVal);
            }

            // Durations are reduced only after this turn's regeneration has been applied, so a
            // buff still acts on the turn it expires.
            DecreaseBuffsDuration();

            // Level-triggered buffs are rechecked after hp and shield have changed this turn.
            TryDeactivateLevelBuffs();

            // The log line is "W", then the fighter snapshot taken after all the changes, then the
            // heal entries.
            var logLine = new List<string> {"W"};
            logLine.Add(ToShortDataArray());
            logLine.AddRange(heal);
            this._battle.AddClientLog(logLine);
        }

        /// <summary>
        /// Empties the whole spirits board
        /// </summary>
        public void ClearSpirits()
        {
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    _spirits[x, y] = 0;
                }
            }
        }

        /// <summary>
        /// Compacts the spirits board and fills the empty places with random spirits
        /// </summary>
        public void RandomizeMissingSpirits()
        {
            // code for tutorial over-rides...
            if (this._tutorialSpiritsSetsList != null 
                && this._tutorialSpiritsSetIdx < _tutorialSpiritsSetsList.Count)
            {
                // Each call consumes the next set while any remain. A set must be 14 characters,
                // row 0 then row 1. A digit '1' to '3' (the character minus 48) sets that colour,
                // and any other character leaves the cell for the random fill. A set of another
                // length is consumed without effect.
                string tutorialSet = _tutorialSpiritsSetsList[this._tutorialSpiritsSetIdx++];
                if (tutorialSet.Length == 14)
                {
                    int cnt = 0;
                    for (int y = 0; y < 2; y++)
                    {
                        for (int x = 0; x < 7; x++)
                        {
                            int n = tutorialSet[cnt++] - 48;
                            if (n >= 1 && n <= 3)
                            {
                                _spirits[x, y] = n;   
                            }                            
                        }
                    }
                }
            }

            // compact them before filling-up
            for (int y = 0; y <= 1; y++)
            {
                // Each pass moves every spirit one step left into an empty neighbour, and seven
                // passes per row gather all spirits at the row's start. A row of 0020130 becomes
                // 2130000.
                for (int x = 0; x < 7; x++)
                {
                    for (int n = 0; n <= 5; n++)
                    {
                        if (_spirits[n, y] == 0 && _spirits[n + 1, y] != 0)
                        {
                            _spirits[n, y] = _spirits[n + 1, y];
                            _spirits[n + 1, y] = 0;
                        }
                    }
                }
            }
            // now fill em'
            for (int y = 0; y < 2; y++)
            {
                // After compaction, filling from column 6 backwards until the first occupied cell
                // covers exactly the empty tail.
                for (int x = 6; x >= 0; x--)
                {
                    // we scan from end to beginning... so when we found a filled one - all the others before are also filled
                    if (_spirits[x, y] != 0)
                    {
                        break;
                    }
                    // Colours come from the battle's shared generator, so each draw depends on
                    // every earlier random call in the battle.
                    _spirits[x, y] = Battle.Rand.NextRange(1, 3);
                }
            }
        }

        /// <summary>
        /// Both rows of the board - separated with "|"
        /// </summary>
        public string SpiritsToString()
        {
            // Gives 7 digits for row 0, a "|" separator, then 7 digits for row 1, for example
            // 1231231|3213213.
            string res = "";
            for (int y = 0; y <= 1; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    res += _spirits[x, y].ToString();
                }                
                if (y == 0) res += "|";
            }
            return res;
        }

        /// <summary>
        /// Decodes the move mask and consumes the chosen spirits
        /// </summary>
        public void DecodeMoveAndConsumeSpirits(int move, out int outSpiritsColor, out int outSpiritsCount, bool wasUsedAi)
        {
            if (wasUsedAi)
            {
                // The flag is never cleared, and GetSpiritsUsageJson reports whether the AI made
                // any move at all.
                _usedAnyMoveByAI = true;
            }
            // Move layout: bits 8 to 15 select row 0 and bits 0 to 7 select row 1. Within each
            // byte, bit 6 is column 0 and bit 0 is column 6. So 0b0100000001000000 selects (0,0)
            // and (0,1).
            int xMask = (move >> 8) & 0b11111111;
            int yMask = move & 0b11111111;

            var spirits = new List<Point>();
            for (int x = 6; x >= 0; x--)
            {
                if ((xMask & 0b1) == 0b1)
                {
                    spirits.Add(new Point(x, 0));
                }
                if ((yMask & 0b1) == 0b1)
                {
                    spirits.Add(new Point(x, 1));
                }
                xMask >>= 1;
                yMask >>= 1;
            }

            outSpiritsCount = 0;
            outSpiritsColor = 0;

            if (spirits.Count == 1)
            {
                // A single spirit is accepted without any colour or position check.
                outSpiritsCount = 1;
                outSpiritsColor = this._spirits[spirits[0].x, spirits[0].y];                
            }
            else if (spirits.Count == 2)
            {
                // Two spirits must be orthogonal neighbours of the same colour. A diagonal pair, a
                // distant pair or mismatched colours leave the count at 0.
                if ((spirits[0].x == spirits[1].x && Math.Abs(spirits[0].y - spirits[1].y) == 1) ||
                    (spirits[0].y == spirits[1].y && Math.Abs(spirits[0].x - spirits[1].x) == 1))
                {
                    int c1 = this._spirits[spirits[0].x, spirits[0].y];
                    int c2 = this._spirits[spirits[1].x, spirits[1].y];
                    if (c1 == c2)
                    {
                        outSpiritsCount = 2;
                        outSpiritsColor = c1;
                    }
                }                
            }
            else if (spirits.Count == 4)
            {
                // Four spirits must fill a 2x2 square, which the bounding box check below
                // enforces. A colour mismatch stops the loop early and marks the move invalid,
                // so the box check then fails and the move falls back.
                bool sameColor = true;
                int minX = 10;
                int maxX = -1;
                int minY = 10;
                int maxY = -1;
                foreach (var spirit in spirits)
                {
                    if (spirit.x > maxX) maxX = spirit.x;
                    if (spirit.x < minX) minX = spirit.x;
                    if (spirit.y > maxY) maxY = spirit.y;
                    if (spirit.y < minY) minY = spirit.y;
                    if (outSpiritsColor == 0)
                    {
                        outSpiritsColor = this._spirits[spirit.x, spirit.y];
                    }
                    if (outSpiritsColor != this._spirits[spirit.x, spirit.y])
                    {
                        sameColor = false;
                        break;
                    }
                }
                if (sameColor && maxX - minX == 1 && maxY - minY == 1)
                {
                    outSpiritsCount = 4;
                }
            }

            // Also reached for three, five or more selected cells, and for an empty mask.
            if (outSpiritsCount == 0)
            {
                // fallback - default standard move - should never happen to AI - but may happen to player - so it won't get stucked
                outSpiritsCount = 1;
                outSpiritsColor = this._spirits[0, 0];
                spirits.Clear();
                spirits.Add(new Point(0, 0));                
            }

            // The cells are only emptied here. The board is not compacted or refilled in this
            // method.
            foreach (var spirit in spirits)
            {
                this._spirits[spirit.x, spirit.y] = 0;
            }

            // Statistics are indexed by colour - 1, so colour 1 lands in slot 0.
            int outColorIdx = outSpiritsColor - 1;

            this._usedSpirits += outSpiritsCount;
            this._usedSpiritsColor[outColorIdx] += outSpiritsCount;
            if (outSpiritsCount == 2)
            {
                this._used2SpiritsColor[outColorIdx] += 1;
            }
            if (outSpiritsCount == 4)
            {
                this._used4SpiritsColor[outColorIdx] += 1;
            }
        }

        /// <summary>
        /// Removes random spirits of the given color and fills the board up again
        /// </summary>
        public int DeleteSpirits(int color, int count)
        {
            // The returned mask uses the move layout of DecodeMoveAndConsumeSpirits: bit 6 - x,
            // plus 8 for row 0. So (0,0) sets bit 14 and (6,1) sets bit 0.
            int resultMask = 0;
            var spirits = new List<Point>();
            for (int y = 0; y <= 1; y++)
            {
                for (int x = 0; x <= 6; x++)
                {
                    if (this._spirits[x, y] == color)
                    {
                        spirits.Add(new Point(x, y));
                    }
                }
            }
            // Removes up to count random cells of the colour. When fewer such cells exist, the
            // loop simply ends early.
            for (int i = 0; i < count; i++)
            {
                if (spirits.Count == 0) break;
                int r = Battle.Rand.NextRange(0, spirits.Count - 1);
                this._spirits[spirits[r].x, spirits[r].y] = 0;
                resultMask |= (1 << (6 - spirits[r].x + (spirits[r].y == 0 ? 8 : 0)));
                spirits.RemoveAt(r);
            }
            // The board is compacted and refilled before returning, so the mask describes
            // positions as they were before compaction.
            RandomizeMissingSpirits();

            foreach (var kvpSkill in this._activeSkills)
            {
                var skill = kvpSkill.Value;
                if (skill.Color == color)
                {
                    // Skills of the removed colour become less likely for the AI. Removing 2
                    // spirits lowers a 4-spirit skill's AiChance by 2 * 4 * 5 = 40.
                    skill.AiChance -= count * skill.RequiredSpirits * 5;
                }
            }

            return resultMask;
        }

        /// <summary>
        /// Recolors random spirits of other colors to the new color
        /// </summary>
        public int ReplaceSpirits(int newColor, int count)
        {
            int resultMask = 0;
            var spirits = new List<Point>();
            for (int y = 0; y <= 1; y++)
            {
                for (int x = 0; x <= 6; x++)
                {
                    // Only occupied cells of another colour are candidates. No cell is emptied, so
                    // the board needs no refill.
                    if (this._spirits[x, y] != 0 && this._spirits[x, y] != newColor)
                    {
                        spirits.Add(new Point(x, y));
                    }
                }
            }
            for (int i = 0; i < count; i++)
            {
                if (spirits.Count == 0) break;
                int r = Battle.Rand.NextRange(0, spirits.Count - 1);
                this._spirits[spirits[r].x, spirits[r].y] = newColor;
                resultMask |= (1 << (6 - spirits[r].x + (spirits[r].y == 0 ? 8 : 0)));
                spirits.RemoveAt(r);
            }

            foreach (var kvpSkill in this._activeSkills)
            {
                var skill = kvpSkill.Value;
                if (skill.Color == newColor)
                {
                    // Cheaper skills gain more. Recolouring 2 spirits raises a 1-spirit skill by 2
                    // * 4 * 10 = 80 and a 4-spirit skill by 2 * 1 * 10 = 20.
                    skill.AiChance += count * (5 - skill.RequiredSpirits) * 10;
                }
            }

            return resultMask;
        }

        /// <summary>
        /// Forces spirits of the given color in the first columns and returns the matching move mask
        /// </summary>
        public int ForceSpiritsForCheatMove(int color, int count)
        {
            // Writes the colour into column 0, and also column 1 for four spirits, then returns
            // the mask that DecodeMoveAndConsumeSpirits reads back as those cells. Bit 14 is
            // (0,0), bit 6 is (0,1), and bits 13 and 5 add column 1. Any other count changes
            // nothing and returns 0.
            if (count == 1)
            {
                this._spirits[0, 0] = color;
                return 0b0100000000000000;
            }
            if (count == 2)
            {
                this._spirits[0, 0] = color;
                this._spirits[0, 1] = color;
                return 0b0100000001000000;
            }
            if (count == 4)
            {
                this._spirits[0, 0] = color;
                this._spirits[0, 1] = color;
                this._spirits[1, 0] = color;
                this._spirits[1, 1] = color;
                return 0b0110000001100000;
            }
            return 0;
        }

        /// <summary>
        /// Usage statistics / ... handy when balancing stuff
        /// </summary>
        public string GetSpiritsUsageJson()
        {
            // spirits_color_cnt counts spirits per colour, while the spirits2 and spirits4 arrays
            // count moves of that size per colour.
            return
                "{\"any_ai_used\":" + (_usedAnyMoveByAI ? 1 : 0) + ","
                + "\"spirits_cnt\":" + _usedSpirits + ","
                + "\"spirits_color_cnt\":[" + _usedSpiritsColor[0] + "," + _usedSpiritsColor[1] + "," + _usedSpiritsColor[2] + "],"                
                + "\"spirits2_color_cnt\":[" + _used2SpiritsColor[0] + "," + _used2SpiritsColor[1] + "," + _used2SpiritsColor[2] + "],"                
                + "\"spirits4_color_cnt\":[" + _used4SpiritsColor[0] + "," + _used4SpiritsColor[1] + "," + _used4SpiritsColor[2] + "]"
                + "}";
        }

        /// <summary>
        /// Puts a buff on the fighter - replacing the one with the same id and effect
        /// </summary>
        public void PutBuff(
            SkillBase parentSkill,
            Fighter sourceFighter,
            Fighter triggingFighter,
            BuffEffect buffEffect,
            string buffAssetCode,
            int spiritColorMask,
            int spiritCountsMask,
            double value,
            int duration)
        {
            // A buff from a non-passive skill gets no trigger and no deactivation list, so
            // TryDeactivateLevelBuffs skips it.
            var trigger = PassiveTrigger.None;
            int triggerParam = 0;
            List<Fighter> deactivateBy = null;
            if (parentSkill is PassiveSkill)
            {
                var parSkill = (PassiveSkill) parentSkill;
                trigger = parSkill.Trigger;
                triggerParam = parSkill.TriggerParam;
                deactivateBy = parSkill.GetDeactivateBuffFighters(sourceFighter, triggingFighter);
            }
            var newBuff = new Buff(
                parentSkill.BuffId,
                trigger,
                triggerParam,
                deactivateBy,
                buffEffect,
                buffAssetCode,
                spiritColorMask, 
                spiritCountsMask, 
                duration, 
                value);
            // A buff with the same BuffId and effect is replaced in place, which restarts its
            // duration and value. One skill can still hold several buffs that differ in effect.
            bool found = false;
            for (int i = 0; i < _buffs.Count; i++)
            {
                var buff = _buffs[i];
                if (buff.BuffId == parentSkill.BuffId && buff.Effect == buffEffect)
                {
                    _buffs[i] = newBuff;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _buffs.Add(newBuff);
            }
        }

        public bool HasBuff(int buffId)
        {
            // Matches by id alone, whatever the buff's effect.
            for (int i = 0; i < _buffs.Count; i++)
            {
                var b = _buffs[i];
                if (b.BuffId == buffId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sum of all buffs values of the given effect - matching the skill's spirits if restricted
        /// </summary>
        public double GetBuffEffect(BuffEffect effect, int skillColor = 0, int skillRequiredSpirits = 0)
        {
            double effectVal = 0;
            for (int i = 0; i < _buffs.Count; i++)
            {
                var b = _buffs[i];
                if (b.Effect == effect)
                {
                    // A buff with neither a colour mask nor a count mask applies to every skill. A
                    // restricted buff counts only when CheckSpiritsColorsMatch accepts the given
                    // colour and spirit count.
                    if (!(b.SpiritColorMask > 0 || b.SpiritCountsMask > 0) ||
                        b.CheckSpiritsColorsMatch(skillColor, skillRequiredSpirits))
                    {
                        effectVal += b.Value;
                    }
                }
            }
            return effectVal;
        }

        /// <summary>
        /// Removes level-triggered buffs whose conditions no longer hold for any of their sources
        /// </summary>
        public bool TryDeactivateLevelBuffs()
        {
            bool somethingWasChanged = false;
            for (int i = 0; i < _buffs.Count; i++)
            {
                var buff = _buffs[i];
                if (!buff.Trigger.IsLevelTrigger() || buff.DeactivateBy == null)
                {
                    continue;
                }
                // Counts the source fighters for which the buff's condition no longer holds. A
                // dead source always counts.
                int alreadyExcludedInstances = 0;
                foreach (var srcFighter in buff.DeactivateBy)
                {
                    if (srcFighter.IsDead() ||
                        (buff.Trigger == PassiveTrigger.HpAbove && srcFighter.GetHpPct() < buff.TriggerParam) ||
                        (buff.Trigger == PassiveTrigger.HpBelow && srcFighter.GetHpPct() >= buff.TriggerParam) ||
                        (buff.Trigger == PassiveTrigger.ShieldAbove && srcFighter.GetShieldPct() < buff.TriggerParam) ||
                        (buff.Trigger == PassiveTrigger.ShieldBelow && srcFighter.GetShieldPct() >= buff.TriggerParam) ||
                        (buff.Trigger == PassiveTrigger.IntensityEqual && !PassiveTriggerMethods.IsIntensityTriggerParamFulfilled(srcFighter, buff.TriggerParam))
                        )
                    {
                        alreadyExcludedInstances++;
                    }
                }
                // The buff goes only when every source has failed, so one source still meeting the
                // condition keeps it. An empty DeactivateBy list also matches (0 == 0), so such a
                // buff is removed on the first check.
                if (alreadyExcludedInstances == buff.DeactivateBy.Count)
                {
                    _buffs.RemoveAt(i);
                    // Steps back so that the buff shifted into slot i is not skipped.
                    i--;
                    somethingWasChanged = true;
                }
            }
            return somethingWasChanged;
        }

        /// <summary>
        /// Reduces the duration of all buffs and removes the expired ones
        /// </summary>
        private void DecreaseBuffsDuration()
        {
            for (int i = 0; i < _buffs.Count; i++)
            {
                // A false result from Reduce marks the buff as expired.
                if (!_buffs[i].Reduce())
                {
                    _buffs.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Key of a player's active skill by its color and required spirits
        /// </summary>
        private static int GetActiveSkillAccessCode(int color, int spiritsCount)
        {
            // Colour 3 with 2 spirits gives 32. Codes stay distinct while spirit counts are below
            // 10.
            return color * 10 + spiritsCount;
        }

        public ActiveSkill GetActiveSkillBySpirits(int color, int spiritsCount)
        {
            int code = GetActiveSkillAccessCode(color, spiritsCount);
            // A missing combination throws instead of returning null.
            if (!this._activeSkills.ContainsKey(code))
            {
                throw new Exception("Fighter #" + this._id + " " + this._name + 
                    " doesn't contain skill for [color,spirits]: " +
                    color + "," + spiritsCount);
            }
            return this._activeSkills[code];
        }

        public List<ActiveSkill> GetAllActiveSkills()
        {
            // The list is new, but it holds the same skill objects, so changes made through it
            // reach this fighter's skills.
            var res = new List<ActiveSkill>();
            foreach (var skl in this._activeSkills)
            {
                res.Add(skl.Value);
            }
            return res;
        }

        /// <summary>
        /// Mob skill selection - by waits
        /// </summary>
        public ActiveSkill GetMobSkillByWait()
        {
            /* A mob has at most two skills */
            if (_wait2_0 > 0 && _wait2 == 0)
            {
                // The second skill takes priority on the turn its countdown reaches 0, and the
                // countdown then restarts. Otherwise skill 1 is used, and a mob with no skills
                // makes the dictionary indexer throw.
                _wait2 = _wait2_0;
                return _activeSkills[2];
            }
            return _activeSkills[1];
        }

        #endregion Methods
    }
}

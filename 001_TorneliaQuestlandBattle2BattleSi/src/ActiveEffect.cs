/*
 * Parses comma-separated skill effect definitions into objects that pick battle targets and apply
 * one effect to each target. Each string starts with three targeting tokens (team, range, row),
 * which ActiveEffectBase's constructor parses. Effect-specific tokens follow, and each subclass
 * constructor reads them in a fixed order through the shared GetNextParam cursor. At battle time
 * GetEffectTargets turns a caster, both teams and an optional suggested position into a target
 * list. ExecuteEffect then runs for one source and one target, changes the target and returns
 * result strings, or null when a chance roll fails. Level-scaled values are recomputed from the
 * parent skill's Level on every read.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// Which side GetEffectTargets draws from: Self short-circuits to the caster, Friend uses the
    /// caster's team, and Enemy uses the other team.
    /// </summary>
    public enum TargetTeam
    {
        Enemy,
        Self,
        Friend
        };
    /// <summary>
    /// Row is only a preference: GetEffectTargets falls back to the whole team when no eligible
    /// fighter is in the requested row.
    /// </summary>
    public enum TargetRow
    {
        Any,
        Front,
        Back
    };
    /// <summary>
    /// How many fighters GetEffectTargets returns from the filtered pool: every eligible one, one
    /// (the suggested position, or else the first in list order), or one picked by GMath.Rand.
    /// </summary>
    public enum TargetRange
    {
        Single,
        All,
        RandomOne
    };

    /// <summary>
    /// Base for every effect kind. It owns the tokenized argument array and the targeting settings,
    /// and leaves Times, WorksOnDead and ExecuteEffect to subclasses.
    /// </summary>
    public abstract class ActiveEffectBase
    {
        /// <summary>
        /// Gives subclasses Level for their scaled values and Color for the caster's colour
        /// enhancement.
        /// </summary>
        protected readonly ActiveSkill _parentSkill;
        protected readonly TargetTeam _targetTeam;
        protected readonly TargetRange _targetRange;
        protected readonly TargetRow _targetRow;

        protected ActiveEffectBase(ActiveSkill parentSkill, string args)
        {
            _parentSkill = parentSkill;
            // Split on commas with no trimming, so a token with a leading space such as " all"
            // matches no case and throws. The check below needs at least one token after the three
            // targeting ones; each subclass checks its own larger minimum.
            _splitedParams = args.Split(',');
            if (_splitedParams.Length < 4)
                throw new Exception("Insufficient number of args for target and effect: " + args);

            // Tokens are consumed strictly in order: team, range, row. The subclass constructor
            // body runs after this one, so its first GetNextParam returns the token at index 3.
            string team = GetNextParam();
            switch (team)
            {
                case "enemy":
                    _targetTeam = TargetTeam.Enemy;
                    break;
                case "self":
                    _targetTeam = TargetTeam.Self;
                    break;
                case "friend":
                    _targetTeam = TargetTeam.Friend;
                    break;
                default:
                    throw new Exception("Target team not defined properly: " + team);
            }

            string range = GetNextParam();
            switch (range)
            {
                case "single":
                    _targetRange = TargetRange.Single;
                    break;
                case "all":
                    _targetRange = TargetRange.All;
                    break;
                case "random_one":
                    _targetRange = TargetRange.RandomOne;
                    break;
                default:
                    throw new Exception("Target range not defined properly: " + range);
            }

            string row = GetNextParam();
            switch (row)
            {
                case "any":
                    _targetRow = TargetRow.Any;
                    break;
                case "front":
                    _targetRow = TargetRow.Front;
                    break;
                case "back":
                    _targetRow = TargetRow.Back;
                    break;
                default:
                    throw new Exception("Target row not defined properly: " + row);
            }
        }

        public TargetTeam TargetTeam { get { return _targetTeam; } }
        public TargetRange TargetRange { get { return _targetRange; } }
        public TargetRow TargetRow { get { return _targetRow; } }

        /// <summary>
        /// WorksOnDead is fixed per subclass and drives every dead/alive test in GetEffectTargets.
        /// </summary>
        public abstract int Times { get; }
        public abstract bool WorksOnDead { get; }

        /// <summary>
        /// Token cursor shared by the base and subclass constructors. It is declared below the
        /// constructor but set there before any read. Reading past the end throws
        /// IndexOutOfRangeException, which the count checks in each constructor guard against.
        /// </summary>
        private readonly string[] _splitedParams;
        private int _splitedIndex;

        protected string GetNextParam()
        {
            return _splitedParams[_splitedIndex++];
        }

        /// <summary>
        /// Counts the tokens after the three targeting tokens, no matter how many have been read.
        /// For "enemy,all,any,1,attack,1,10,20,0.5,30,1" the array has 11 entries, so this returns
        /// 8.
        /// </summary>
        protected int GetEffectParamsCount()
        {
            return _splitedParams.Length - 3;
        }

        /// <summary>
        /// Builds the target list in three stages: an optional row filter, a fallback to the full
        /// team, then range selection. suggestedTarget is a Position, and 0 means no suggestion.
        /// The result can be empty when no fighter in the chosen team passes the dead/alive test.
        /// </summary>
        public List<Fighter> GetEffectTargets(Fighter me, List<Fighter> myTeam, List<Fighter> enemyTeam, int suggestedTarget)
        {
            List<Fighter> filteredFighters = new List<Fighter>();

            // Self ignores range, row and WorksOnDead, so the caster is returned even if its state
            // doesn't match.
            if (_targetTeam == TargetTeam.Self) // self is easy :)
            {
                return new List<Fighter> { me };
            }

            // Keeps fighters in the requested row whose state matches WorksOnDead: alive for most
            // effects, dead for resurrection.
            if (_targetRow != TargetRow.Any)
            {
                List<Fighter> enemyFighters = (_targetTeam == TargetTeam.Friend) ? myTeam : enemyTeam;
                foreach (Fighter fighter in enemyFighters)
                {
                    if ((_targetRow == TargetRow.Front && fighter.IsFrontRow) ||
                        (_targetRow == TargetRow.Back && fighter.IsBackRow))
                    {
                        if ((WorksOnDead && fighter.IsDead()) ||
                            (!WorksOnDead && fighter.IsAlive()))
                        {
                            filteredFighters.Add(fighter);
                        }
                    }
                }
            }

            // hm... ok target determined by row contains nobody, take the whole target team
            if (filteredFighters.Count == 0)
            {
                // Also reached for TargetRow.Any, which never fills the list. Example: Front with
                // every front-row enemy dead leaves the list empty, so the whole enemy team, back
                // row included, is used. The team list itself is assigned here, and the code after
                // only reads it.
                filteredFighters = (_targetTeam == TargetTeam.Friend) ? myTeam : enemyTeam;
            }

            // The dead/alive test is repeated because the fallback list is unfiltered.
            if (_targetRange == TargetRange.All)
            {
                List<Fighter> victims = new List<Fighter>();
                foreach (Fighter aliveEnemy in filteredFighters)
                {
                    if ((WorksOnDead && aliveEnemy.IsDead()) ||
                        (!WorksOnDead && aliveEnemy.IsAlive()))
                    {
                        victims.Add(aliveEnemy);
                    }
                }
                return victims;
            }
            else if (_targetRange == TargetRange.Single)
            {
                List<Fighter> victims = new List<Fighter>();
                // Single prefers the fighter at the suggested Position if it is eligible.
                // Otherwise, or with no suggestion, it takes the first eligible fighter in list
                // order.
                if (suggestedTarget != 0)
                {
                    foreach (Fighter aliveEnemy in filteredFighters)
                    {
                        if (aliveEnemy.Position == suggestedTarget && ((WorksOnDead && aliveEnemy.IsDead()) ||
                            (!WorksOnDead && aliveEnemy.IsAlive())))
                        {
                            victims.Add(aliveEnemy);
                            return victims;
                        }
                    }
                }
                foreach (Fighter aliveEnemy in filteredFighters)
                {
                    if ((WorksOnDead && aliveEnemy.IsDead()) || (!WorksOnDead && aliveEnemy.IsAlive()))
                    {
                        victims.Add(aliveEnemy);
                        break;
                    }
                }
                return victims;
            }
            else /* RANDOM ONE */
            {
                List<Fighter> livingFighters = new List<Fighter>();
                List<Fighter> victims = new List<Fighter>();
                foreach (Fighter fighter in filteredFighters)
                {
                    if ((WorksOnDead && fighter.IsDead()) ||
                        (!WorksOnDead && fighter.IsAlive()))
                    {
                        livingFighters.Add(fighter);
                    }
                }
                if (livingFighters.Count > 0)
                {
                    // The index is drawn with GMath.Rand(0, Count - 1) over eligible fighters
                    // only, and nothing is added when none qualify.
                    victims.Add(livingFighters[GMath.Rand(0, (livingFighters.Count - 1))]);
                }
                return victims;
            }
        }

        /// <summary>
        /// Applies the effect from src to one target dst and returns display strings such as
        /// "-dmg=120". Implementations with a chance roll return null when it fails.
        /// </summary>
        public abstract List<String> ExecuteEffect(Fighter src, Fighter dst);
    }

    /// <summary>
    /// Temporary stat buff: rolls a value, scales it and hands it to dst.PutBuff with the
    /// configured duration.
    /// </summary>
    public class ActiveEffectAttribute : ActiveEffectBase
    {
        public enum AttributeKind
        {
            Attack,
            Defence,
            Magic,
            Hp,
            Crit,
            Dodge
        };

        /// <summary>
        /// Level-scaled values use Math.Round, which rounds midpoints to even. Base 10, level 5 and
        /// delta 1.5 give 17.5, rounded to 18. Base 10, level 5 and delta 1.3 give 16.5, rounded to
        /// 16.
        /// </summary>
        public int ValueMin { get { return (int)Math.Round(_valueMin + (_parentSkill.Level * _valueDeltaLevel)); } }
        public int ValueMax { get { return (int)Math.Round(_valueMax + (_parentSkill.Level * _valueDeltaLevel)); } }
        public int Chance { get { return (int)Math.Round(_chance + (_parentSkill.Level * _chanceDeltaLevel)); } }
        public override int Times { get { return 1; } }
        public override bool WorksOnDead { get { return false; } }

        private readonly AttributeKind _kind;
        private readonly bool _valueIsPercent;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly double _valueDeltaLevel;
        private readonly int _duration;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;

        public ActiveEffectAttribute(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Expects kind, percent flag, min, max, value delta, duration, chance and chance
            // delta, in that order.
            if (GetEffectParamsCount() < 8)
                throw new Exception("Insufficient number of args for effect attribute, expecting 3+8, got: " + args);

            string kind = GetNextParam();
            switch (kind)
            {
                case "attack":
                    _kind = AttributeKind.Attack;
                    break;
                case "defence":
                    _kind = AttributeKind.Defence;
                    break;
                case "magic":
                    _kind = AttributeKind.Magic;
                    break;
                case "hp":
                    _kind = AttributeKind.Hp;
                    break;
                case "crit":
                    _kind = AttributeKind.Crit;
                    break;
                case "dodge":
                    _kind = AttributeKind.Dodge;
                    break;
                default:
                    throw new Exception("Unknown attribute kind: " + kind);
            }
            // Only the exact token "1" turns on percent mode; anything else means a flat value.
            _valueIsPercent = GetNextParam() == "1";
            // TryParse results are ignored, so an unreadable number becomes 0. Double.TryParse
            // without a culture uses the current culture's decimal separator.
            Int32.TryParse(GetNextParam(), out _valueMin);
            Int32.TryParse(GetNextParam(), out _valueMax);
            Double.TryParse(GetNextParam(), out _valueDeltaLevel);
            Int32.TryParse(GetNextParam(), out _duration);
            Int32.TryParse(GetNextParam(), out _chance);
            Double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }

        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            // A failed chance roll applies nothing. The method returns null on every path, so
            // callers get no result strings from this effect.
            if (!GMath.IsRandPercent(Chance))
                return null;

            // Percent values come from dst's own stats, not the caster's. Example: dst defence 200
            // and a roll of 10 give 200 * 10 / 100 = 20. Crit and Dodge are always flat rolls and
            // ignore the percent flag.
            long val = 0;
            PassiveSkill.PassiveEffect passive = PassiveSkill.PassiveEffect.AttributeAttack;
            switch (_kind)
            {
                case AttributeKind.Attack:
                    val = _valueIsPercent ? dst.GetDamage(true) * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeAttack;
                    break;
                case AttributeKind.Defence:
                    val = _valueIsPercent ? dst.GetDefence() * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeDefence;
                    break;
                case AttributeKind.Magic:
                    val = _valueIsPercent ? dst.GetMagic(false) * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeMagic;
                    break;
                case AttributeKind.Hp:
                    val = _valueIsPercent ? dst.getHp0() * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeHp;
                    break;
                case AttributeKind.Crit:
                    val = GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeCrit;
                    break;
                case AttributeKind.Dodge:
                    val = GMath.Rand(ValueMin, ValueMax);
                    passive = PassiveSkill.PassiveEffect.AttributeDodge;
                    break;
            }
            // A zero value adds no buff. Otherwise the caster's enhancement for the skill colour
            // scales it with integer division: 20 with 25% enhancement gives 20 * 125 / 100 = 25.
            if (val != 0)
            {
                val = val * (100 + src.getColorEnhancePct(_parentSkill.Color)) / 100;
                dst.PutBuff(passive, val, _duration);
            }
            return null;
        }
    }

    /// <summary>
    /// Changes balls on the target by deleting or replacing a rolled count of balls of one colour
    /// code.
    /// </summary>
    public class ActiveEffectBall : ActiveEffectBase
    {
        public enum BallEffect
        {
            Replace,
            Delete,
            useNexeM
        };

        public enum BallColor
        {
            Blue,
            White,
            Yellow,
            Random
        };

        /// <summary>
        /// Only the chance scales with level; the ball count uses the raw min and max.
        /// </summary>
        public int Chance { get { return (int)Math.Round(_chance + (_parentSkill.Level * _chanceDeltaLevel)); } }
        public override int Times { get { return 1; } }
        public override bool WorksOnDead { get { return false; } }

        private readonly BallEffect _effect;
        private readonly BallColor _color;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;

        public ActiveEffectBall(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Expects effect, colour, min, max, chance and chance delta.
            if (GetEffectParamsCount() < 6)
                throw new Exception("Insufficient number of params for effect ball, expecting 3+6, got: " + args);

            string effect = GetNextParam();
            switch (effect)
            {
                case "replace":
                    _effect = BallEffect.Replace;
                    break;
                case "delete":
                    _effect = BallEffect.Delete;
                    break;
                case "useN_exeM":
                    _effect = BallEffect.useNexeM;
                    break;
                default:
                    throw new Exception("Unknown effect for ball effect, got: " + effect);
            }

            string color = GetNextParam();
            switch (color)
            {
                case "blue":
                    _color = BallColor.Blue;
                    break;
                case "white":
                    _color = BallColor.White;
                    break;
                case "yellow":
                    _color = BallColor.Yellow;
                    break;
                case "random":
                    _color = BallColor.Random;
                    break;
                default:
                    throw new Exception("Unknown color for ball color, got: " + color);
            }
            Int32.TryParse(GetNextParam(), out _valueMin);
            Int32.TryParse(GetNextParam(), out _valueMax);
            Int32.TryParse(GetNextParam(), out _chance);
            Double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }

        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            if (!GMath.IsRandPercent(Chance))
                return null;

            List<string> results = new List<String>();
            // Random picks a code with GMath.Rand(1, 3), matching the codes Color2Int gives Blue,
            // White and Yellow. Color2Int is only called for non-Random colours here.
            var count = GMath.Rand(_valueMin, _valueMax);
            var color = _color != BallColor.Random ? Color2Int(_color) : GMath.Rand(1, 3);
            // Only Delete and Replace act on dst. For useNexeM the returned list is empty rather
            // than null.
            if (_effect == BallEffect.Delete)
            {
                dst.DeleteBalls(color, count);
                results.Add(("ballsdel=" + color + "," + count));
            }
            if (_effect == BallEffect.Replace)
            {
                dst.ReplaceBalls(color, count);
                results.Add(("ballsreplace=" + color + "," + count));
            }
            return results;
        }

        /// <summary>
        /// Maps the fixed colours to codes 1, 2 and 3. Random has no code and throws.
        /// </summary>
        public static int Color2Int(BallColor c)
        {
            if (c == BallColor.Blue)
                return 1;
            if (c == BallColor.White)
                return 2;
            if (c == BallColor.Yellow)
                return 3;
            throw new Exception("Wrong value at color to color-code convertion");
        }
    }

    /// <summary>
    /// Delays the target through prolongWait with a flat value; only the chance scales with level.
    /// </summary>
    public class ActiveEffectStun : ActiveEffectBase
    {
        public int Chance { get { return (int)Math.Round(_chance + (_parentSkill.Level * _chanceDeltaLevel)); } }
        public override int Times { get { return 1; } }
        public override bool WorksOnDead { get { return false; } }

        private readonly int _value;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;

        public ActiveEffectStun(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Expects value, chance and chance delta.
            if (GetEffectParamsCount() < 3)
                throw new Exception("Insufficient number of params for effect stun, expecting 3+3, got: " + args);

            Int32.TryParse(GetNextParam(), out _value);
            Int32.TryParse(GetNextParam(), out _chance);
            Double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }

        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            if (!GMath.IsRandPercent(Chance))
                return null;

            List<string> results = new List<String>();
            dst.prolongWait(_value);
            // The result string reports the raw stun value; no colour enhancement applies.
            results.Add(("stun=" + _value));
            return results;
        }
    }

    /// <summary>
    /// Revives a fighter with an amount of HP. WorksOnDead returns true, so GetEffectTargets picks
    /// only dead fighters for this effect.
    /// </summary>
    public class ActiveEffectResurrection : ActiveEffectBase
    {
        public int HpMin { get { return (int)Math.Round(_hpMin + (_parentSkill.Level * _hpDeltaLevel)); } }
        public int HpMax { get { return (int)Math.Round(_hpMax + (_parentSkill.Level * _hpDeltaLevel)); } }
        public int Chance { get { return (int)Math.Round(_chance + (_parentSkill.Level * _chanceDeltaLevel)); } }
        public override int Times { get { return 1; } }
        public override bool WorksOnDead { get { return true; } }

        private readonly bool _valueIsPercent;
        private readonly int _hpMin;
        private readonly int _hpMax;
        private readonly double _hpDeltaLevel;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;

        public ActiveEffectResurrection(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Expects percent flag, hp min, hp max, hp delta, chance and chance delta.
            if (GetEffectParamsCount() < 6)
                throw new Exception("Insufficient number of params for effect resurrection, expecting 3+4, got: " + args);

            _valueIsPercent = GetNextParam() == "1";
            Int32.TryParse(GetNextParam(), out _hpMin);
            Int32.TryParse(GetNextParam(), out _hpMax);
            Double.TryParse(GetNextParam(), out _hpDeltaLevel);
            Int32.TryParse(GetNextParam(), out _chance);
            Double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }



        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            if (!GMath.IsRandPercent(Chance))
                return null;
            List<string> results = new List<String>();
            // Percent mode takes a share of dst's getHp0, and flat mode is capped at getHp0. The
            // colour enhancement comes after that cap: getHp0 1000, a flat roll of 1500 and 20%
            // enhancement give min(1000, 1500) = 1000, then 1000 * 120 / 100 = 1200.
            long val = _valueIsPercent ? dst.getHp0() * GMath.Rand(HpMin, HpMax) / 100 : Math.Min(dst.getHp0(), (long)GMath.Rand(HpMin, HpMax));
            val = val * (100 + src.getColorEnhancePct(_parentSkill.Color)) / 100;
            dst.ResurrectFighter(val);
            results.Add("revive=" + val);
            return results;
        }

    }

    /// <summary>
    /// Damage effect with an attack formula and a magic formula. Each splits the rolled damage into
    /// a part that the target's defence reduces and a part that skips defence.
    /// </summary>
    public class ActiveEffectHit : ActiveEffectBase
    {
        public enum HitSource
        {
            Attack,
            Magic
        };

        private int ValueMin { get { return (int)Math.Round(_valueMin + (_parentSkill.Level * _valueDeltaLevel)); } }
        private int ValueMax { get { return (int)Math.Round(_valueMax + (_parentSkill.Level * _valueDeltaLevel)); } }
        private int SkipDefencePercentMin { get { return (int)Math.Round(_skipDefencePercentMin + (_parentSkill.Level * _skipDefenceDeltaLevel)); } }
        private int SkipDefencePercentMax { get { return (int)Math.Round(_skipDefencePercentMax + (_parentSkill.Level * _skipDefenceDeltaLevel)); } }
        public override int Times { get { return _times; } }
        public override bool WorksOnDead { get { return false; } }

        private readonly int _times;
        private readonly HitSource _hitSource;
        private readonly bool _valueIsPercent;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly double _valueDeltaLevel;
        private readonly int _skipDefencePercentMin;
        private readonly int _skipDefencePercentMax;
        private readonly double _skipDefenceDeltaLevel;

        public ActiveEffectHit(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Accepts 8 or more effect tokens: times, source, percent flag, min, max, value delta
            // and skip min. Then comes either skip delta (8 tokens) or skip max and skip delta (9
            // or more). Tokens past the ninth are never read.
            if (GetEffectParamsCount() < 8)
                throw new Exception("Insufficient number of params for effect hit, expecting 3+8/9, got: " + args);

            string arg;
            if (GetEffectParamsCount() == 8)
            {
                Int32.TryParse(GetNextParam(), out _times);
                arg = GetNextParam();
                switch (arg)
                {
                    case "attack":
                        _hitSource = HitSource.Attack;
                        break;
                    case "magic":
                        _hitSource = HitSource.Magic;
                        break;
                    default:
                        throw new Exception("Unknown param for hitSource: " + arg);
                }
                _valueIsPercent = GetNextParam() == "1";
                Int32.TryParse(GetNextParam(), out _valueMin);
                Int32.TryParse(GetNextParam(), out _valueMax);
                Double.TryParse(GetNextParam(), out _valueDeltaLevel);
                Int32.TryParse(GetNextParam(), out _skipDefencePercentMin);
                // With one skip value, min and max are equal, so the skip-defence percent is fixed
                // for a given level.
                _skipDefencePercentMax = _skipDefencePercentMin;
                Double.TryParse(GetNextParam(), out _skipDefenceDeltaLevel);
            }
            else
            {
                Int32.TryParse(GetNextParam(), out _times);
                arg = GetNextParam();
                switch (arg)
                {
                    case "attack":
                        _hitSource = HitSource.Attack;
                        break;
                    case "magic":
                        _hitSource = HitSource.Magic;
                        break;
                    default:
                        throw new Exception("Unknown param for hitSource: " + arg);
                }
                _valueIsPercent = GetNextParam() == "1";
                Int32.TryParse(GetNextParam(), out _valueMin);
                Int32.TryParse(GetNextParam(), out _valueMax);
                Double.TryParse(GetNextParam(), out _valueDeltaLevel);
                Int32.TryParse(GetNextParam(), out _skipDefencePercentMin);
                Int32.TryParse(GetNextParam(), out _skipDefencePercentMax);
                Double.TryParse(GetNextParam(), out _skipDefenceDeltaLevel);
            }
        }

        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            List<string> results = new List<String>();
            if (_hitSource == HitSource.Attack)
            {
                // Base damage is a percent of the caster's GetDamage or a flat roll, then scaled
                // by the colour enhancement.
                long val = (_valueIsPercent ? src.GetDamage(false) * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax)) * (100 + src.getColorEnhancePct(_parentSkill.Color)) / 100;
                int skipPct = GMath.Rand(SkipDefencePercentMin, SkipDefencePercentMax);
                long hp = val * (100 - skipPct) / 100; // hp part of damage depends on attack of caster
                long skipHP = val * skipPct / 100; // skip defence part of damage depends on attack of caster as well
                // Example: val 1000 and skipPct 30 give hp 700 and skipHP 300. dst defence 400 and
                // damage 200 give def 300, so finalDamage = max(0, 700 - 300) + 300 = 700. Defence
                // never reduces the skip part; a high def can only zero the hp part.
                long def = dst.GetDefence() / 2 + dst.GetDamage(false) / 2; // defence of enemy is define 50% defence and 50% attack
                long finalDamage = (long)GMath.Round(Math.Max(0, hp - def)) + skipHP;
                int percent = 0;
                // Target reductions add up: red_all_per 10 plus red_melee_per 10 turn 700 into
                // 560. A sum over 100 gives a negative product, which the clamp below sets to 0.
                percent += dst.getPassiveModifier(PassiveSkillEffect.red_all_per);
                percent += dst.getPassiveModifier(PassiveSkillEffect.red_melee_per);
                if (percent != 0)
                    finalDamage = (long)GMath.Round((double)finalDamage * (1 - ((double)percent / 100)));
                finalDamage = Math.Max(0, finalDamage);

                percent = 0;
                // Caster bonuses are applied after the clamp and floored: 10% turns 560 into 616.
                percent += src.getPassiveModifier(PassiveSkillEffect.hit_all_per);
                percent += src.getPassiveModifier(PassiveSkillEffect.hit_melee_per);
                if (percent != 0)
                    finalDamage = GMath.Floor((double)finalDamage * (1 + ((double)percent / 100)));
                // Only player casters can crit. The chance adds melee_crit_chance_per to
                // getCritChance, and the target's red_melee_crit_hit_per then cuts the critical
                // result.
                if (src.IsPlayer() && GMath.IsRandPercent(src.getCritChance() + src.getPassiveModifier(PassiveSkillEffect.melee_crit_chance_per)))
                {
                    finalDamage = GMath.Floor(finalDamage * src.getCritValue());
                    percent = dst.getPassiveModifier(PassiveSkillEffect.red_melee_crit_hit_per);
                    if (percent != 0)
                        finalDamage = (long)GMath.Round(finalDamage * (1 - ((double)percent / 100)));
                    results.Add("+crit");
                }
                // Dodge is rolled after crit, so it zeroes even a critical hit, and both markers
                // can appear in the results.
                if (GMath.IsRandPercent(dst.getDodge()))
                {
                    finalDamage = 0;
                    results.Add("-dodge");
                }
                // The ticket multiplier only raises damage; values of 1 or less are ignored.
                if (src.getTicketMultiplier() > 1)
                {
                    finalDamage = GMath.Floor(finalDamage * src.getTicketMultiplier());
                }
                // takeHP receives the final value, 0 after a dodge included.
                dst.takeHP(finalDamage);
                results.Add(("-dmg=" + finalDamage));
            }
            if (_hitSource == HitSource.Magic)
            {
                // The magic hit uses the caster's GetMagic, and its defence term uses the target's
                // magic instead of attack. It has no crit or dodge roll.
                Int64 val = (_valueIsPercent ? src.GetMagic(false) * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax)) * (100 + src.getColorEnhancePct(_parentSkill.Color)) / 100;
                int skipPct = GMath.Rand(SkipDefencePercentMin, SkipDefencePercentMax);
                long hp = val * (100 - skipPct) / 100; // hp part of damage depends on magic of caster
                long skipHP = val * skipPct / 100; // skip defence part of damage depends on magic of caster as well
                long def = dst.GetDefence() / 2 + dst.GetMagic(false) / 2; // defence of enemy is define 50% defence and 50% magic
                long finalDamage = (long)GMath.Round(Math.Max(0, hp - def)) + skipHP;
                int percent = 0;
                percent += dst.getPassiveModifier(PassiveSkillEffect.red_all_per);
                percent += dst.getPassiveModifier(PassiveSkillEffect.red_magic_per);
                if (percent != 0)
                    finalDamage = (long)GMath.Round((double)finalDamage * (1 - ((double)percent / 100)));
                if (finalDamage < 0)
                    finalDamage = 0;

                percent = 0;
                // Adds active_skills_value_per, which the attack path doesn't, and rounds instead
                // of flooring.
                percent += src.getPassiveModifier(PassiveSkillEffect.active_skills_value_per);
                percent += src.getPassiveModifier(PassiveSkillEffect.hit_all_per);
                percent += src.getPassiveModifier(PassiveSkillEffect.hit_magic_per);
                if (percent != 0)
                    finalDamage = (long)GMath.Round((double)finalDamage * (1 + ((double)percent / 100)));
                double ticketMultiplier = src.getTicketMultiplier();
                if (ticketMultiplier > 1)
                {
                    finalDamage = GMath.Floor(finalDamage * ticketMultiplier);
                }
                dst.takeHP(finalDamage);
                results.Add(("-dmg=" + finalDamage));
            }
            return results;
        }
    }

    /// <summary>
    /// Restores HP to the target, with the amount based on the caster's stats.
    /// </summary>
    public class ActiveEffectHeal : ActiveEffectBase
    {
        public enum HealSource
        {
            MaxHp,
            Magic
        };

        public override int Times { get { return _times; } }
        public override bool WorksOnDead { get { return false; } }

        private readonly int _times;
        private readonly HealSource _healSource;
        private readonly bool _valueIsPercent;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly double _valueDeltaLevel;

        private int ValueMin { get { return (int)Math.Round(_valueMin + (_parentSkill.Level * _valueDeltaLevel)); } }
        private int ValueMax { get { return (int)Math.Round(_valueMax + (_parentSkill.Level * _valueDeltaLevel)); } }

        public ActiveEffectHeal(ActiveSkill parentSkill, string args)
            : base(parentSkill, args)
        {
            // Expects times, source, percent flag, min, max and value delta.
            if (GetEffectParamsCount() < 6)
                throw new Exception("Insufficient number of args for effect hit, expecting 3+6, got: " + args);

            Int32.TryParse(GetNextParam(), out _times);
            // Any token other than "maxhp" selects Magic, so a misspelled source is not rejected.
            _healSource = (GetNextParam() == "maxhp") ? HealSource.MaxHp : HealSource.Magic;
            _valueIsPercent = GetNextParam() == "1";
            Int32.TryParse(GetNextParam(), out _valueMin);
            Int32.TryParse(GetNextParam(), out _valueMax);
            Double.TryParse(GetNextParam(), out _valueDeltaLevel);
        }

        public override List<String> ExecuteEffect(Fighter src, Fighter dst)
        {
            var results = new List<string>();
            // The percent base is the caster's getHp0 or magic, not the target's. Caster hp0 2000
            // and a roll of 15 give 300, and 10% colour enhancement makes that 330. There is no
            // chance roll, so every call heals.
            Int64 healBase = _healSource == HealSource.MaxHp ? src.getHp0() : src.GetMagic(false);
            Int64 val = _valueIsPercent ? healBase * GMath.Rand(ValueMin, ValueMax) / 100 : GMath.Rand(ValueMin, ValueMax);
            val = val * (100 + src.getColorEnhancePct(_parentSkill.Color)) / 100;
            dst.AddHP(val);
            results.Add("+heal=" + val);
            return results;
        }
    }
}

/*
 * Base for every skill effect. The constructor splits a comma-separated argument string and reads
 * the targeting tokens through a shared cursor. Skills of type ActiveSkill read team, range and
 * row first; other skills read a single passive target token. Subclasses then continue reading
 * their own parameters with GetNextParam, in order. GetActiveEffectTargets and GetPassiveTargets
 * turn the parsed targeting into fighter lists, and the level helpers scale values and format them
 * for descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public abstract class EffectBase
    {
        protected readonly SkillBase _parentSkill;
        protected readonly ActiveTargetTeam _targetTeam;
        protected readonly ActiveTargetRange _targetRange;
        protected readonly ActiveTargetRow _targetRow;
        protected readonly PassiveTarget _passiveTarget;        
        protected readonly int _assetId;
        protected readonly int _assetIdv2;
        /// <summary>
        /// The split tokens and the read cursor are shared by this constructor and subclass
        /// parsing, so tokens are consumed strictly left to right.
        /// </summary>
        [NonSerialized]        
        private readonly string[] _splitedParams;
        [NonSerialized]
        private int _splitedIndex;

        public abstract List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null);

        public abstract int Times
        {
            get;
        }

        protected abstract bool WorksOnDead
        {
            get;
        }

        public abstract void FormatDescription(bool forBattle, ref string description, bool showIncrements);

        public ActiveTargetTeam TargetTeam
        {
            get { return _targetTeam; }
        }
        
        public ActiveTargetRange TargetRange
        {
            get { return _targetRange; }
        }

        public ActiveTargetRow TargetRow
        {
            get { return _targetRow; }
        }

        public PassiveTarget PassiveTarget
        {
            get { return _passiveTarget; }
        }

        protected EffectBase(SkillBase parentSkill, string args, int assetId, int assetIdv2 = 0)
        {
            _parentSkill = parentSkill;

            _assetId = assetId;
            _assetIdv2 = assetIdv2;

            if (parentSkill is ActiveSkill)
            {
                _splitedParams = args.Split(',');
                // Three targeting tokens plus at least one effect parameter are required:
                // "enemy,single,any,100" is the shortest accepted form.
                if (_splitedParams.Length < 4)
                {
                    throw new Exception("Insufficient number of args for target and effect: " + args);
                }

                string team = GetNextParam();
                switch (team)
                {
                    case "enemy":
                        _targetTeam = ActiveTargetTeam.Enemy;
                        break;
                    case "self":
                        _targetTeam = ActiveTargetTeam.Self;
                        break;
                    case "friend":
                        _targetTeam = ActiveTargetTeam.Friend;
                        break;
                    default:
                        throw new Exception("Target team not defined properly: " + team);
                }

                string range = GetNextParam();
                switch (range)
                {
                    case "single":
                        _targetRange = ActiveTargetRange.Single;
                        break;
                    case "all":
                        _targetRange = ActiveTargetRange.All;
                        break;
                    case "random_one":
                        _targetRange = ActiveTargetRange.RandomOne;
                        break;
                    case "use_from_previous_effect":
                        _targetRange = ActiveTargetRange.UseFromPreviousEffect;
                        break;
                    default:
                        throw new Exception("Target range not defined properly: " + range);
                }

                string row = GetNextParam();
                switch (row)
                {
                    case "any":
                        _targetRow = ActiveTargetRow.Any;
                        break;
                    case "front":
                        _targetRow = ActiveTargetRow.Front;
                        break;
                    case "back":
                        _targetRow = ActiveTargetRow.Back;
                        break;
                    default:
                        throw new Exception("Target row not defined properly: " + row);
                }
            }
            else
            {
                // Any parent skill that is not an ActiveSkill takes this path. It needs one target
                // token plus at least one effect parameter.
                _splitedParams = args.Split(',');
                if (_splitedParams.Length < 2)
                {
                    throw new Exception("Insufficient number of args for target and effect: " + args);
                }

                string targetMode = GetNextParam();
                switch (targetMode)
                {
                    case "self":
                        _passiveTarget = PassiveTarget.Self;
                        break;
                    case "friends":
                        _passiveTarget = PassiveTarget.Friends;
                        break;
                    case "enemies":
                        _passiveTarget = PassiveTarget.Enemies;
                        break;
                    case "interaction_enemy":
                        _passiveTarget = PassiveTarget.InteractionEnemy;
                        break;
                    case "triggering_fighter":
                        _passiveTarget = PassiveTarget.TriggeringFighter;
                        break;
                    default:
                        throw new Exception("Passive target not defined properly: " + targetMode);
                }
            }
        }

        /// <summary>
        /// Each call advances the cursor by one; reading past the last token throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected string GetNextParam()
        {
            return _splitedParams[_splitedIndex++];
        }

        /// <summary>
        /// Counts only the tokens after the targeting ones: "enemy,single,any,100,5" gives 5 - 3 =
        /// 2. This method tests for PassiveSkill, while the constructor tests for ActiveSkill.
        /// </summary>
        protected int GetEffectParamsCount()
        {
            int toTake = (_parentSkill is PassiveSkill) ? 1 : 3;
            return _splitedParams.Length - toTake;
        }

        /// <summary>
        /// Self targeting returns the owner without any alive or dead check. Every other range
        /// filters by WorksOnDead, so dead fighters are targeted only by effects that declare it.
        /// </summary>
        public List<Fighter> GetActiveEffectTargets(Fighter me, List<Fighter> myTeam, List<Fighter> enemyTeam, int suggestedTarget)
        {
            if (_targetTeam == ActiveTargetTeam.Self)
            {
                return new List<Fighter> {me};
            }

            List<Fighter> potentialTargets = new List<Fighter>();

            // We reduce the list by rows first
            if (_targetRow != ActiveTargetRow.Any)
            {
                // The row filter already applies the alive or dead test, so a row with no eligible
                // fighters yields an empty list here.
                var list = _targetTeam == ActiveTargetTeam.Friend ? myTeam : enemyTeam;
                foreach (var fighter in list)
                {
                    if ((_targetRow == ActiveTargetRow.Front && fighter.IsFrontRow) ||
                        (_targetRow == ActiveTargetRow.Back && fighter.IsBackRow))
                    {
                        if ((WorksOnDead && fighter.IsDead()) || (!WorksOnDead && fighter.IsAlive()))
                        {
                            potentialTargets.Add(fighter);
                        }
                    }
                }
            }

            // If we found no one, we check elsewhere
            if (potentialTargets.Count == 0)
            {
                // The fallback uses the whole team list, ignoring the row. With target row Front
                // and every front enemy dead, a single-target hit goes to the first living
                // back-row enemy. The list is the team list itself and is only read below.
                potentialTargets = _targetTeam == ActiveTargetTeam.Friend ? myTeam : enemyTeam;
            }

            if (_targetRange == ActiveTargetRange.All)
            {
                List<Fighter> result = new List<Fighter>();
                foreach (var fighter in potentialTargets)
                {
                    if ((WorksOnDead && fighter.IsDead()) || (!WorksOnDead && fighter.IsAlive()))
                    {
                        result.Add(fighter);
                    }
                }
                
                return result;
            }

            if (_targetRange == ActiveTargetRange.Single)
            {
                List<Fighter> result = new List<Fighter>();
                // A suggested position of 0 skips the lookup. A suggested fighter in the wrong
                // alive or dead state is passed over, and the first eligible fighter in list order
                // is used instead.
                if (suggestedTarget != 0)
                {
                    foreach (var fighter in potentialTargets)
                    {
                        if (fighter.Position == suggestedTarget)
                        {
                            if ((WorksOnDead && fighter.IsDead()) || (!WorksOnDead && fighter.IsAlive()))
                            {
                                result.Add(fighter);

                                return result;
                            }
                        }
                    }
                }

                foreach (var fighter in potentialTargets)
                {
                    if ((WorksOnDead && fighter.IsDead()) || (!WorksOnDead && fighter.IsAlive()))
                    {
                        result.Add(fighter);

                        break;
                    }
                }
                // Returns an empty list if no fighter qualifies.
                return result;
            }

            // Use-from-previous-effect picks at random exactly like random-one in this method,
            // drawing an index through the owner battle's Rand.
            if (_targetRange == ActiveTargetRange.RandomOne || _targetRange == ActiveTargetRange.UseFromPreviousEffect)
            {
                List<Fighter> filteredList = new List<Fighter>();
                List<Fighter> result = new List<Fighter>();

                foreach (var fighter in potentialTargets)
                {
                    if ((WorksOnDead && fighter.IsDead()) || (!WorksOnDead && fighter.IsAlive()))
                    {
                        filteredList.Add(fighter);
                    }
                }

                if (filteredList.Count > 0)
                    result.Add(filteredList[_parentSkill.FighterOwner.Battle.Rand.NextRange(0, filteredList.Count - 1)]);

                return result;
            }

            // Reached only for a range not handled by the branches above.
            return null;
        }
        
        public List<Fighter> GetPassiveTargets(Fighter attacker, Fighter skillOwner, Fighter triggeringFighter, List<Fighter> wave1, List<Fighter> wave2)
        {
            // Passive targets are not filtered by alive or dead state. Team 1 maps to wave1 and
            // any other team to wave2.
            List<Fighter> result = new List<Fighter>();

            switch(_passiveTarget)
            {
                case PassiveTarget.Self:
                    result.Add(skillOwner);
                    break;
                case PassiveTarget.Friends:
                    // The owner's own wave, minus the owner.
                    foreach(var fighter in skillOwner.Team == 1 ? wave1 : wave2)
                    {
                        if (fighter != skillOwner)
                        {
                            result.Add(fighter);
                        }
                    }
                    break;
                case PassiveTarget.Enemies:
                    foreach (var fighter in skillOwner.Team != 1 ? wave1 : wave2)
                    {
                        result.Add(fighter);
                    }
                    break;
                case PassiveTarget.InteractionEnemy:
                    // The attacker is added only if it belongs to the other team than the skill
                    // owner; otherwise the list stays empty.
                    if(attacker.Team != skillOwner.Team)
                    {
                        result.Add(attacker);
                    }
                    break;
                case PassiveTarget.TriggeringFighter:
                    // The triggering fighter is added as passed in, without a null check.
                    result.Add(triggeringFighter);
                    break;
            }

            return result;
        }

        /// <summary>
        /// The value grows linearly from level 1. Base 100 with delta 2.5 at level 5 gives 100 + 4
        /// * 2.5 = 110.
        /// </summary>
        protected double CalculateValueForLevel(long baseValue, double deltaPerLvl)
        {
            return baseValue + (_parentSkill.Level - 1)*deltaPerLvl;
        }

        protected string GetNextLevelIncrement(double deltaPerLvl)
        {
            // Rounds to one decimal and formats with the current culture: 2.46 becomes "2.5".
            return Math.Round(deltaPerLvl, 1).ToString();
        }

        /// <summary>
        /// Signs are dropped and the bounds ordered, so (-30, -10) yields "10-30". Bounds closer
        /// than 0.00001 print as the single min value.
        /// </summary>
        protected static string FormatRange(double min, double max)
        {
            min = Math.Abs(min);
            max = Math.Abs(max);
            
            if (min > max)
            {
                double temp = min;
                min = max;
                max = temp;
            }

            if (!IsApproxEqual(min, max))
            {
                return min + "-" + max;
            }
            
            return min.ToString();
        }

        /// <summary>
        /// The comparison is strict: a difference of exactly diff counts as not equal.
        /// </summary>
        private static bool IsApproxEqual(double a, double b, double diff = 0.00001)
        {
            return Math.Abs(a - b) < diff;
        }
    }
}

/*
 * Runs a turn-based battle between two teams, each a list of waves of fighters, built from a
 * decoded init dictionary and a fixed random seed. The public Execute methods queue move strings
 * and call NextMove, which takes the current team's attackers, resolves each one's active skill,
 * fires passive skills and deferred effect chains, then swaps teams and advances waves until a
 * side runs out of waves or the turn limit is hit. Every step appends a JSON array string to one
 * client log, which GetBattleSimJson hands out per team through separate read cursors. Wave
 * indices, current team, turn count and winner are shared state that every step reads and updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// Battle simulator instance.
    /// </summary>
    public class BattleSimulator
    {
        // These are for battle simulations ordered by posting params to a server.
        private readonly List<string> _battleMoves = new List<string>();
        /// <summary>
        /// Each entry is one already-serialised JSON array (see AddClientLog); entries are only
        /// appended, and the per-team read cursors index into this list.
        /// </summary>
        private readonly List<string> _clientLog = new List<string>();
        /// <summary>
        /// One entry per team-1 player move, formatted as moveCode-target-skillId-color-spirits by
        /// SelectMove.
        /// </summary>
        private readonly List<string> _heroMoveLog = new List<string>();

        // Settings
        private readonly int _turnsMax = 100;
        /// <summary>
        /// Assigned in one of the two constructors; every random roll in the battle goes through it
        /// via the Rand property.
        /// </summary>
        private readonly CrossMonoRand _rand;

        // Battle state properties
        private int _wave1Idx;
        /// <summary>
        /// Index of the wave each team is fighting with; it can reach the team's wave count once
        /// the last wave dies, which is why GetAllFightersFromCurrentWave bounds-checks it.
        /// </summary>
        private int _wave2Idx;
        /// <summary>
        /// -1 while no winner is decided; IsBattleFinished and GetBattleResult read this value, and
        /// only TryChangeWaveAndCheckIfEnd and the turn-limit check in NextMove set it.
        /// </summary>
        private int _winnerTeam = -1;
        /// <summary>
        /// Stays empty unless NextMove's move counter passes its limit.
        /// </summary>
        private string _battleError = "";
        
        /// <summary>
        /// Outer list is waves in fighting order, inner list is the fighters of one wave.
        /// </summary>
        public readonly List<List<Fighter>> _team1;
        public readonly List<List<Fighter>> _team2;

        /// <summary>
        /// Per-team count of client log entries already returned by GetLastClientLog; 0 also marks
        /// a team that has not read yet, which GetBattleSimJson uses to add the battle data once.
        /// </summary>
        private int _clientLogLastGetIdx1;
        private int _clientLogLastGetIdx2;

        // Computed battle properties
        private int _turnsCount;
        /// <summary>
        /// Counts NextMove calls for both teams, not turns, so it caps total moves independently of
        /// _turnsMax.
        /// </summary>
        private int _safetyCounter;

        // Misc
        private readonly List<int> _intensityValues = new List<int> { 5, 10, 15 };
        /// <summary>
        /// Team (1 or 2) whose wave acts on the next NextMove call.
        /// </summary>
        private int _currentTeam;
        private readonly int _flags;
        /// <summary>
        /// Both caches are built together on first use by CacheActiveSkills and stay null until
        /// then.
        /// </summary>
        private Dictionary<int, ActiveSkill> _activeSkillCacheById;
        private Dictionary<int, ActiveSkill> _activeSkillCacheByHash;
        private readonly int _beFeaturedColor;
        /// <summary>
        /// Deadline for the current PvP move; GetBattleSimJson reports the seconds left until it.
        /// </summary>
        private DateTime _moveTimeLimit;

        #region Constructors.

        /// <summary>
        /// Empty dummy constructor.
        /// </summary>
        public BattleSimulator()
        {
            // Seeds from the current millisecond, so battles made with this constructor have no
            // fixed seed and no teams.
            _rand = new CrossMonoRand(DateTime.Now.Millisecond);
        }

        /// <summary>
        /// Constructor that populates BattleSimulator instance from json_decode()-ed array.
        /// </summary>
        /// <param name="json">JSON decoded battle log</param>
        /// <exception cref="Exception">If json does not contain necessery data.</exception>
        public BattleSimulator(Dictionary<string, object> json)
        {
            // Stays 0 unless init.seed is present; a zero seed is rejected below.
            var seed = 0;
            // Team 1 acts first unless init.first_team says otherwise.
            _currentTeam = 1;
            _flags = 0;

            // Iterate the raw json data and create battle context and fighters.
            foreach (var keyval in json)
            {
                // Only the "init" entry is read; every other top-level key is ignored.
                if (keyval.Key == "init")
                {
                    List<object> team1 = null, team2 = null;
                    // Values are parsed through ToString, so numbers and numeric strings both
                    // work; a key appearing twice keeps the last value.
                    foreach (var kv in (Dictionary<string, object>)keyval.Value)
                    {
                        if (kv.Key == "team1")
                            team1 = (List<object>)kv.Value;
                        if (kv.Key == "team2")
                            team2 = (List<object>)kv.Value;
                        if (kv.Key == "seed")
                            seed = int.Parse(kv.Value.ToString());
                        if (kv.Key == "first_team")
                            _currentTeam = int.Parse(kv.Value.ToString());
                        if (kv.Key == "turns_limit")
                            _turnsMax = int.Parse(kv.Value.ToString());
                        if (kv.Key == "flags")
                            _flags = int.Parse(kv.Value.ToString());
                        if (kv.Key == "be_featured_color")
                            _beFeaturedColor = int.Parse(kv.Value.ToString());
                        if (kv.Key == "intensity_values")
                        {
                            // A supplied list replaces the default 5, 10, 15 completely; only the
                            // first three values are ever read by GetIntensityValue.
                            _intensityValues.Clear();
                            foreach (var v in (List<object>)kv.Value)
                                _intensityValues.Add(int.Parse(v.ToString()));
                            if (_intensityValues.Count < 3)
                                throw new Exception("Expecting 3 integers in battle_init.intensity_values");
                        }
                    }

                    // Checked after the whole init block, so a missing seed and an explicit 0 fail
                    // the same way.
                    if (seed == 0)
                        throw new Exception("Could not parse seed - should not be 0");

                    if (team1 == null || team2 == null)
                        throw new Exception("Team 1/2 not found in data");

                    // Set before ParseTeam passes this instance to Fighter.ParseFighter, so the
                    // fighters are created after the seeded generator exists.
                    _rand = new CrossMonoRand(seed);

                    // Each team is parsed with its own team number, which later drives the team
                    // comparisons in targeting and passive checks.
                    _team1 = ParseTeam(1, team1);
                    _team2 = ParseTeam(2, team2);
                }
            }

            // Resets the first waves and fires their battle-begin passives before any move; it
            // runs even when no "init" key was found.
            InitWaves();
            // Starts the first PvP move deadline; ExecuteSinglePvpMove moves it forward on every
            // accepted move.
            _moveTimeLimit = DateTime.Now.AddSeconds(Constants.REALTIME_PVP_MOVE_LIMIT_SEC);
        }

        /// <summary>
        /// Turns a JSON list of waves into the team structure, keeping wave order, so index 0 is
        /// the first wave fought.
        /// </summary>
        private List<List<Fighter>> ParseTeam(int teamNo, List<object> json)
        {
            var outTeam = new List<List<Fighter>>();
            foreach (var waveArray in json)
            {
                var wave = ParseWave(teamNo, (List<object>)waveArray);
                outTeam.Add(wave);
            }

            return outTeam;
        }

        /// <summary>
        /// Each element must be a dictionary describing one fighter; the cast fails on any other
        /// shape.
        /// </summary>
        private List<Fighter> ParseWave(int teamNo, List<object> json)
        {
            var waveFighters = new List<Fighter>();
            foreach (Dictionary<string, object> fighter in json)
                waveFighters.Add(Fighter.ParseFighter(this, teamNo, fighter));
            return waveFighters;
        }

        #endregion
        
        #region Battle simulation methods.

        /// <summary>
        /// Makes next battle move (single attacker).
        /// </summary>
        /// <return>Returns FALSE if next move is not possible (battle ends if FALSE).</return>
        private bool NextMove()
        {
            // Once a winner is set every later call returns false without changing state, which
            // ends the ExecuteWholeBattle loop.
            if (IsBattleFinished())
                return false; // Battle already done.
            
            // Infinite loop stopper.
            if (++_safetyCounter > 1000)
            {
                _battleError = "Battle too long!";
                return false;
            }
            
            List<List<Fighter>> attackerTeam;
            List<List<Fighter>> waveTeam;
            int attackerWi;
            int opponentWi;

            // A turn is counted only when team 1 acts, so one turn is a team-1 move plus the
            // team-2 move that follows.
            if (_currentTeam == 1)
            {
                _turnsCount++;
                // Each turn opens with a "B" log entry carrying the new turn number, e.g. turns=1
                // on team 1's first move.
                AddClientLog(new List<string> { "B", "turns=" + _turnsCount });
                attackerTeam = _team1;
                waveTeam = _team2;
                // Wave indices are copied here; a wave change only takes effect after this move,
                // in TryChangeWaveAndCheckIfEnd.
                attackerWi = _wave1Idx;
                opponentWi = _wave2Idx;
            }
            else
            {
                attackerTeam = _team2;
                waveTeam = _team1;
                attackerWi = _wave2Idx;
                opponentWi = _wave1Idx;
            }

            // Only alive fighters of the acting wave whose Wait1 is 1 act; an empty result makes
            // this move a pass that still decreases waits and swaps teams.
            var attackers = GetCurrentAttackers(attackerTeam[attackerWi]);

            for (var j = 0; j < attackers.Count; j++)
            {
                var attacker = attackers[j];
                // Cleared so UseBalls passives and effect chains see only the spirits of this
                // move; SelectMove sets them again for players.
                attacker.LastSpiritColorUsed = 0;
                attacker.LastSpiritCountUsed = 0;

                // SelectMove returns a one-element list; effect chains below may append more
                // skills, which this loop then runs in turn.
                var activeSkills = SelectMove(attacker, out var suggestedPos);
                var intensityCounterDone = false;
                // The bound <= 5 caps one attacker at six skill executions (indices 0 to 5),
                // however many chains keep appending skills.
                for (var iCounter = 0; iCounter < activeSkills.Count && iCounter <= 5; iCounter++)
                {
                    var activeSkill = activeSkills[iCounter];
                    // An appended chain skill belongs to the fighter that owns the chain, which
                    // may differ from the fighter that started this move.
                    attacker = activeSkill.FighterOwner;
                    // When a chained skill belongs to the other team, the two wave lists are
                    // swapped below and targeting falls back to 0, the automatic target.
                    var isAttackerTeam = attacker.Team == attackers[0].Team;
                    // Taken before the skill runs, so fighters it kills are still in this list and
                    // can trigger Killed passives.
                    var allAttackers = GetAllFightersFromCurrentWave();

                    var wasMeleeHit = false;
                    var wasMagicHit = false;
                    var wasHeal = false;
                    Fighter primaryEffectTarget = null;
                    // Fresh per skill execution, so kill, hit and heal flags apply only to the
                    // skill that caused them.
                    var killedFighters = new List<Fighter>();
                    var listEffectsChain = new List<TupleEffectChainFighter>();

                    HandleActiveSkill(
                        attacker,
                        activeSkill,
                        isAttackerTeam ? suggestedPos : 0,
                        isAttackerTeam ? attackerTeam[attackerWi] : waveTeam[opponentWi],
                        isAttackerTeam ? waveTeam[opponentWi] : attackerTeam[attackerWi],
                        ref wasMeleeHit,
                        ref wasMagicHit,
                        ref wasHeal,
                        ref primaryEffectTarget,
                        ref killedFighters,
                        ref listEffectsChain
                    );

                    // Intensity changes only for skills cast by the acting team, not for chained
                    // skills owned by the defenders.
                    if (isAttackerTeam)
                        HandleIntensity(attacker, activeSkill, ref intensityCounterDone);

                    HandlePassiveSkills(
                        attacker,
                        allAttackers,
                        killedFighters,
                        primaryEffectTarget,
                        wasMeleeHit,
                        wasMagicHit,
                        wasHeal,
                        ref listEffectsChain
                    );

                    // Ends this attacker's skill chain once the opposing wave is dead; queued
                    // chains are dropped, and remaining attackers in the list still act.
                    if (IsWaveDead(waveTeam[opponentWi]))
                        break;
                    
                    // Deferred chains run after the skill's regular effects and passives; each is
                    // applied with the chain owner as both source and target.
                    foreach (var tuple in listEffectsChain)
                    {
                        var fighter = tuple.Fighter;
                        var effectChain = tuple.EffectChain;

                        var logline = new List<string>();
                        var effectResults = effectChain.ExecuteEffect(fighter, fighter);
                        logline.Add("PE");
                        logline.Add(fighter.ToShortDataArray());
                        logline.Add(fighter.ToShortDataArray());
                        logline.AddRange(effectResults);
                        AddClientLog(logline);
                        // Appending the skill that matches the chain's spirit color and count
                        // makes the outer loop cast it next, within the six-execution cap.
                        activeSkills.Add(fighter.GetActiveSkillBySpirits(effectChain.TriggeredSpiritColor, effectChain.TriggeredSpiritsCount));
                        // Recorded so passives checked after the chained skill see the spirits the
                        // chain stands for.
                        fighter.LastSpiritColorUsed = effectChain.TriggeredSpiritColor;
                        fighter.LastSpiritCountUsed = effectChain.TriggeredSpiritsCount;
                    }
                }
            }

            // Waits decrease after huma/mob moves.
            foreach (var ar in attackerTeam[attackerWi])
                ar.DecreaseWaits();

            // Boosts that were cast on spot could be lost if fighter moves in the middle of the attack.   
            foreach (var defenderFighter in waveTeam[opponentWi])
            {
                // Any defender whose level buffs are switched off gets an "I" entry so the client
                // refreshes that fighter.
                if (defenderFighter.TryDeactivateLevelBuffs())
                {
                    var logline = new List<string> { "I", defenderFighter.ToShortDataArray() };
                    AddClientLog(logline);
                }
            }

            // Set before the wave check, because a wave change below forces team 1 to act next.
            _currentTeam = (_currentTeam == 1) ? 2 : 1; // Switch fighting team. If the same team, wave will continue in next run.

            // The || stops early, so team 2's wave is only checked when team 1 has not run out of
            // waves; team 1 running out wins the battle for team 2.
            if (TryChangeWaveAndCheckIfEnd(_team1, 1, ref _wave1Idx) || TryChangeWaveAndCheckIfEnd(_team2, 2, ref _wave2Idx))
            {
                AddClientLog(new List<string> { "B", "end=" + _winnerTeam });
                return false;
            }

            // Checked after every move; with the default limit 100, team 1's 99th move brings
            // _turnsCount to 99 and 99 + 1 >= 100 ends the battle, so a timeout always goes to
            // team 2.
            if (_turnsCount + 1 >= _turnsMax)
            {
                _winnerTeam = 2;
                AddClientLog(new List<string> { "B", "end=" + _winnerTeam });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Select move (active skill + spirits consumption) for attacker.
        /// </summary>
        /// <param name="attacker">Current attacker from battle queue.</param>
        /// <param name="suggestedTarget">Populated with desired hit target idx - 1 or 2.</param>
        /// <return>List of active Skills to be executed for given turn.</return>
        /// <exception cref="Exception">Thrown if problems getting PlayerAi or MobAi from Tornelia.Questland.BattleSimulator.FighterAi class.</exception>
        private List<ActiveSkill> SelectMove(Fighter attacker, out int suggestedTarget)
        {
            // 0 means no move code yet; any value that is still 0 after reading the queue sends a
            // player to automatic selection.
            var resultMoveCode = 0;
            // Both the queued move and the AI can replace this default target position.
            suggestedTarget = 0; // If 0 then default targeting (first active effect target = random, others = random - 10%, second = first, etc)

            ActiveSkill activeSkill;
            // Non-player fighters ignore the move queue entirely and take the skill their wait
            // state gives them.
            if (!attacker.IsPlayer())
            {
                // Mob or Area behavior (monsters don't pick color and amount of spirits, it's predefined by game code).
                activeSkill = attacker.GetMobSkillByWait(); // Fighter - only spirits, does not decode high part of the move.
            }
            else
            {
                // PvP - hero move code is sent via HTTP post (battle_moves parameter).
                // This is built by battlerGuiPostRequest::getBattleMoves() in Battler GUI.
                if (FighterAiMethods.IsHumanControlled(attacker.FighterAi) && _battleMoves.Count > 0)
                {
                    // "sim:" entries name color, spirit count and target position directly, e.g.
                    // "sim:2-4-1" is color 2, four spirits, target position 1.
                    if (_battleMoves[0].Contains("sim:"))
                    {
                        // Allow to pass skill color + cost number directly: sim:colorId-ballsSpent-targetPos
                        var parts = _battleMoves[0].Replace("sim:", "").Split('-');
                        // The last queued sim move stays, so a lone one is cast every turn; one
                        // followed by other moves is used once.
                        if (_battleMoves.Count > 1)
                            _battleMoves.RemoveAt(0);
                        // A malformed sim entry leaves resultMoveCode at 0 and falls to automatic
                        // selection; a part that fails to parse becomes 0.
                        if (parts.Length == 3)
                        {
                            int.TryParse(parts[0], out var color);
                            int.TryParse(parts[1], out var spirits);
                            int.TryParse(parts[2], out suggestedTarget);
                            // The value returned here becomes the move code that
                            // DecodeMoveAndConsumeSpirits decodes below.
                            resultMoveCode = attacker.ForceSpiritsForCheatMove(color, spirits); // attacker skill = sim color + pool color
                        }
                    }
                    else
                    {
                        // "_battleMoves" is shuffled list with only one move being pre-validated for a turn left (only one fighter can act).
                        var movesSplit = _battleMoves[0].Split('-');
                        // Regular entries are always consumed, even when malformed, so a bad entry
                        // cannot repeat forever.
                        _battleMoves.RemoveAt(0); // Done with this item, remove to prevent infinite loop.
                        // Format is moveCode-target, e.g. "234-1" gives move code 234 and target
                        // position 1; extra parts are ignored.
                        if (movesSplit.Length >= 2)
                        {
                            int.TryParse(movesSplit[0], out resultMoveCode);
                            int.TryParse(movesSplit[1], out suggestedTarget);
                        }
                    }
                }

                // Auto move selection.
                var autoBattleSelections = false;
                if (resultMoveCode == 0)
                {
                    autoBattleSelections = true;
                    // Only player side dependands on user's selection.
                    var aliveOpponents = new List<Fighter>();
                    // Opponents are the wave of the team that is not _currentTeam, the current
                    // wave indices picking which wave.
                    var team = _currentTeam == 1 ? _team2[_wave2Idx] : _team1[_wave1Idx];
                    foreach (var fighter in team)
                    {
                        if (fighter.IsAlive())
                            aliveOpponents.Add(fighter);
                    }
                    // The AI sees only alive opponents and fills both the move code and the target
                    // position.
                    FighterAiMethods.DeterminePlayerMove(attacker.FighterAi, attacker, aliveOpponents, out resultMoveCode, out suggestedTarget);
                }

                // The last argument tells the decoder whether the code came from automatic
                // selection instead of the queue.
                attacker.DecodeMoveAndConsumeSpirits(resultMoveCode, out var activeSkillColor, out var occupySpirits, autoBattleSelections);

                // The skill is chosen by the decoded color and spirit count, the same lookup that
                // effect chains use.
                activeSkill = attacker.GetActiveSkillBySpirits(activeSkillColor, occupySpirits);

                attacker.LastSpiritColorUsed = activeSkillColor;
                attacker.LastSpiritCountUsed = occupySpirits;

                // Only team-1 players are logged here, so ExecuteGetFullMoveLog reflects the hero
                // side only.
                if (attacker.Team == 1 && attacker.IsPlayer())
                    _heroMoveLog.Add(resultMoveCode + "-" + suggestedTarget + "-" + activeSkill.Id + "-" + activeSkillColor + "-" + occupySpirits);

                // Runs after the skill is fixed, so the new spirits cannot change this move.
                attacker.RandomizeMissingSpirits();
            }


            // The "S" entry logs who cast which skill; move code and position are added for
            // players only, because mobs have neither.
            var logline = new List<string>
            {
                "S" /* SKILL CAST */,
                attacker.ToShortDataArray(),
                "+skl=" + activeSkill.Id,
            };
            if (attacker.IsPlayer())
            {
                logline.Add("+move=" + resultMoveCode);
                logline.Add("+pos=" + suggestedTarget);
            }
            AddClientLog(logline);

            // Always one skill here; NextMove extends this list when effect chains fire.
            return new List<ActiveSkill> { activeSkill };
        }
  
        /// <summary>
        /// Handle main effects (damage/buffs/heals/indispells).
        /// Supports multiple damages, healings, indispells in a single active skill.
        /// </summary>
        /// <param name="attacker">Current attacker from battle queue.</param>
        /// <param name="activeSkill">Active skill that will work for given turn.</param>
        /// <param name="suggestedTarget">Target position that user (or mob) wants to pick (0 = auto determine).</param>
        /// <param name="attackers">Current attackers side fighters.</param>
        /// <param name="defenders">Current defending side fighters.</param>
        /// <param name="wasMeleeHit">BY REF method param. If target was hit with back type damage (used to trigger some passives: poison shield, erosion mirror).</param>
        /// <param name="wasMagicHit">BY REF method param. If target was hit with magic type damage (used to trigger some passives: electrify/halo).</param>
        /// <param name="wasHeal">BY REF method param. If attacker was healed (for some passives, e.g.: blazing fire).</param>
        /// <param name="primaryEffectTarget">BY REF method param. Main suggested effect target (dummie code: if target = 1 then primary = first target).</param>
        /// <param name="killedFighters">BY REF method param. Populated with killed fighters in this turn.</param>
        /// <param name="listEffectsChain">BY REF method param. Used to fill effect chains to execute if conditions met (e.g.: if attack color is fire and spirits used = 2).</param>
        private void HandleActiveSkill(
            Fighter attacker,
            ActiveSkill activeSkill,
            int suggestedTarget,
            List<Fighter> attackers,
            List<Fighter> defenders,
            ref bool wasMeleeHit,
            ref bool wasMagicHit,
            ref bool wasHeal,
            ref Fighter primaryEffectTarget,
            ref List<Fighter> killedFighters,
            ref List<TupleEffectChainFighter> listEffectsChain)
        {
            // Only the first effect iteration that produces a target list decides the primary
            // target.
            var mainTarget = true;
            // Collects every target picked so far in this skill; it is never cleared, so one
            // fighter can appear several times.
            var usedFromPrevious = new List<Fighter>();
            // Tracks which fighters a reused-target effect already hit; cleared after each effect,
            // so each effect hits a fighter at most once.
            var cleavedTargets = new Dictionary<Fighter, bool>();
            // Execute main (non-passive) active skill effect (many effects possible, but they execute in sequence - e.g. dispel then deal damage).
            foreach (var effect in activeSkill.ListEffects)
            {
                // Effect chain. Execution delayd until all regular effects execute.
                if (effect is EffectChain)
                {
                    var effectChain = (EffectChain)effect;
                    // The chance roll happens now, in effect order, even though the chain runs
                    // later, so the random sequence follows effect order.
                    if (Rand.IsRandPercent(effectChain.Chance))
                        listEffectsChain.Add(new TupleEffectChainFighter(effectChain, attacker));
                    continue; // Execution delayed until all regular effects execute.
                }

                // Generic effect execution.
                for (var iTimes = 0; iTimes < effect.Times; iTimes++) // Support for multiple uses of same effect (x2, x4,...).
                {
                    List<Fighter> targets;
                    var isCleaveType = false;

                    // Reusing earlier targets needs a single-use effect and at least one earlier
                    // target; otherwise the effect picks its own targets like any other.
                    if (effect.TargetRange == ActiveTargetRange.UseFromPreviousEffect && usedFromPrevious.Count > 0 && effect.Times == 1)
                    {
                        targets = usedFromPrevious;
                        isCleaveType = true;
                    }
                    else
                    {
                        // Fresh targets are added to the shared pool so later reusing effects can
                        // hit them too.
                        targets = effect.GetActiveEffectTargets(attacker, attackers, defenders, suggestedTarget);
                        usedFromPrevious.AddRange(targets);
                    }

                    if (mainTarget)
                    {
                        mainTarget = false;
                        foreach (var target in targets)
                        {
                            // Prefers the target standing at the requested position, e.g.
                            // suggestedTarget 2 picks the fighter with Position 2 when that
                            // fighter is among the targets.
                            if (target.Position == suggestedTarget)
                            {
                                primaryEffectTarget = target;
                                break;
                            }
                        }

                        // With no positional match, including automatic targeting with 0, the
                        // first target becomes primary.
                        if (primaryEffectTarget == null && targets != null && targets.Count > 0)
                            primaryEffectTarget = targets[0];
                    }

                    foreach (var effectTarget in targets)
                    {
                        // A fighter listed several times in the reused pool is hit once; only hits
                        // that produced results are recorded.
                        if (isCleaveType && cleavedTargets.ContainsKey(effectTarget))
                            continue; // Skip second and other hits for cleaving effects.

                        var wasAlive = effectTarget.IsAlive();
                        var effectResults = effect.ExecuteEffect(attacker, effectTarget);
                        if (effectResults != null)
                        {
                            if (isCleaveType)
                                cleavedTargets.Add(effectTarget, true);

                            var logline = new List<string>
                            {
                                "E" /* ACTIVE EFFECT */,
                                attacker.ToShortDataArray(),
                                effectTarget.ToShortDataArray(),
                            };
                            // isMulti is 1 for a fresh multi-target hit, e.g. a two-target effect
                            // on its second use logs flow=1,1.
                            var isMulti = (!isCleaveType && targets.Count >= 2);
                            logline.Add("flow=" + iTimes + "," + (isMulti ? 1 : 0));
                            logline.AddRange(effectResults);
                            AddClientLog(logline);
                        }

                        // A kill counts only if the fighter was alive before this effect, so
                        // hitting a dead fighter adds no kill.
                        if (wasAlive && effectTarget.IsDead())
                            killedFighters.Add(effectTarget);

                        var dmg = effect as EffectHit;
                        // Flags only go from false to true; one melee hit anywhere in the skill
                        // keeps wasMeleeHit true for the passive checks.
                        if (!wasMeleeHit)
                            wasMeleeHit = dmg != null && dmg.IsMeleeHit;
                        if (!wasMagicHit)
                            wasMagicHit = dmg != null && !dmg.IsMeleeHit;

                        if (!wasHeal)
                        {
                            // Both a plain heal effect and an attribute effect that counts as
                            // healing set the flag.
                            if (effect is EffectHeal)
                                wasHeal = true;
                            if (effect is EffectAttribute e && e.IsHealingAttribute())
                                wasHeal = true;
                        }
                    }
                }

                cleavedTargets.Clear();
            }
        }

        /// <summary>
        /// Handle PvP level buffs.
        /// Attacker gets +5%, +10%, +15% per every level buff that was cast (full overhealth point, 50 points = +1%, 100% atk is max, so 500 points is max really).
        /// If atk level buff type changes (e.g. atk3 -> atk4, all previous atk# (+5%...+15%) are removed).
        /// </summary>
        /// <param name="attacker">Attacker.</param>
        /// <param name="activeSkill">Active skill.</param>
        /// <param name="intensityCounterDone">BY REF if intensity counter fading raised by 1.</param>
        private void HandleIntensity(Fighter attacker, ActiveSkill activeSkill, ref bool intensityCounterDone)
        {
            // The fading step runs once per attacker move, however many skills the attacker's
            // chain runs.
            if (!intensityCounterDone)
            {
                intensityCounterDone = true;
                attacker.IntensityFadingCounter++;
                // Power drops by one on every second move, e.g. power 3 falls to 2 on the second
                // move without a new intensity skill and to 1 on the fourth, never below 0.
                if (attacker.IntensityFadingCounter % 2 == 0)
                    attacker.IntensityPower = Math.Max(0, attacker.IntensityPower - 1);
            }
            if (attacker.IsPlayer() && activeSkill.IntensityColor != 0)
            {
                // Switching intensity color discards the built-up power before the new value is
                // added.
                if (activeSkill.IntensityColor != attacker.IntensityColor)
                    attacker.IntensityPower = 0;
                
                attacker.IntensityFadingCounter = 0;
                attacker.IntensityColor = activeSkill.IntensityColor;
                // Power is capped at 3, e.g. power 2 plus a skill value 2 gives min(3, 4) = 3; a
                // same-color cast also resets the fading counter.
                attacker.IntensityPower = Math.Min(3, activeSkill.IntensityValue + attacker.IntensityPower);
            }
        }

        /// <summary>
        /// Handle passive skills after each active effect execution (and after enite active skill, mechanics change sligthly - for protection from killing blow target should not be dead yet, etc).
        /// </summary>
        /// <param name="attacker">Current attacker from battle queue.</param>
        /// <param name="interactionFighters">All fighters in battle (from any team or waves) that could trigger passive skill execution - e.g. attack level boost of even some enemy to some other fighter.</param>
        /// <param name="killedFighters">Fighters that were killed in the current turn.</param>
        /// <param name="primaryEffectTarget">Main target fighter.</param>
        /// <param name="wasMeleeHitByAttacker">If target was hit with back type damage (used to trigger some passives: poison shield, erosion mirror).</param>
        /// <param name="wasMagicHitByAttacker">If target was hit with magic type damage (used to trigger some passives: electrify/halo).</param>
        /// <param name="wasHealByAttacker">If attacker was healed (for some passives, e.g.: blazing fire).</param>
        /// <param name="listEffectsChain">Effect chains.</param>
        private void HandlePassiveSkills(
            Fighter attacker,
            List<Fighter> interactionFighters,
            List<Fighter> killedFighters,
            Fighter primaryEffectTarget,
            bool wasMeleeHitByAttacker,
            bool wasMagicHitByAttacker,
            bool wasHealByAttacker,
            ref List<TupleEffectChainFighter> listEffectsChain)
        {
            // Passives of every fighter in the list are flattened first, so each passive is tested
            // against every fighter as a possible trigger.
            var passivesFlat = new List<PassiveSkill>();
            foreach (var fighter in interactionFighters)
            {
                foreach (var passive in fighter.PassiveSkills)
                    passivesFlat.Add(passive);
                // Reset before checking so the Killed trigger can mark only fighters killed by
                // this skill.
                fighter.LastPassiveTriggerWasKilled = false;
            }

            var passivesUsed = new List<PassiveSkill>();
            foreach (var passive in passivesFlat)
            {
                var skillOwner = passive.FighterOwner;
                foreach (var triggeringFighter in interactionFighters)
                {
                    if (CheckPassiveTriggerFulfilled(passive, attacker, skillOwner, primaryEffectTarget, triggeringFighter, killedFighters, wasMeleeHitByAttacker, wasMagicHitByAttacker, wasHealByAttacker))
                    {
                        // A passive is applied at most once per call; if its chance roll fails,
                        // the next triggering fighter can still apply it.
                        if (!passivesUsed.Contains(passive))
                        {
                            if (ApplyPassiveSkill(attacker, skillOwner, triggeringFighter, passive, ref listEffectsChain))
                                passivesUsed.Add(passive);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if passive skill condition reached.
        /// </summary>
        /// <param name="passiveSkill">Passive skill (active cast by interaction fighter or boost fighter).</param>
        /// <param name="attacker">Current attacker (triggers skill when cast an active skill, in another words "attacker").</param>
        /// <param name="skillOwner">Passive skill owner.</param>
        /// <param name="primaryEffectTarget">Primary target of current active skill.</param>
        /// <param name="interactionFighter">Fighter to check.</param>
        /// <param name="killedFighters">Fighters killed this turn.</param>
        /// <param name="wasMeleeHitByAttacker">If target was hit with back type damage (used to trigger some passives: poison shield, erosion mirror).</param>
        /// <param name="wasMagicHitByAttacker">If target was hit with magic type damage (used to trigger some passives: electrify/halo).</param>
        /// <param name="wasHealByAttacker">If attacker was healed (for some passives, e.g.: blazing fire).</param>
        /// <return>True if passive shall trigger with current parameters.</return>
        private bool CheckPassiveTriggerFulfilled(
            PassiveSkill passiveSkill,
            Fighter attacker,
            Fighter skillOwner,
            Fighter primaryEffectTarget,
            Fighter interactionFighter,
            List<Fighter> killedFighters,
            bool wasMeleeHitByAttacker,
            bool wasMagicHitByAttacker,
            bool wasHealByAttacker)
        {
            // Allied targeting rules.

            // Self-buffs, spirit regain passives, but not when self is killed and do not have alive ally.
            if (passiveSkill.TriggeredBy == PassiveSubject.Self && interactionFighter != skillOwner)
                return false;
        
            // Enemy on enemy team.
            if (passiveSkill.TriggeredBy == PassiveSubject.Enemy && interactionFighter.Team == skillOwner.Team)
                return false;
        
            // Buffs on ally team.
            if (passiveSkill.TriggeredBy == PassiveSubject.Friend && interactionFighter.Team != skillOwner.Team)
                return false; // Targets ally team but on differnt team.
            // Friend passives fire only from allies other than the owner, while the relation check
            // further down lets the owner count as a friend.
            if (passiveSkill.TriggeredBy == PassiveSubject.Friend && interactionFighter == skillOwner)
                return false; // Targets ally team but it is fighter itself.
        
            // Actual trigger logic for various passives.
            switch (passiveSkill.Trigger)
            {
                // ^^^ Attacker side checks.
                case PassiveTrigger.Hit:
                case PassiveTrigger.HitMelee:
                case PassiveTrigger.HitMagic:
                    // Hit needs either kind of hit; HitMelee and HitMagic need their own kind.
                    if (passiveSkill.Trigger == PassiveTrigger.Hit)
                    {
                        if (!wasMagicHitByAttacker && !wasMeleeHitByAttacker) return false;   
                    }
                    if (passiveSkill.Trigger == PassiveTrigger.HitMelee)
                    {
                        if (!wasMeleeHitByAttacker) return false;                   
                    }
                    if (passiveSkill.Trigger == PassiveTrigger.HitMagic)
                    {
                        if (!wasMagicHitByAttacker) return false;                    
                    }
                    if (!IsPassiveTargetRelation(passiveSkill.TriggeredBy, attacker, skillOwner)) return false;
                    // if attacking friendly team then check if fighter was main target, but first fighter on enemy team are always (excluding multi hits)
                    if (interactionFighter.Team == primaryEffectTarget.Team)
                        return false;
                    // Passives executed on the owner fire only when the owner was the primary
                    // target of the skill.
                    if (passiveSkill.IsExecutedOnOwner && primaryEffectTarget.Id != skillOwner.Id) return false;
                    return true;
                case PassiveTrigger.Heal:
                    // Heals a friendly fighter (in one turn multiple times heal by same character triggers once, multi heal damage counts as 1 damage).
                    if (!wasHealByAttacker) return false;
                    if (!IsPassiveTargetRelation(passiveSkill.TriggeredBy, attacker, skillOwner)) return false;
                    return true;
                // TriggerParam is a bitmask: bits 1, 2, 4 select colors 1, 2, 3 and bits 8, 16, 32
                // select spirit counts 1, 2, 4.
                case PassiveTrigger.UseBalls:
                    // Trigger 1 - when cast spell of certain color.
                    // Trigger 2 - when cast spell by using certain amount of energy balls.
                    // Trigger 3 - when cast spell of certain color by using certain amount of energy balls.
                    if (!attacker.IsPlayer()) return false; // Mob/area attack.
                    if (!IsPassiveTargetRelation(passiveSkill.TriggeredBy, attacker, skillOwner)) return false;
                    // Battle-begin passive runs happen at turn 0, so spirit triggers never fire
                    // before the first team-1 turn.
                    if (_turnsCount == 0) return false; // No balls used before battle yet (except pre-battle passives).
                    int triggerParam = passiveSkill.TriggerParam;
                    var colorSatisfied = (triggerParam & 1) > 0 && attacker.LastSpiritColorUsed == 1;
                    if (!colorSatisfied) { colorSatisfied = (triggerParam & 2) > 0 && attacker.LastSpiritColorUsed == 2; }
                    if (!colorSatisfied) { colorSatisfied = (triggerParam & 4) > 0 && attacker.LastSpiritColorUsed == 3; }
                    // With no color bit set, any color counts as long as spirits were used.
                    if (!colorSatisfied) { colorSatisfied = (triggerParam & (1 | 2 | 4)) == 0 && attacker.LastSpiritColorUsed != 0; }
                    var spiritsSatisfied = (triggerParam & 8) > 0 && attacker.LastSpiritCountUsed == 1;
                    if (!spiritsSatisfied) { spiritsSatisfied = (triggerParam & 16) > 0 && attacker.LastSpiritCountUsed == 2; }
                    if (!spiritsSatisfied) { spiritsSatisfied = (triggerParam & 32) > 0 && attacker.LastSpiritCountUsed == 4; }
                    // Example: TriggerParam 18 (2 | 16) needs color 2 with two spirits;
                    // TriggerParam 8 accepts any color with exactly one spirit.
                    if (!spiritsSatisfied) { spiritsSatisfied = (triggerParam & (8 | 16 | 32)) == 0 && attacker.LastSpiritCountUsed != 0; }
                    return colorSatisfied && spiritsSatisfied;
                case PassiveTrigger.Killed:
                    // Trigger on killed.
                    // Check if any of the killed fighters meets passive trigger/target requirements.
                    if (killedFighters.Contains(interactionFighter))
                    {
                        // The mark lets later steps tell a death trigger from other triggers for
                        // this fighter.
                        interactionFighter.LastPassiveTriggerWasKilled = true;
                        return true;
                    }
                    return false;
                case PassiveTrigger.HpAbove:
                    // Threshold is inclusive here and exclusive in HpBelow, e.g. TriggerParam 50
                    // at exactly 50% fires HpAbove, not HpBelow.
                    return interactionFighter.GetHpPct() >= passiveSkill.TriggerParam;
                case PassiveTrigger.HpBelow:
                    return interactionFighter.GetHpPct() < passiveSkill.TriggerParam;
                case PassiveTrigger.ShieldAbove:
                    return interactionFighter.GetShieldPct() >= passiveSkill.TriggerParam;
                case PassiveTrigger.ShieldBelow:
                    return interactionFighter.GetShieldPct() < passiveSkill.TriggerParam;
                case PassiveTrigger.IntensityEqual:
                    if (!IsPassiveTargetRelation(passiveSkill.TriggeredBy, attacker, skillOwner)) return false;
                    return PassiveTriggerMethods.IsIntensityTriggerParamFulfilled(attacker, passiveSkill.TriggerParam);
                case PassiveTrigger.OnBattleBegin:
                    // Fires only before the first team-1 turn and only once per passive, because
                    // ApplyPassiveSkill marks it used.
                    return !passiveSkill.OnBattleBeginUsed && _turnsCount == 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compare fighters to see if required target is valid.
        /// </summary>
        /// <param name="target">Target state (from passive skill target).</param>
        /// <param name="attacker">Fighter that triggers passive skill execution.</param>
        /// <param name="skillOwner">Fighter that is owner of passive skill.</param>
        /// <return>True if there's a valid relation.</return>
        private bool IsPassiveTargetRelation(PassiveSubject target, Fighter attacker, Fighter skillOwner)
        {
            // Checks the relation between attacker and owner; Friend also matches the owner itself
            // because it compares teams only.
            if (attacker == null || skillOwner == null) return false;
            if (target == PassiveSubject.Enemy && attacker.Team != skillOwner.Team) return true;
            if (target == PassiveSubject.Friend && attacker.Team == skillOwner.Team) return true;
            if (target == PassiveSubject.Self && attacker.Id == skillOwner.Id) return true;
            return false;
        }

        /// <summary>
        /// Apply passive skill. If passive type is attribute buff then it increments buff level, etc.
        /// </summary>
        /// <param name="attacker">Current attacker from battle queue.</param>
        /// <param name="skillOwner">Fighter that owns triggeredPassiveSkill.</param>
        /// <param name="triggeringFighter">Fighter that triggered passive skill cast (not always equals fighterOwner).</param>
        /// <param name="passiveSkill">Skill data fetched from database.</param>
        /// <param name="listEffectsChain">Effect chain triggers/conditions/chances info.</param>
        /// <return>True if passive skill was applied, false if passive did not get a chance to apply.</return>
        private bool ApplyPassiveSkill(
            Fighter attacker,
            Fighter skillOwner,
            Fighter triggeringFighter,
            PassiveSkill passiveSkill,
            ref List<TupleEffectChainFighter> listEffectsChain)
        {
            var appliedPassive = false;

            // Marked before the chance roll, so a battle-begin passive that fails its roll is not
            // tried again.
            if (passiveSkill.Trigger == PassiveTrigger.OnBattleBegin)
                passiveSkill.OnBattleBeginUsed = true;

            // Targets are chosen by the effect from the current waves of both teams.
            foreach (var affectedFighter in passiveSkill.Effect.GetPassiveTargets(attacker, skillOwner, triggeringFighter, _team1[_wave1Idx], _team2[_wave2Idx]))
            {
                // Every target gets its own chance roll, so a multi-target passive can reach only
                // some of them.
                if (Rand.IsRandPercent(passiveSkill.Chance))
                {
                    // Effect chain.
                    if (passiveSkill.Effect is EffectChain)
                    {
                        var effectChain = (EffectChain)passiveSkill.Effect;
                        // IfColor and IfSpiritsCount of 0 match anything; a matching chain then
                        // rolls its own Chance as a second roll.
                        if ((affectedFighter.LastSpiritColorUsed == effectChain.IfColor || effectChain.IfColor == 0) &&
                            (affectedFighter.LastSpiritCountUsed == effectChain.IfSpiritsCount || effectChain.IfSpiritsCount == 0) &&
                            Rand.IsRandPercent(effectChain.Chance))
                        {
                            appliedPassive = true;
                            listEffectsChain.Add(new TupleEffectChainFighter(effectChain, affectedFighter));
                        }
                        continue; // Execution delayed until all regular effects execute.
                    }

                    // Determine if effect is on_turn type.
                    var isOnTurn = PassiveTriggerMethods.IsLevelTrigger(passiveSkill.Trigger);
                    // Determine if effect is attribute.
                    var isAttributeBuff = (passiveSkill.Effect is EffectAttribute || passiveSkill.Effect is EffectActiveBoost);

                    // If not adding new on_turn triggers (or re-adding attribute buff of same type).
                    if (isOnTurn && isAttributeBuff && affectedFighter.HasBuff(passiveSkill.BuffId))
                        continue;
                
                    // On_turn non-attribute effects apply only for own attacks after battle start.
                    if (isOnTurn && !isAttributeBuff && (skillOwner != attacker || _turnsCount == 0))
                        continue;

                    // Passive applied.
                    if (_turnsCount == 0 && FighterAiMethods.IsPlayer(skillOwner.FighterAi) &&
                        passiveSkill.Trigger == PassiveTrigger.OnBattleBegin && passiveSkill.Effect is EffectBall)
                    {
                        AddClientLog(new List<string> { "I", skillOwner.ToShortDataArray() });
                    }

                    // The triggering fighter is passed as well, since it can differ from both the
                    // owner and the affected fighter.
                    var effectResults = passiveSkill.Effect.ExecuteEffect(skillOwner, affectedFighter, triggeringFighter);
                    if (effectResults != null)
                    {
                        var logline = new List<string>
                        {
                            "PE" /* PASSIVE EFFECT */,
                            skillOwner.ToShortDataArray(),
                            affectedFighter.ToShortDataArray(),
                        };
                        logline.AddRange(effectResults);
                        AddClientLog(logline);
                    }

                    // Counts as applied once the roll passed, even when the effect returned no log
                    // results.
                    appliedPassive = true;
                }
            }

            return appliedPassive;
        }

        /// <summary>
        /// Check if all fighters in wave are dead and moves wave to next if needed.
        /// </summary>
        /// <param name="team">Team fighters.</param>
        /// <param name="teamNumber">Team number (1 or 2).</param>
        /// <param name="waveIdx">Wave index (BY REF).</param>
        /// <return>Returns TRUE if battle over (no more waves).</return>
        private bool TryChangeWaveAndCheckIfEnd(IList<List<Fighter>> team, int teamNumber, ref int waveIdx)
        {
            // Checked after every move for both teams; a living wave leaves the index unchanged.
            if (IsWaveDead(team[waveIdx])) {
                waveIdx++;
                // A new wave always starts with team 1 acting, whichever team lost its wave.
                _currentTeam = 1;
                // Past the last wave the other team wins, e.g. two waves and waveIdx now 2 means
                // team 1 (if it is this team) loses and _winnerTeam becomes 2.
                if (team.Count == waveIdx)
                {
                    _winnerTeam = teamNumber == 1 ? 2 : 1;
                    return true; // End battle.
                }

                // Only team 2's wave change is logged, since team 1's waves are not announced in
                // the log.
                if (teamNumber == 2)
                {
                    // Only for second team, first team comes as init.
                    AddClientLog(new List<string> { "B", "wave=" + waveIdx });
                }
                // Runs battle-begin processing again, so the new wave gets reset and its begin
                // passives.
                InitWaves(); // Warmup next wave.
            }
            return false;
        }

        /// <summary>
        /// Prepare wave fighters for battle (reset runtime properties, execute BEGIN triggered passive skills).
        /// </summary>
        /// <exception cref="Exception">Throws exception if missing data.</exception>
        private void InitWaves()
        {
            // Taken before the resets, using only alive fighters of both current waves as possible
            // passive triggers.
            var aliveFighters = GetAllFightersFromCurrentWave();
            // Kept empty, so Killed triggers cannot fire here.
            var killedFighters = new List<Fighter>(); // Nobody could die before battle.
            var listEffectChain = new List<TupleEffectChainFighter>(); // Chains are not executed via begin_battle.

            // Team-1 fighters are reset only while team 2 is still on its first wave; later calls
            // reset only team 2's current wave.
            if (_wave2Idx == 0)
            {
                // First wave and battle ... if second team waves lead then first run second, then first (all BEGIN passives would trigger before own moves).
                foreach (var f in _team1[_wave1Idx])
                {
                    f.ResetFighter();
                    // Each fighter is passed as the attacker with no target and no hit or heal
                    // flags, so mostly battle-begin and state-based triggers can fire.
                    HandlePassiveSkills(f, aliveFighters, killedFighters, null, false, false, false, ref listEffectChain);
                }
            }

            foreach (var f in _team2[_wave2Idx])
            {
                f.ResetFighter();
                HandlePassiveSkills(f, aliveFighters, killedFighters, null, false, false, false, ref listEffectChain);
            }

            // One "I" entry lists every fighter of both current waves so the client can draw the
            // new line-up.
            var loglineEnum = new List<string> { "I" };
            foreach (var f in _team1[_wave1Idx]) { loglineEnum.Add(f.ToShortDataArray()); }
            foreach (var f in _team2[_wave2Idx]) { loglineEnum.Add(f.ToShortDataArray()); }
            AddClientLog(loglineEnum);
        }

        #endregion

        #region Helpers.

        /// <summary>
        /// Get active skill targetting.
        /// Used at character xml file generation for PvP to determine what skills select in Gui as AOE.
        /// </summary>
        /// <param name="activeSkillId">Skill ID.</param>
        /// <param name="team">BY-REF out parameter team.</param>
        /// <param name="range">BY-REF out parameter range.</param>
        /// <param name="row">BY-REF out parameter row.</param>
        public void GetActiveSkillTargets(int activeSkillId, out ActiveTargetTeam team, out ActiveTargetRange range, out ActiveTargetRow row)
        {
            // Rand's seed is stored here and restored at the end, around the cache and skill
            // lookups.
            Rand.StoreSeed(); // Otherwise random tostring/rand_percent cheats the system.
            // These defaults are returned when the skill id is unknown or the skill has no
            // effects.
            team = ActiveTargetTeam.Enemy; // Default first effect.
            range = ActiveTargetRange.Single; // Default first effect.
            row = ActiveTargetRow.Any; // Default first effect.

            CacheActiveSkills();
            if (_activeSkillCacheById.ContainsKey(activeSkillId))
            {
                var act = _activeSkillCacheById[activeSkillId];
                if (act.ListEffects.Count > 0)
                {
                    // Only the first effect's targeting is reported, even for skills with several
                    // effects.
                    team = act.ListEffects[0].TargetTeam;
                    range = act.ListEffects[0].TargetRange;
                    row = act.ListEffects[0].TargetRow;
                }
            }

            Rand.RestoreSeed();
        }

        /// <summary>
        /// Get active skill description.
        /// </summary>
        /// <param name="activeSkillUniqueHash">Unique skill hash (primary key for old Proc skill instanced descriptions).</param>
        public string GetActiveSkillDescriptionByHash(int activeSkillUniqueHash)
        {
            Rand.StoreSeed(); // Otherwise random rand_percent cheats the system.

            // Unknown hashes return an empty string.
            CacheActiveSkills();
            var s = "";
            if (_activeSkillCacheByHash.ContainsKey(activeSkillUniqueHash))
                s = _activeSkillCacheByHash[activeSkillUniqueHash].GetDescription(true);

            Rand.RestoreSeed();
            return s;
        }

        /// <summary>
        /// Caches both team 1 and team 2 active skills in current battle.
        /// </summary>
        private void CacheActiveSkills()
        {
            Rand.StoreSeed(); // Otherwise random tostring/rand_percent cheats the system.
            // The caches are built once; skills added to fighters later will not show up.
            if (_activeSkillCacheById != null)
                return; // Already cached.
            _activeSkillCacheById = new Dictionary<int, ActiveSkill>();
            _activeSkillCacheByHash = new Dictionary<int, ActiveSkill>();
            // Team 1 is scanned before team 2 and waves in order, so the first skill met with a
            // given Id or hash is the one kept.
            for (var j = 1; j <= 2; j++)
            {
                var team = (j == 1) ? _team1 : _team2;
                foreach (var fighter in team.SelectMany(wv => wv))
                {
                    foreach (var activeSkill in fighter.GetAllActiveSkills())
                    {
                        if (!_activeSkillCacheById.ContainsKey(activeSkill.Id))
                            _activeSkillCacheById.Add(activeSkill.Id, activeSkill);
                        if (!_activeSkillCacheByHash.ContainsKey(activeSkill.UniqueHash))
                            _activeSkillCacheByHash.Add(activeSkill.UniqueHash, activeSkill);
                    }
                }
            }
            Rand.RestoreSeed();
        }

        /// <summary>
        /// Parses effects string and prepares nicely formatted effect description.
        /// </summary>
        /// <param name="effects">List of effects, example: "dmg|1*100|critNo,j|*(1+0+0)".</param>
        /// <param name="level">Effect level (needed for increment desc if shownIncrements enabled, not used otherwise).</param>
        /// <param name="desc">Description as in DB - original version, not parsed.</param>
        /// <param name="desc2">Description as in DB - old proc instance effect performed version, not parsed.</param>
        /// <param name="showIncrements">If parsed description should show value increment (if desc2 present).</param>
        public static string ExecuteGetActiveDescriptionForInterface(string effects, int level, string desc, string desc2, bool showIncrements = true)
        {
            // A temporary skill with a new Fighter and zero ids and counters is built only to
            // render the description; no battle state is touched.
            var skill = new ActiveSkill(0, level, new Fighter(), 0, effects, 0, 0, 0, 0, 0, new List<int>(), new List<int>(), desc, desc2);
            return skill.GetDescription(false, showIncrements);
        }

        public static string ExecuteGetPassiveDescriptionForInterface(string effect, int level, string desc, bool showIncrements = true, int triggerParam = 0)
        {
            // Same approach as the active version, with the trigger parameter forwarded so
            // trigger-dependent text can use it.
            var passiveSkill = new PassiveSkill(0, level, new Fighter(), "", desc, effect, "", 0, "", triggerParam, 0, 0, "");
            return passiveSkill.GetDescription(false, showIncrements);
        }

        #endregion

        #region Call-wrapping methods (some of these are used by interops).

        /// <summary>
        /// Execute whole battle. If battleMoves list is not empty then use it for forced attack sequence (and any skill output can be in that sequence).
        /// Then, if there are more move codes in input, they are used for moves, otherwise moves selected automatically via providing FighterAi.
        /// </summary>
        /// <param name="battleMoves">Optional forced battle move sequence (string with dot separated values).</param>
        public void ExecuteWholeBattle(string battleMoves = "")
        {
            // Moves are dot-separated, e.g. "234-1.112-2" queues two moves; players fall back to
            // automatic selection once the queue is empty.
            if (battleMoves.Length > 0)
                _battleMoves.AddRange(battleMoves.Split('.'));
            // Runs until NextMove reports an end: a winner, the turn limit or the move limit.
            while (NextMove())
            {
                ; // Battle while fighter falls at least one wave, if two players, then one of them does all waves until someone wins the battle.
            }
        }

        /// <summary>
        /// Executes single move (one active skill and it's effects).
        /// </summary>
        /// <param name="singleMove">Single move code (e.g. "234-1").</param>
        /// <return>Return false if battle ends.</return>
        public bool ExecuteSingleMove(string singleMove = "")
        {
            // An empty move keeps whatever is left in the queue; a given move replaces it
            // completely.
            if (singleMove != "")
            {
                _battleMoves.Clear();
                _battleMoves.Add(singleMove);
            }
            var ret = NextMove();
            // Team-2 moves run automatically, so the call returns when team 1 must act again or
            // the battle is over.
            while (_currentTeam == 2 && ret)
            {
                ret = NextMove(); // Loop until team 1 comes for PvE simulator - only PvP will do.
            }
            return ret;
        }

        /// <summary>
        /// Executes single step of PvP battle.
        /// </summary>
        /// <param name="fighterId">Fighter ID that just did next move (e.g. for turn timeout detection).</param>
        /// <param name="singleMove">Move code (e.g. turn timeout detection if not provided by fighter).</param>
        /// <param name="lastLog">Output parameter - returns client-ready one-line log for the last single move in PvP mode.</param>
        public bool ExecuteSinglePvpMove(int fighterId, string singleMove, out string lastLog)
        {
            // Any id other than team 1's first fighter is treated as team 2.
            var thisFighterTeam = GetFighterTeam(fighterId);
            // Out-of-turn calls change nothing and still return true, handing back the unread log
            // for the caller's team.
            if (_currentTeam != thisFighterTeam)
            {
                // Wrong request - server is still waiting for other player's move. Just return last result.
                lastLog = GetBattleSimJson(!IsBattleFinished(), thisFighterTeam, true);
                return true;
            }
            // Without a move string the queue is left as it is, so a leftover move or the AI
            // decides.
            if (_currentTeam == thisFighterTeam && singleMove != "")
            {
                _battleMoves.Clear();
                _battleMoves.Add(singleMove);
            }
            // The deadline restarts before the move, so the eta in the returned JSON counts from
            // this request.
            _moveTimeLimit = DateTime.Now.AddSeconds(Constants.REALTIME_PVP_MOVE_LIMIT_SEC);
            var ret = NextMove();
            lastLog = GetBattleSimJson(ret, thisFighterTeam, true);
            return ret;
        }

        /// <summary>
        /// Executes single step of PvP battle.
        /// </summary>
        /// <returns>Returns last turn JSON log but without executin the turn itself.</returns>
        public string ExecuteGetBattleStatus(int fighterId)
        {
            // Reading the status also advances this team's log cursor, so the same entries are not
            // returned twice.
            return (GetBattleSimJson(!IsBattleFinished(), GetFighterTeam(fighterId), true));
        }

        #endregion

        #region JS and debugger interop methods (mostly not used by JS battle sim!).

        /// <summary>
        /// Get battle client log (used in console .exe app and server-side battle simulator to pass log to JS).
        /// </summary>
        /// <param name="inProgress">If battle is not over (can still receive commands, no winner decided).</param>
        /// <param name="teamNo">Team whose unread part of the client log is returned.</param>
        /// <param name="forRealTimePvpSimulator">If current team, time left for the move and (on first read) original battle data should be included.</param>
        /// <return>JSON with full log (exatcly same log array data as JS version creates plus extras such as error or is_end).</return>
        public string GetBattleSimJson(bool inProgress, int teamNo = 1, bool forRealTimePvpSimulator = false)
        {
            // Worked out before GetLastClientLog moves the cursor; afterwards it would no longer
            // be 0.
            var includeBattleData = (teamNo == 1 && _clientLogLastGetIdx1 == 0) || (teamNo == 2 && _clientLogLastGetIdx2 == 0);
            // String concatenation builds the JSON by hand; the log entries are already JSON
            // arrays and the error text is inserted without escaping.
            var ret = "{\"battle_sim\":{\"battle_id\":" + Rand.GetBaseSeed()
                + ",\"log\":[" + GetLastClientLog(teamNo)
                + "],\"is_end\":" + (inProgress ? 0 : 1)
                + ",\"error\":\"" + GetBattleError() + "\"";
            if (forRealTimePvpSimulator)
            {
                ret += ",\"team\":" + _currentTeam;
                // Ticks are 100 ns, so dividing by 10,000,000 gives whole seconds, e.g. 12.5 s
                // left is 125,000,000 ticks and gives 12; a passed deadline gives a negative
                // value.
                ret += ",\"eta\":" + (_moveTimeLimit.Ticks - DateTime.Now.Ticks) / 10000000;
                if (includeBattleData)
                {
                    // Inserted raw, so the property must hold valid JSON when battle data is
                    // requested.
                    ret += ",\"battle_data\":" + JsonInitOriginalString;
                }
            }
            ret += "}}";

            return ret;
        }

        /// <summary>
        /// Get battle simulator original JSON.
        /// </summary>
        /// <returns>Original JSON string (IMPORTANT - This could be not identical as in C++ version).</returns>
        public string JsonInitOriginalString { get; set; }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>JSON encoded balls used by fighter t1w1f1 (check all skill types and spirit counts).</return>
        public string ExecuteGetBallsUsageJsonFighter00()
        {
            // Reads the first fighter of team 1's first wave; fails if that team or wave is empty.
            return _team1[0][0].GetSpiritsUsageJson();
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>Hit damage done by attacker t1w1f1.</return>
        public long ExecuteGetInflictedHitDamageFighter00()
        {
            return _team1[0][0].InflictedHitDamage;
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>HP left for team 2 wave 1 fighter 1.</return>
        public long ExecuteGetHpLeftTeam2Fighter00()
        {
            return _team2[0][0].GetHp();
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>Shield left for team 2 wave 1 fighter 1.</return>
        public long ExecuteGetShieldLeftTeam2Fighter00()
        {
            return _team2[0][0].GetShield();
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>Turns done for whole battle.</return>
        public int ExecuteGetTurnsDone()
        {
            return _turnsCount;
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>JSON logs in single string line (sensitive to ordering).</return>
        public string ExecuteGetFullClientLog()
        {
            // Joins every entry without newlines and ignores the team read cursors.
            return string.Join(",", _clientLog.ToArray());
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>Move log in single line (turn commands for every moves done combined). Useful to determine if bot is valid (did expected moves).</return>
        public string ExecuteGetFullMoveLog()
        {
            return string.Join(",", _heroMoveLog.ToArray());
        }

        /// <summary>
        /// Execute debug method (test only).
        /// </summary>
        /// <return>Engine version enabled. Test if we're using latest battle engine code (updated PvP or PvE code).</return>
        public static int ExecuteGetVersion()
        {
            // Fixed engine version number.
            return 6;
        }

        /// <summary>
        /// Adds new client side log event with listed params (e.g. effect applied x->y, passive skill trigger s->f1 s->f2, skip turn because no skills left, etc).
        /// </summary>
        /// <param name="line">String of params (safe values expected - no quote escaping, etc is done).</param>
        public void AddClientLog(List<string> line)
        {
            // Skip quote enclosing to prevent double quote, e.g. ""1""
            // Not nice, but these are raw values, there is no data that needs escaping.
            for (var s = 0; s < line.Count; s++)
            {
                // Values starting with a quote, bracket or brace are embedded as raw JSON, others
                // are wrapped in quotes, e.g. turns=3 becomes "turns=3"; the caller's list is
                // changed in place.
                if (line[s][0] != '"' && line[s][0] != '[' && line[s][0] != '{')
                    line[s] = "\"" + line[s] + "\"";
            }
            // Stored as one finished JSON array string, so readers only need to join entries with
            // commas.
            _clientLog.Add("[" + string.Join(",", line.ToArray()) + "]");
        }

        /// <summary>
        /// Gets updates since last read time between this method calls (im plies that server did not restart in between).
        /// </summary>
        /// <param name="teamNo">Which team index to use for client sink (otherwise each team 1 = "hero" would received same status, since each PvE battler reads one of both logs).</param>
        public string GetLastClientLog(int teamNo = 1)
        {
            // Each team has its own cursor, e.g. with 10 entries and cursor 4, team 1 receives
            // entries 4 to 9 and its cursor becomes 10.
            var prevCount = (teamNo == 1) ? _clientLogLastGetIdx1 : _clientLogLastGetIdx2;
            var count = _clientLog.Count - prevCount;
            if (teamNo == 1)
                _clientLogLastGetIdx1 = _clientLog.Count;
            else
                _clientLogLastGetIdx2 = _clientLog.Count;

            // Returns an empty string when nothing new was logged since this team's last read.
            var list = (count > 0) ? _clientLog.GetRange(prevCount, count) : new List<string>();
            return string.Join(",\n", list.ToArray());
        }

        /// <summary>
        /// Gets battle result.
        /// </summary>
        /// <return>Returns "win" for player victory, "lost" if player lost attacks or turns limit was reached and returns "draw" if no winner was decided.</return>
        public string GetBattleResult()
        {
            // 1 is reported as a player win and 2 as a loss; -1, no winner yet, maps to "draw".
            switch (_winnerTeam)
            {
                case 1:
                    return "win";
                case 2:
                    return "lost";
                default:
                    return "draw";
            }
        }

        /// <summary>
        /// Gets battle error string (if non-empty PHP or JS should output the error!).
        /// </summary>
        public string GetBattleError()
        {
            return _battleError;
        }

        /// <summary>
        /// Gets battle result as untranslateable number.
        /// Return 1 if player won, 2 for defeat and -1 if no winner was decided yet.
        /// </summary>
        public int GetBattleResultInt()
        {
            return _winnerTeam;
        }

        /// <summary>
        /// Gets if battle is over.
        /// </summary>
        /// <return>Return TRUE of battle over, FALSE if server is still waiting for next move in PvP simulator.</return>
        public bool IsBattleFinished()
        {
            return (_winnerTeam != -1);
        }

        /// <summary>
        /// Get intensity value.
        /// </summary>
        /// <param name="intensityLevel">Intensity level, 1, 2 or 3.</param>
        public int GetIntensityValue(int intensityLevel)
        {
            // Levels map onto list positions, e.g. with the defaults level 2 gives 10; any other
            // level gives 0.
            if (intensityLevel >= 1 && intensityLevel <= 3)
                return _intensityValues[intensityLevel - 1];
            return 0;
        }

        /// <summary>
        /// Get attackers (first fighters in wave with wait1 = 1).
        /// </summary>
        /// <param name="wave">Wave fighters list.</param>
        private static List<Fighter> GetCurrentAttackers(IEnumerable<Fighter> wave)
        {
            // Order follows the wave list, so fighters act in the order they were parsed.
            var attackers = new List<Fighter>();
            foreach (var f in wave)
                if (f.IsAlive() && f.Wait1 == 1)
                    attackers.Add(f);
            return attackers;
        }

        /// <summary>
        /// Check is wave is dead (if all fighters are not alive).
        /// </summary>
        /// <param name="wave">Wave fighters list.</param>
        private static bool IsWaveDead(IEnumerable<Fighter> wave)
        {
            // An empty wave counts as dead.
            foreach (var f in wave)
                if (f.IsAlive())
                    return false;
            return true;
        }

        /// <summary>
        /// Gets fighter team number (if fighter is player hero then it should be team 1).
        /// </summary>
        /// <param name="fighterId">Fighter ID.</param>
        private int GetFighterTeam(int fighterId)
        {
            // Only the first fighter of team 1's first wave identifies team 1; every other id maps
            // to team 2.
            if (_team1[0][0].Id != fighterId)
                return 2;
            return 1;
        }

        /// <summary>
        /// Gets all fighter list from current team and optionally from other team and optionally either dead or alive only.
        /// </summary>
        /// <param name="aliveOnly">If only alive fighters should be returned (default=true, otherwise include dead fighters).</param>
        /// <param name="teamNoOnly">Team number to filter team, 0 = any team, 1 or 2 = exact team.</param>
        public List<Fighter> GetAllFightersFromCurrentWave(bool aliveOnly = true, int teamNoOnly = 0)
        {
            var interactionFighters = new List<Fighter>();

            if (teamNoOnly == 0 || teamNoOnly == 1)
            {
                // The bound check covers a team whose wave index has gone past its last wave at
                // battle end.
                if (_wave1Idx < _team1.Count)
                {
                    foreach (var f in _team1[_wave1Idx])
                    {
                        // Equivalent to: include everyone when aliveOnly is false, otherwise only
                        // alive fighters.
                        if ((aliveOnly && f.IsAlive()) || !aliveOnly)
                            interactionFighters.Add(f);
                    }
                }
            }

            if (teamNoOnly == 0 || teamNoOnly == 2)
            {
                if (_wave2Idx < _team2.Count)
                {
                    foreach (var f in _team2[_wave2Idx])
                    {
                        if ((aliveOnly && f.IsAlive()) || !aliveOnly)
                            interactionFighters.Add(f);
                    }
                }
            }

            return interactionFighters;
        }

        /// <summary>
        /// Debug first fighter active and passive skills (to make snapshot unit tests for skill parsing - this exact debug method is used in JS interface).
        /// </summary>
        public void DebugPreviewFighter00Skills()
        {
            var f = _team1[0][0];
            // Prints the skill for each color 1 to 3 and each spirit cost 1, 2 and 4.
            for (var col = 1; col <= 3; col++)
            {
                var range = new List<int>() { 1, 2, 4 };
                foreach (var cost in range)
                {
                    var skill = f.GetActiveSkillBySpirits(col, cost);
                    Console.WriteLine("Color:" + col + " Spiritss:" + cost + " => #" + skill.Id.ToString().PadRight(4) + " " + skill.EffectsOriginal);
                }
            }
            foreach (var passiveSkill in f.PassiveSkills)
            {
                Console.WriteLine("Passive skill: " + passiveSkill);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Gets formatted client side log (for console or debug output usage).
        /// </summary>
        public string DebugGetFormattedWholeClientLog()
        {
            var log = new StringBuilder();
            // Each entry is followed by a comma and a newline, including the last one.
            foreach (var line in _clientLog)
                log.Append(line + ",\n");
            return log.ToString();
        }

        /// <summary>
        /// Gets formatted hero move log (for console or debug output usage).
        /// </summary>
        public string DebugGetFormattedHeroMoveLog()
        {
            var log = new StringBuilder();
            // Entries end with a comma, including the last one.
            foreach (var line in _heroMoveLog)
                log.Append(line + ",");
            return log.ToString();
        }

        #region Getters.

        /// <summary>
        /// Shared generator for the whole battle; the helper lookups above store and restore its
        /// seed around themselves.
        /// </summary>
        public CrossMonoRand Rand => _rand;

        /// <summary>
        /// Flags. Used for skill behviours: arena stays (consequtive cast is allowed), is_multi_options_available - can error on too many arena stay skills, or by some other condition.
        /// </summary>
        public int Flags => _flags;

        /// <summary>
        /// Featured color passed in init battle params (battle_sim.init.be_featured_color).
        /// </summary>
        public int BeFeaturedColor => _beFeaturedColor;

        #endregion

        #endregion
    }
}

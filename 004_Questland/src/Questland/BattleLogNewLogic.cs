/*
 * Builds the battle log view from the attacks and passive changes of a battle. The constructor
 * clears the shared avatar cache, takes the first warrior as the hero, and places the hero
 * comparer at once. AddLog and UpdatePassives compute each slot's data right away but only queue
 * its instantiation in _logQueue. SpawnInTime or SpawnImmediate later drain that queue in order.
 * CreateWinSlot is not queued; it is instantiated directly and placed just after the comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Questland.Battle;
using UnityEngine;
using static Tornelia.Questland.Battle.Attack;
using System.Linq;
using Tornelia.Questland.MVC;

namespace Questland
{
    public class BattleLogNewLogic
    {
        private readonly GameObject _progressTemplate;
        private readonly GameObject _heroCompareTemplate;
        private readonly GameObject _waveTemplate;
        private readonly GameObject _turnTemplate;
        private readonly GameObject _slotTemplate;
        private readonly GameObject _winTemplate;
        private readonly Transform _logsParent;

        /// <summary>
        /// Starts at -1 so that an attack in wave 0 already counts as a new wave.
        /// </summary>
        private int _currentWave = -1;
        private GameObject _comparer;
        /// <summary>
        /// Progress-bar slot spawned most recently, set inside the queued action; a merging
        /// progress slot destroys it when it spawns.
        /// </summary>
        private GameObject _lastAttackSlot;
        /// <summary>
        /// Previous logged attack; compared with the current one for merging and passed to the
        /// progress-bar logic.
        /// </summary>
        private IAttackModel _lastAttack;
        /// <summary>
        /// Recent attacker IDs, newest first and at most three, created on first use; see
        /// AddAttacker.
        /// </summary>
        private List<int> _lastAttackers;
        private int _currentTurn;
        private int _heroID;

        /// <summary>
        /// Deferred slot instantiations. The order of queuing here is the order of the slots under
        /// _logsParent.
        /// </summary>
        private Queue<Action> _logQueue = new Queue<Action>();
        private bool _arePassviesSet;
        /// <summary>
        /// Stores IsAnyWarriorDead for the last logged attack. In PvP, once it is true, AddLog
        /// returns early, so it stays true and no further attacks are logged.
        /// </summary>
        private bool _areDeadPritend;
        /// <summary>
        /// SpawnInTime runs this many actions plus one before it first yields a frame.
        /// </summary>
        private const int INITIAL_SLOTS_TO_SPAWN = 5;

        /// <summary>
        /// Static, so one cache is shared by every instance and cleared by each new Initialize.
        /// Null textures are cached too, which makes later calls for that ID return without a
        /// callback.
        /// </summary>
        private static Dictionary<int, Texture2D> _avatars = new Dictionary<int, Texture2D>();
        /// <summary>
        /// Active passives per warrior ID; the attack-slot logic reads this when it describes an
        /// attack.
        /// </summary>
        private Dictionary<int, List<IPassiveEffectModel>> _activePassives
            = new Dictionary<int, List<IPassiveEffectModel>>();
        
        public BattleLogNewLogic(BattleInfo battleInfo,
            GameObject winLoseTemplate,
            GameObject progressTemplate,
            GameObject heroCompareTemplate,
            GameObject waveTemplate,
            GameObject turnTemplate,
            GameObject slotTemplate,
            Transform logsParent)
        {
            _progressTemplate = progressTemplate;
            _heroCompareTemplate = heroCompareTemplate;
            _waveTemplate = waveTemplate;
            _turnTemplate = turnTemplate;
            _slotTemplate = slotTemplate;
            _winTemplate = winLoseTemplate;
            _logsParent = logsParent;

            Initialize(battleInfo);
        }

        /// <summary>
        /// Calls onFinish only with a non-null texture, from the cache or when a load completes.
        /// Enemies, and every warrior on the 3-on-3 screen, load through ResourceLoader. Other
        /// player warriors go through their hero profile. A missing profile caches nothing, so a
        /// later call tries again.
        /// </summary>
        public static void GetCachedAvatar(IWarriorModel warrior, Action<Texture2D> onFinish, object unityObject)
        {
            if (warrior == null)
            {
                return;
            }
            
            int warriorID = warrior.InitialStats.ID;
            bool is3On3 = GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle3On3;

            if (_avatars.TryGetValue(warriorID, out Texture2D avatar))
            {
                if (avatar == null)
                {
                    return;
                }
                
                onFinish(avatar);
                return;
            }

            if (!warrior.IsPlayer || is3On3)
            {
                ResourceLoader.GetEnemyAvatar(warrior, delegate(Texture2D enemyAvatar)
                {
                    _avatars[warriorID] = enemyAvatar;
                    
                    if (enemyAvatar == null)
                    {
                        return;
                    }
                    
                    onFinish(enemyAvatar);
                });
                return;
            }
            
            // The profile lookup uses the absolute ID, but the cache keeps the signed one; for
            // example, ID -42 loads profile 42 and is cached under -42.
            GameMaster.World.HeroProfiles.Get(Mathf.Abs(warriorID), delegate(HeroProfile profile)
            {
                if (profile == null)
                {
                    return;
                }
                
                HeroAvatarGetter.GetAvatar(profile.ID, delegate(Texture2D heroAvatar)
                {
                    _avatars[warriorID] = heroAvatar;
                    
                    if (heroAvatar == null)
                    {
                        return;
                    }
                    
                    onFinish(heroAvatar);
                }, unityObject);
            }, false);
        }

        private void Initialize(BattleInfo battleInfo)
        {
            if (battleInfo == null)
            {
                return;
            }

            // Clears avatars that any instance cached, not just this one's.
            _avatars.Clear();
            
            List<IWarriorModel> allWarriors = battleInfo.GetAllWarriors();
            // The hero is the first warrior returned, or ID 0 when the list is empty; merging and
            // attacker tracking compare against this ID.
            _heroID = allWarriors.Count > 0 
                ? allWarriors[0].InitialStats.ID
                : 0;
            
            ShowCompare(battleInfo);
        }

        /// <summary>
        /// Drops null or hidden attacks, Info attacks, and anything after a PvP death. It then
        /// updates the attacker history and turn/wave state, queues a turn or wave marker, and
        /// queues the attack slots.
        /// </summary>
        public void AddLog(BattleInfo battleInfo, IAttackModel attack)
        {
            if (battleInfo == null ||
                battleInfo.IsPvP() && _areDeadPritend)
            {
                return;
            }
            
            if (attack == null ||
                !QLBattleLogAttackSlotLogic.ShouldShowAttackInfo(attack) ||
                attack.Type == AttackType.Info)
            {
                return;
            }

            AddAttacker(attack);
            
            // Both flags are computed before the fields change. Example: state wave 0, turn 2, and
            // the attack is wave 1, turn 3. No turn marker is added; the wave slot is built with
            // showTurns true instead.
            bool newWave = _currentWave < attack.Wave;
            bool newTurn = _currentTurn < attack.Turn;
            _currentTurn = attack.Turn;
            bool deadPretend = IsAnyWarriorDead(battleInfo, attack);
            _areDeadPritend = deadPretend;

            if (newTurn && !newWave)
            {
                CreateTurnMarker(battleInfo);
            }

            if (newWave)
            {
                _currentWave = attack.Wave;
                CreateWaveSlot(battleInfo, _currentWave, _currentTurn, newTurn);
            }

            CreateAttackSlot(battleInfo,
                attack);

            // Updated only after the slots are built, so the progress logic and ShouldMergeAttacks
            // still see the previous attack as _lastAttack.
            _lastAttack = attack;
        }

        /// <summary>
        /// Example: counter 0 to 4 runs five actions with no yield; at counter 5 the sixth action
        /// runs and then the frame yields. After that, one action runs per frame.
        /// </summary>
        public IEnumerator SpawnInTime()
        {
            int counter = 0;
            while (_logQueue.Count > 0)
            {
                _logQueue.Dequeue()();
                if (counter >= INITIAL_SLOTS_TO_SPAWN)
                {
                    yield return null;
                }

                counter++;
            }

            yield break;
        }
        
        /// <summary>
        /// Drains the whole queue in one call with no frame yields.
        /// </summary>
        public void SpawnImmediate()
        {
            while (_logQueue.Count > 0)
            {
                _logQueue.Dequeue()();
            }
        }
        
        /// <summary>
        /// Example with hero ID 1: attackers 7 and 8 give [8,7]; the hero attacks, the list clears
        /// and becomes [1]; then 9, 10 and 11 give [9,1], [10,9,1] and [11,10,9], and 1 drops off.
        /// </summary>
        private void AddAttacker(IAttackModel attack)
        {
            AttackerInfo attacker = attack.GetAttacker();
            if (attacker == null)
            {
                return;
            }
            
            if (attacker.ID == _heroID &&
                _lastAttackers != null)
            {
                _lastAttackers.Clear();
            }

            if (_lastAttackers == null)
            {
                _lastAttackers = new List<int>();
            }
            
            _lastAttackers.Insert(0, attacker.ID);

            if (_lastAttackers.Count > 3)
            {
                _lastAttackers.RemoveAt(_lastAttackers.Count - 1);
            }
        }

        /// <summary>
        /// Runs only once per instance because _comparer is set. It is instantiated directly, so it
        /// exists before any queued slot spawns.
        /// </summary>
        private void ShowCompare(BattleInfo battleInfo)
        {
            if (_heroCompareTemplate == null || 
                _comparer != null)
            {
                return;
            }
            
            _comparer = GameObject.Instantiate(_heroCompareTemplate, _logsParent, false);
            if (_comparer == null)
            {
                return;
            }

            var comparerScript = _comparer.GetComponent<QLBattleLogHeroComparer>();
            if (comparerScript == null)
            {
                return;
            }
            
            comparerScript.Set(battleInfo);
        }

        private void CreateWaveSlot(BattleInfo battleInfo, int wave, int turn, bool showTurns)
        {
            // Example: 2 attacker waves and 2 defender waves give 4; waves 3 and above get no wave
            // slot, and PvP gets none at all.
            int totalAttackerWaves = battleInfo.AttackerWavesCount + battleInfo.DefenderWavesCount;
            if (_waveTemplate == null ||
                battleInfo.IsPvP() ||
                wave >= totalAttackerWaves - 1)
            {
                return;
            }

            // The wave data is computed now, so the queued action shows the state at log time, not
            // at spawn time.
            var waveLogic = new QLBattleLogWaveLogic();
            waveLogic.Set(battleInfo, wave, turn, showTurns);
            
            _logQueue.Enqueue(delegate()
            {
                GameObject waveSlot = GameObject.Instantiate(_waveTemplate, _logsParent, false);
                if (waveSlot == null)
                {
                    return;
                }
                
                QLBattleLogWave script = waveSlot.GetComponent<QLBattleLogWave>();
                if (script == null)
                {
                    return;
                }
                
                script.Set(waveLogic.Wave, 
                    waveLogic.Turn, 
                    waveLogic.ShowTurns, 
                    waveLogic.Names, 
                    waveLogic.ActiveStars, 
                    waveLogic.StarsBefore,
                    waveLogic.Warriors);

                waveSlot.SetActive(true);
            });
        }

        private void CreateProgressSlot(List<int> lastAttackers, 
            BattleInfo battleInfo, 
            IAttackModel attack, 
            bool showTurns)
        {
            if (_progressTemplate == null)
            {
                return;
            }
            
            // A merge means the queued action destroys the previous progress slot first, so
            // consecutive non-hero attacks end up with a single bar row.
            bool agreagte = ShouldMergeAttacks(attack);

            var logLogic = new QLBattleLogProgressBarsLogic();
            logLogic.Set(lastAttackers, 
                battleInfo, 
                _lastAttack, 
                attack, 
                showTurns,
                agreagte,
                _currentTurn + 1,
                _heroID);
            
            _logQueue.Enqueue(delegate
            {
                if (logLogic.Agreagte)
                {
                    // _lastAttackSlot is read when the action runs, so it is the slot spawned by
                    // the previous queued progress action.
                    GameObject.Destroy(_lastAttackSlot);
                }
                
                GameObject slot = GameObject.Instantiate(_progressTemplate, _logsParent, false);

                if (slot == null)
                {
                    return;
                }

                QLBattleLogProgressBars script = slot.GetComponent<QLBattleLogProgressBars>();
                if (script == null)
                {
                    return;
                }

                script.Set(logLogic.HealthTexts, 
                    logLogic.HPCurrentValues, 
                    logLogic.HPHealValues, 
                    logLogic.HPDamageValues,
                    logLogic.IsPlayer,
                    logLogic.ShowHover,
                    logLogic.ShowTurns,
                    logLogic.Warriors);

                slot.SetActive(true);
                
                _lastAttackSlot = slot;
            });
        }

        /// <summary>
        /// Only for PvP. Spawned immediately and moved to the position right after the comparer,
        /// showing the last logged turn and whether the result is a win.
        /// </summary>
        public void CreateWinSlot(BattleInfo battleInfo)
        {
            if (_winTemplate == null ||
                battleInfo == null ||
                battleInfo.IsPvP() == false)
            {
                return;
            }
            
            GameObject winSlot = GameObject.Instantiate(_winTemplate, _logsParent, false);

            if (winSlot == null)
            {
                return;
            }

            QLBattleLogWinSlot script = winSlot.GetComponent<QLBattleLogWinSlot>();
            if (script == null)
            {
                return;
            }
            
            script.Set(_currentTurn, battleInfo.Result == BattleResultType.Win);
            winSlot.transform.SetSiblingIndex(_comparer.transform.GetSiblingIndex() + 1);
            winSlot.SetActive(true);
        }
        
        /// <summary>
        /// True when both the previous and the current attacker exist and neither is the hero.
        /// Example with hero 1: attacks by 7 then 8 merge; 7 then 1 do not; 1 then 7 do not.
        /// </summary>
        private bool ShouldMergeAttacks(IAttackModel attack)
        {
            if (_lastAttack == null)
            {
                return false;
            }
            
            AttackerInfo prev = _lastAttack.GetAttacker();
            AttackerInfo current = attack.GetAttacker();

            return prev != null &&
                   current != null &&
                   prev.StatsAfterAttack.ID != _heroID &&
                   !(current.StatsAfterAttack.ID == _heroID);
        }

        /// <summary>
        /// Skips turn 0 or lower. Stars for this turn and the previous turn come from the stage's
        /// difficulty config, or 0 when there is no battle info or stage.
        /// </summary>
        private void CreateTurnMarker(BattleInfo battleInfo)
        {
            if (_currentTurn <= 0)
            {
                return;
            }

            BattleStage stages = battleInfo != null
                ? GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(
                    battleInfo.Config.LocationType, 
                    battleInfo.Config.StageNumber)
                : null;

            // Copied into a local so the queued action keeps this turn even after _currentTurn
            // moves on.
            int turn = _currentTurn;
            int activeStars = stages != null
                ? stages.GetStarsForTurn(
                    (BattleDifficulty)battleInfo.Config.Difficulty,
                    turn)
                : 0;
            
            int starsBefore = stages != null
                ? stages.GetStarsForTurn(
                    (BattleDifficulty)battleInfo.Config.Difficulty,
                    turn - 1)
                : 0;
            
            _logQueue.Enqueue(delegate
            {
                GameObject slot = GameObject.Instantiate(_turnTemplate,
                    _logsParent.transform,
                    false);
                
                if (slot == null)
                {
                    return;
                }

                var script = slot.GetComponent(typeof(QLBattleLogTurnSlot)) as QLBattleLogTurnSlot;
                if (script == null)
                {
                    // Here a slot without its script is destroyed, while the other slot types
                    // leave it in place.
                    GameObject.Destroy(slot);
                    return;
                }
                
                script.Set(turn, activeStars, starsBefore);

                slot.SetActive(true);
            });
        }
        
        /// <summary>
        /// The fill delegate runs at once on fresh slot logic; its bool result is ignored. Only the
        /// view creation is queued.
        /// </summary>
        private void CreateAttackSlot(FillSlotDelegate onSlotCreated)
        {
            if (onSlotCreated == null)
            {
                return;
            }
            
            var logLogic = new QLBattleLogAttackSlotLogic();
            onSlotCreated(logLogic);

            _logQueue.Enqueue(delegate
            {
                GameObject slot = GameObject.Instantiate(_slotTemplate, _logsParent, false);

                if (slot == null)
                {
                    return;
                }

                QLBattleLogAttackSlot script = slot.GetComponent<QLBattleLogAttackSlot>();
                if (script == null)
                {
                    return;
                }
                
                script.Set(logLogic.Output.ToString(), 
                    logLogic.Lines, 
                    logLogic.IsPlayer,
                    logLogic.warriorModel);
                
                slot.SetActive(true);
            });
        }
        
        private delegate bool FillSlotDelegate(QLBattleLogAttackSlotLogic attackSlot);

        private void CreateAttackSlot(BattleInfo battleInfo, IAttackModel attack)
        {
            if (attack == null)
            {
                return;
            }
            
            AttackerInfo attacker = attack.GetAttacker();
            if (attacker == null)
            {
                return;
            }

            // Only melee and spell attacks produce slots, each queuing an attack slot followed by
            // its progress bars.
            if (attack.Type == AttackType.Melee ||
                attack.Type == AttackType.Spell)
            {
                CreateAttackSlot(slot => slot.SetAttack(battleInfo, attack, _activePassives));
                CreateProgressSlot(_lastAttackers, battleInfo, attack, false);
            }
        }

        /// <summary>
        /// Adds a passive for the warrior unless the same object, or another with the same
        /// Stats.ID, is already listed.
        /// </summary>
        private void AddPassive(IWarriorModel warrior, IPassiveEffectModel passive)
        {
            int warriorID = warrior.InitialStats.ID;
            if (_activePassives.ContainsKey(warriorID) == false)
            {
                _activePassives[warriorID] = new List<IPassiveEffectModel>();
            }

            if (_activePassives[warriorID].Contains(passive))
            {
                return;
            }

            bool has = false;
            for (int i = 0; i < _activePassives[warriorID].Count; i++)
            {
                if (_activePassives[warriorID][i].Stats.ID == passive.Stats.ID)
                {
                    has = true;
                }
            }

            if (has == false)
            {
                _activePassives[warriorID].Add(passive);
            }
        }
        
        /// <summary>
        /// Does nothing unless the warrior has a list that contains an entry with the passive's
        /// Stats.ID; matching entries are then removed.
        /// </summary>
        private void RemovePassive(IWarriorModel warrior, IPassiveEffectModel passive)
        {
            int warriorID = warrior.InitialStats.ID;
            
            if (_activePassives.ContainsKey(warriorID) == false)
            {
                return;
            }

            bool has = false;
            for (int i = 0; i < _activePassives[warriorID].Count; i++)
            {
                if (_activePassives[warriorID][i].Stats.ID == passive.Stats.ID)
                {
                    has = true;
                }
            }

            if (has == false)
            {
                return;
            }
            
            for (int i = 0; i < _activePassives[warriorID].Count; i++)
            {
                if (_activePassives[warriorID][i].Stats.ID == passive.Stats.ID)
                {
                    _activePassives[warriorID].RemoveAt(i);
                }
            }
        }
        
        /// <summary>
        /// Updates the active-passive map first, then queues an activation or deactivation slot for
        /// the passive's Stats.ID.
        /// </summary>
        public void UpdatePassives(BattleInfo battleInfo, 
            IWarriorModel warrior, 
            IPassiveEffectModel passive,
            bool activation)
        {
            if (battleInfo == null ||
                warrior == null ||
                passive == null)
            {
                return;
            }
            
            if (activation)
            {
                AddPassive(warrior, passive);
                CreateAttackSlot(slot => slot.SetPassive(battleInfo, warrior, passive.Stats.ID));
            }
            else
            {
                RemovePassive(warrior, passive);
                CreateAttackSlot(slot => slot.SetDeactivatedPassive(battleInfo, warrior, passive.Stats.ID));
            }
        }
        
        /// <summary>
        /// True as soon as any defender's HP percentage after the attack is 0 or less; an attack
        /// with no defenders gives false.
        /// </summary>
        private static bool IsAnyWarriorDead(BattleInfo battleInfo, IAttackModel attack)
        {
            List<DefenderInfo> defenders = attack.GetAllDefenders();
            
            for (int i = 0; i < defenders.Count; i++)
            {
                if (defenders[i].HPAfterAttackPct(battleInfo.GetWarrior(defenders[i].ID)) > 0)
                {
                    continue;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when no non-player warrior in the wave's attackers and defenders has HP above 0; an
        /// empty wave gives true.
        /// </summary>
        private static bool AreAllEnemiesDead(BattleInfo info, int wave)
        {
            var attackers = info.GetAttackersInWave(wave).ToList();
            attackers.AddRange(info.GetDefendersInWave(wave));

            for (int i = attackers.Count - 1; i >= 0; --i)
            {
                if (!attackers[i].IsPlayer && attackers[i].HPCurrent > 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

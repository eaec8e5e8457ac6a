/*
 * Routes game events to handler sets kept in an array indexed by the event type's integer value.
 * While any raise is in progress, a nesting counter makes AddDelegate and RemoveDelegate queue
 * their changes instead of altering the sets being iterated. The queued changes are applied once
 * the outermost raise ends. Block and BlockExcept divert events into a list that Unblock replays
 * in arrival order. Next-frame raising defers through Dispatcher and CoroutineInvoker, and the
 * unique variant tracks scheduled types until they actually fire.
 */
using System.Collections;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Threading;
using Tornelia.Stone;

namespace Questland
{
    public class GameEventsManager
    {
        /// <summary>
        /// Adds queued during a raise, keyed by event type; the sets drop duplicate delegates.
        /// </summary>
        private readonly Dictionary<GameEventType, HashSet<GameEventDelegate>> _delegatesToAdd = new();
        /// <summary>
        /// Removals queued during a raise; a null type means the delegate is removed from every
        /// event type.
        /// </summary>
        private readonly List<(GameEventType? type, GameEventDelegate eventDelegate)> _delegatesToRemove = new();
        public delegate void GameEventDelegate(GameEvent gameEvent);
        void RemoveWaitingDelegates()
        {
            // Does nothing while an outer raise is still running, so a nested raise cannot change
            // sets the outer loop is iterating. Runs after AddWaitingDelegates, and by then
            // IsRisingEvent is false, so each RemoveDelegate call below acts directly.
            if (IsRisingEvent || _delegatesToRemove.Count == 0) return;
            for (int i = 0, count = _delegatesToRemove.Count; i < count; i++)
                if (_delegatesToRemove[i].type is GameEventType type)
                    RemoveDelegate(type, _delegatesToRemove[i].eventDelegate);
                else
                    RemoveDelegate(_delegatesToRemove[i].eventDelegate);
            _delegatesToRemove.Clear();
        }
        void AddWaitingDelegates()
        {
            if (IsRisingEvent || _delegatesToAdd.Count == 0)
                return;
            // The two queues never conflict, because AddDelegate cancels matching queued removals
            // and RemoveDelegate drops matching queued adds. Whichever call came last during the
            // raise is the one that takes effect.
            foreach (var pair in _delegatesToAdd)
            {
                var eventType = pair.Key;
                foreach (var eventDelegate in pair.Value.Each())
                {
                    AddDelegate(eventType, eventDelegate);
                }
            }
            _delegatesToAdd.Clear();
        }

        public GameEventsManager()
        {
            // Indexing by (int)eventType requires the enum values to run contiguously from zero.
            var count = System.Enum.GetValues(typeof(GameEventType)).Length;
            _delegates = new HashSet<GameEventDelegate>[count];
            for (int i = 0; i < count; i++)
                _delegates[i] = new HashSet<GameEventDelegate>();
        }
        private readonly HashSet<GameEventDelegate>[] _delegates;
        private List<GameEventType> _exceptBlocking;
        /// <summary>
        /// A counter rather than a flag, because a handler can raise another event and nest Rise
        /// calls.
        /// </summary>
        public bool IsRisingEvent => _isRisingEvent > 0;
        public void Block()
        {
            _blocked = true;
            _exceptBlocking = null;
        }
        public void BlockExcept(List<GameEventType> except)
        {
            _blocked = true;
            // The list is kept by reference and checked each time an event is raised, not copied
            // here.
            _exceptBlocking = except;
        }
        public void Unblock()
        {
            _blocked = false;
            // Replays through the private Rise(GameEvent), so replayed events skip the block check
            // and keep their original parameter and sender.
            for (int i = 0; i < _blockedEvents.Count; i++)
                Rise(_blockedEvents[i]);
            _blockedEvents.Clear();
            _exceptBlocking = null;
        }
        
        public void AddDelegate(GameEventType eventType, GameEventDelegate eventDelegate)
        {
            if (eventDelegate == null) return;
            if (!IsRisingEvent)
                _delegates[(int)eventType].Add(eventDelegate);
            else
            {
                // Cancels a pending removal so the later add wins. For example, a handler that
                // removes and then re-adds itself during a raise stays registered.
                _delegatesToRemove.RemoveAll(r => r.eventDelegate == eventDelegate && (r.type == null || r.type == eventType));
                if (!_delegatesToAdd.TryGetValue(eventType, out var hash))
                {
                    hash = new HashSet<GameEventDelegate>();
                    _delegatesToAdd[eventType] = hash;
                }
                hash.Add(eventDelegate);
            }
        }
        /// <summary>
        /// Returns false when the removal is only queued and true when it is applied immediately.
        /// </summary>
        public bool RemoveDelegate(GameEventType eventType, GameEventDelegate eventDelegate)
        {
            if (IsRisingEvent)
            {
                if (_delegatesToAdd.TryGetValue(eventType, out var hash))
                    hash.Remove(eventDelegate);
                _delegatesToRemove.Add((eventType, eventDelegate));
                return false;
            }
            _delegates[(int)eventType].Remove(eventDelegate);
            return true;
        }
        public bool RemoveDelegate(GameEventDelegate eventDelegate)
        {
            if (eventDelegate == null) return false;
            if (IsRisingEvent)
            {
                foreach (var pair in _delegatesToAdd)
                {
                    var hash = pair.Value;
                    hash.Remove(eventDelegate);
                }
                _delegatesToRemove.Add((null, eventDelegate));
                return false;
            }
            
            for (int i = 0; i < _delegates.Length; i++)
                _delegates[i].Remove(eventDelegate);
            return true;
        }
        public bool RemoveAllDelegates()
        {
            // Nothing is queued here, so calling this during a raise has no effect and returns
            // false.
            if (IsRisingEvent) return false;
            for (int i = 0; i < _delegates.Length; i++)
                _delegates[i].Clear();
            return true;
        }

        public void Rise(GameEventType type)
        {
            Rise(type, null);
        }
        public void Rise(GameEventType type, object parameter)
        {
            Rise(type, parameter, null);
        }
        void Rise(GameEvent gameEvent)
        {
            // Events are dropped while the app is closing, and the counter is left untouched.
            if (gameEvent == null || GameMaster.IsAppClosing()) return;
            _isRisingEvent++;
            // Clears the marker so RiseNextFrameUnique can schedule this type again. A blocked
            // event keeps its marker until Unblock replays it.
            _scheduledEvents.Remove(gameEvent.Type);
            
            if (UnityEngine.Application.isEditor)
            {
                string param = gameEvent.Parameter?.ToString();
                // Non-empty collections are logged as their items, for example [1,2,3]; empty ones
                // fall back to their ToString text.
                if (gameEvent.Parameter is ICollection c)
                {
                    if (c.Count > 0)
                    {
                        System.Text.StringBuilder sb = new("[");
                        foreach (var o in c)
                        {
                            sb.AppendFormat("{0},", o);
                        }
                        param = sb.ToString().TrimEnd(',') + "]";
                    }
                }
                GLog.Info($"rising event: {gameEvent.Type} \nparam: {param ?? "<empty>"}");
            }
            
            try
            {
                foreach (var handler in _delegates[(int)gameEvent.Type].Each())
                {
                    if (handler != null)
                        handler(gameEvent);
                }
            }
            finally
            {
                // Runs even if a handler throws, so the counter is restored and the queued changes
                // still get a chance to apply.
                _isRisingEvent--;

                AddWaitingDelegates();
                RemoveWaitingDelegates();
            }
        }
        public void Rise(GameEventType type, object parameter, object sender)
        {
            GameEvent gameEvent = new GameEvent(type, parameter, sender);
            // With no exception list every event is held; otherwise only the listed types pass
            // through immediately.
            if (_blocked && (_exceptBlocking == null || !_exceptBlocking.Contains(type)))
            {
                _blockedEvents.Add(gameEvent);
                return;
            }
            Rise(gameEvent);
        }

        public void RiseNextFrame(GameEventType type)
        {
            RiseNextFrame(type, null);
        }
        public void RiseNextFrame(GameEventType type, object parameter)
        {
            RiseNextFrame(type, parameter, null);
        }

        public void RiseNextFrameUnique(GameEventType type)
        {
            // HashSet.Add returns false if the type is already waiting, so repeated calls before
            // the raise collapse into one.
            if (_scheduledEvents.Add(type))
            {
                RiseNextFrame(type);
            }
        }
        public void RiseNextFrame(GameEventType type, object parameter, object sender)
        {
            // Blocking is checked when the deferred Rise actually runs, not when it is scheduled.
            Dispatcher.InvokeAsync(() =>
            {
                CoroutineInvoker.RunNextFrame(() => Rise(type, parameter, sender));
            });
        }

        /// <summary>
        /// Only event types with at least one handler appear in the result.
        /// </summary>
        public Dictionary<GameEventType, int> DelegatesCount()
        {
            Dictionary<GameEventType, int> counter = new Dictionary<GameEventType, int>();
            for (int i = 0; i < _delegates.Length; i++)
            {
                int count = _delegates[i].Count;
                if (count <= 0) continue;
                counter[(GameEventType)i] = count;
            }
            return counter;
        }
        
        private bool _blocked;
        private int _isRisingEvent;
        private readonly List<GameEvent> _blockedEvents = new List<GameEvent>();
        private readonly HashSet<GameEventType> _scheduledEvents = new();

    }

    public class SelectedEnemiesParam : GameEventParam
    {
        public HashSet<int> EnemyIDs;
        public override string ToString()
        {
            return $"{GetType()}: {EnemyIDs.ToStringFull()}";
        }
    }

    public class SkillActivatedParam
    {
        public GearItem.EquipSlot ActivatedSkillSlot;
        public int PetDotsCount;

        public override string ToString()
        {
            return Tornelia.Stone.Utils.JsonHelper.Serialize(this, true);
        }
    }
}

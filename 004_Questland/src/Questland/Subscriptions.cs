/*
 * Keeps two lazily built dictionaries keyed by SubscriptionType: static subscription definitions
 * and the hero's subscription states. Each is filled from the children of its data path on first
 * request. The constructor registers data policies: an update to the static path drops the
 * definition cache, while an update, creation or invalidation of the hero path drops the state
 * cache and raises a state-updated event on the next frame. The next query after a drop rebuilds
 * from current data.
 */
using System.Collections.Generic;

namespace Questland
{
    public class Subscriptions
    {
        private const string STATIC_SUBSCRIPTIONS_PATH  = "static_ars";
        private const string DYNAMIC_SUBSCRIPTIONS_PATH = "ars";

        private readonly DataEntity.InterEntity _staticInterEntity;
        private readonly DataEntity.InterEntity _dynamicInterEntity;

        /// <summary>
        /// Null means the dictionary is not built yet or was dropped by a policy.
        /// </summary>
        private Dictionary<SubscriptionType, Subscription>      _subscriptions;
        private Dictionary<SubscriptionType, SubscriptionState> _states;

        /// <summary>
        /// Requires IDataRoot to be resolvable through Di at construction, because the
        /// cache-dropping policies are registered here.
        /// </summary>
        public Subscriptions()
        {
            var root = Di.Resolve<IDataRoot>();

            root.Policies.Add(DataRoot.CreatePolicyPath(STATIC_SUBSCRIPTIONS_PATH), new DataEntity.Policy(new DataEntity.Policy.ExecuteOnUpdate(ClearCache)));
            root.Policies.Add(DataRoot.CreatePolicyPath("hero", DYNAMIC_SUBSCRIPTIONS_PATH), new DataEntity.Policy(new DataEntity.Policy.ExecuteOnUpdate(ClearStates),
                new DataEntity.Policy.ExecuteOnCreate(ClearStates),
                new DataEntity.Policy.ExecuteOnInvalidate(ClearStates)));

            _staticInterEntity = new DataEntity.InterEntity(false, "data", STATIC_SUBSCRIPTIONS_PATH);
            _dynamicInterEntity = new DataEntity.InterEntity(false, "data", "hero", DYNAMIC_SUBSCRIPTIONS_PATH);
        }

        private void ClearStates()
        {
            _states = null;
            GameMaster.Events.RiseNextFrame(GameEventType.SubscriptionsStateUpdated);
        }
        
        private void ClearCache()
        {
            _subscriptions = null;
        }

        /// <summary>
        /// Children whose ids map to the same type overwrite each other, so the last one read wins,
        /// and every out-of-range id lands under Unknown.
        /// </summary>
        private Dictionary<SubscriptionType, Subscription> GetSubscriptionDict()
        {
            if (_subscriptions != null)
            {
                return _subscriptions;
            }

            _subscriptions = new Dictionary<SubscriptionType, Subscription>();
            _staticInterEntity.GetMyChildren(entity =>
            {
                var sub = new Subscription(entity);
                _subscriptions[sub.SubscriptionType] = sub;
                return 0;
            });

            return _subscriptions;
        }

        /// <summary>
        /// Uses the same building rule as the definitions: a later child with the same type
        /// replaces an earlier one.
        /// </summary>
        private Dictionary<SubscriptionType, SubscriptionState> GetSubscriptionStatesDict()
        {
            if (_states != null)
            {
                return _states;
            }

            _states = new Dictionary<SubscriptionType, SubscriptionState>();
            _dynamicInterEntity.GetMyChildren(entity =>
            {
                var state = new SubscriptionState(entity);
                _states[state.SubscriptionType] = state;
                return 0;
            });

            return _states;
        }

        /// <summary>
        /// Returns a new list of the values, so changing it leaves the cache intact; the order
        /// follows the dictionary.
        /// </summary>
        public List<Subscription> GetSubscriptions()
        {
            var dict = GetSubscriptionDict();
            return dict == null ? null : new List<Subscription>(dict.Values);
        }

        public List<SubscriptionState> GetSubscriptionStates()
        {
            var dict = GetSubscriptionStatesDict();
            return dict == null ? null : new List<SubscriptionState>(dict.Values);
        }

        /// <summary>
        /// Returns null when the hero has no state entry of this type.
        /// </summary>
        public SubscriptionState GetStateByType(SubscriptionType type)
        {
            var dict = GetSubscriptionStatesDict();
            if (dict == null)
            {
                return null;
            }

            SubscriptionState subById;
            dict.TryGetValue(type, out subById);

            return subById;
        }

        public Subscription GetSubByType(SubscriptionType type)
        {
            var dict = GetSubscriptionDict();
            if (dict == null)
            {
                return null;
            }

            Subscription subById;
            dict.TryGetValue(type, out subById);

            return subById;
        }

        /// <summary>
        /// Returns false when there is no state for the type; otherwise returns whether its time
        /// has not yet run out.
        /// </summary>
        public bool IsSubscriptionActive(SubscriptionType type)
        {
            var state = GetStateByType(type);
            if (state == null)
            {
                return false;
            }

            return state.IsActive();
        }
    }
}

/*
 * Switches a list of objects on and off by game event. Awake collects the event types of every
 * entry that has both an object and an event list, and subscribes to all of them. An incoming
 * event of one of those types activates each entry that lists it and deactivates the others, while
 * OnEnable activates only the entry at DefaultObjectIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class ActivateOnEvent : ExtendedMonoBehaviour
    {
        public int DefaultObjectIndex;
        public List<ObjectToEvents> List = new List<ObjectToEvents>();
        private List<GameEventType> _allEvents = new List<GameEventType>();

        [Serializable]
        public class ObjectToEvents
        {
            public GameObject GameObject;
            public List<GameEventType> Events;
        }

        protected override void Awake()
        {
            for (var i = 0; i < List.Count; i++)
            {
                if (List[i].GameObject == null || List[i].Events == null)
                    continue;

                _allEvents.AddRange(List[i].Events);
            }

            ListenToEvents(_allEvents.ToArray());

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (!_allEvents.Contains(gameEvent.Type))
                return;

            Activate(gameEvent);

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            Activate();

            base.OnEnable();
        }

        private void Activate(GameEvent gameEvent = null)
        {
            for (var i = 0; i < List.Count; i++)
            {
                if (List[i].GameObject == null || List[i].Events == null)
                    continue;

                // With no event, only the default index is on: for example, DefaultObjectIndex 1
                // shows entry 1 and hides entries 0 and 2.
                var active = gameEvent == null
                    ? i == DefaultObjectIndex
                    : List[i].Events.Contains(gameEvent.Type);

                List[i].GameObject.SetActive(active);
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// A script that hears the game's events. A subclass names the events it wants with
	/// ListenToEvents before calling base.Awake, which registers it with the events manager; each event
	/// then reaches OnGameEvent. A script listening to LocalizationChanged gets UpdateLocalization when
	/// it is enabled and whenever the language changes. The delegates are removed when the object is
	/// destroyed (or by RemoveEventsDelegate).
	/// </summary>
	public class ExtendedMonoBehaviour : MonoBehaviour
	{
		private readonly List<GameEventType> _listenedEvents = new List<GameEventType>();
		private GameEventsManager _registeredWith;
		private GameEventsManager.GameEventDelegate _eventDelegate;

		protected void ListenToEvents(params GameEventType[] eventTypes)
		{
			if (eventTypes == null)
				return;

			for (int i = 0; i < eventTypes.Length; i++)
			{
				if (_listenedEvents.Contains(eventTypes[i]))
					continue;

				_listenedEvents.Add(eventTypes[i]);

				// Events named after Awake are registered at once.
				if (_registeredWith != null)
					_registeredWith.AddDelegate(eventTypes[i], _eventDelegate);
			}
		}

		protected virtual void Awake()
		{
			RegisterEventsDelegate();
		}

		protected virtual void OnEnable()
		{
			if (_listenedEvents.Contains(GameEventType.LocalizationChanged))
				UpdateLocalization();
		}

		protected virtual void OnDisable()
		{
		}

		private void OnDestroy()
		{
			RemoveEventsDelegate();
		}

		protected virtual void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent != null && gameEvent.Type == GameEventType.LocalizationChanged)
				UpdateLocalization();
		}

		protected virtual void UpdateLocalization()
		{
		}

		protected void RemoveEventsDelegate()
		{
			if (_registeredWith == null)
				return;

			_registeredWith.RemoveDelegate(_eventDelegate);
			_registeredWith = null;
		}

		private void RegisterEventsDelegate()
		{
			if (_registeredWith != null || _listenedEvents.Count == 0)
				return;

			if (_eventDelegate == null)
				_eventDelegate = HandleGameEvent;

			_registeredWith = GameMaster.Events;
			if (_registeredWith == null)
				return;

			for (int i = 0; i < _listenedEvents.Count; i++)
				_registeredWith.AddDelegate(_listenedEvents[i], _eventDelegate);
		}

		private void HandleGameEvent(GameEvent gameEvent)
		{
			// A destroyed script takes no more events.
			if (this == null)
			{
				RemoveEventsDelegate();
				return;
			}

			OnGameEvent(gameEvent);
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The base of the game's scripts. A script names the game events it wants with ListenToEvents
	/// (in its Awake, before base.Awake); it gets them in OnGameEvent while it is enabled. A change of
	/// language calls UpdateLocalization, as does every enabling. CustomAwake, CustomOnEnable and
	/// CustomOnDisable run at the end of Awake, OnEnable and OnDisable.
	/// </summary>
	public class ExtendedMonoBehaviour : MonoBehaviour
	{
		private readonly HashSet<GameEventType> _listenedEvents = new HashSet<GameEventType>();
		private bool _subscribed;

		protected void ListenToEvents(params GameEventType[] eventTypes)
		{
			if (eventTypes == null)
			{
				return;
			}
			for (var i = 0; i < eventTypes.Length; i++)
			{
				if (_listenedEvents.Add(eventTypes[i]) && _subscribed)
				{
					GameMaster.Events.AddDelegate(eventTypes[i], HandleGameEvent);
				}
			}
		}

		/// <summary>True once this script or its object has been destroyed.</summary>
		protected bool Destroyed()
		{
			return Tornelia.Stone.Extensions.UnityObjectExtensions.Destroyed(this);
		}

		/// <summary>True for a missing or destroyed component.</summary>
		protected static bool Destroyed(Component component)
		{
			return Tornelia.Stone.Extensions.UnityObjectExtensions.Destroyed(component);
		}

		protected virtual void Awake()
		{
			_listenedEvents.Add(GameEventType.LocalizationChanged);
			CustomAwake();
		}

		protected virtual void OnEnable()
		{
			Subscribe();
			UpdateLocalization();
			CustomOnEnable();
		}

		protected virtual void OnDisable()
		{
			Unsubscribe();
			CustomOnDisable();
		}

		protected virtual void CustomAwake()
		{
		}

		protected virtual void CustomOnEnable()
		{
		}

		protected virtual void CustomOnDisable()
		{
		}

		/// <summary>Sets the script's texts in the current language.</summary>
		protected virtual void UpdateLocalization()
		{
		}

		protected virtual void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent != null && gameEvent.Type == GameEventType.LocalizationChanged)
			{
				UpdateLocalization();
			}
		}

		/// <summary>Stops the game events reaching this script (used when it is destroyed).</summary>
		protected void RemoveEventsDelegate()
		{
			Unsubscribe();
		}

		private void HandleGameEvent(GameEvent gameEvent)
		{
			OnGameEvent(gameEvent);
		}

		private void Subscribe()
		{
			if (_subscribed || !GameMaster.IsInstanceCreated())
			{
				return;
			}
			_subscribed = true;
			foreach (var eventType in _listenedEvents)
			{
				GameMaster.Events.AddDelegate(eventType, HandleGameEvent);
			}
		}

		private void Unsubscribe()
		{
			if (!_subscribed)
			{
				return;
			}
			_subscribed = false;
			if (GameMaster.IsInstanceCreated())
			{
				GameMaster.Events.RemoveDelegate(HandleGameEvent);
			}
		}
	}
}

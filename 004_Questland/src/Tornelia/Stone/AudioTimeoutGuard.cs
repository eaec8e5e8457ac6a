/*
 * Stops the AudioSource on its GameObject and removes itself when the countdown set through Set
 * runs out, the screen changes or a popup closes. Update subtracts each frame's delta time from
 * the countdown. Destroy(this) removes only this component, not the GameObject.
 */
using UnityEngine;
using Tornelia.Stone.Extensions;
using Questland;

namespace Tornelia.Stone
{
	public class AudioTimeOutGuard : ExtendedMonoBehaviour
	{
		AudioSource _source;
		public double _timeOut;
	

		protected override void Awake()
		{
			ListenToEvents(GameEventType.ScreenChanged, GameEventType.PopupClosed);
			_source = gameObject.GetComponent<AudioSource>();
			
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ScreenChanged:
				case GameEventType.PopupClosed:
					OnEnd();
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		void Update ()
		{
			_timeOut -= Time.deltaTime;

			if (_timeOut <= 0)
			{
				OnEnd();
			}
		}

		void OnEnd()
		{
			if (_source != null || !_source.Destroyed())
			{
				_source.Stop();
			}
			Destroy(this);
		}

		public void Set(float time)
		{
			_timeOut = time;
		}
	}
}

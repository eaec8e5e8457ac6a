/*
 * Sets the ItemBought trigger on the assigned animator whenever an ItemShopNpcActionTrigger game
 * event arrives. The subscription is made in Awake, and every event is then passed on to the base
 * handler.
 */
using UnityEngine;

namespace Questland
{
	public class ShopNpcBehaviour : ExtendedMonoBehaviour
	{
		private const string TriggerName = "ItemBought";

		[SerializeField]
		private Animator _animator = null;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.ItemShopNpcActionTrigger);

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ItemShopNpcActionTrigger:
					SetTrigger();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		private void SetTrigger()
		{
			_animator.SetTrigger(TriggerName);
		}
	}

}

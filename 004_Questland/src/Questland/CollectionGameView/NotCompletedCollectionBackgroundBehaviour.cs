/*
 * Shows _gameObject whenever the chosen collection type holds at least one item. On the
 * HeroProfile screen the count comes from the viewed hero's profile items, using the id carried by
 * a SetupCollectionBackground event. On the MainHero screen it comes from the main hero's gear and
 * is rechecked on HeroInventoryChanged. Each setup method does nothing while the other screen is
 * current.
 */
namespace Questland.CollectionGameView
{
	using UnityEngine;

	public class NotCompletedCollectionBackgroundBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private CollectionsType _collectionType;
		[SerializeField]
		private GameObject _gameObject;

		protected override void Awake()
		{
			this.ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.SetupCollectionBackground);
			this.SetupStateForHeroProfilePanel(-1);
			this.SetupStateForMainHeroPanel();
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
					this.SetupStateForMainHeroPanel();
					break;
				case GameEventType.SetupCollectionBackground:
					// Events whose parameter is not a long are ignored.
					if (gameEvent.Parameter is long)
					{
						this.SetupStateForHeroProfilePanel((long)gameEvent.Parameter);
					}
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		private void SetupStateForHeroProfilePanel(long heroId)
		{
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.HeroProfile)
			{
				return;
			}
			var isActive = false;
			var inventoryOfHero = GameMaster.World.HeroProfileItems.GetCollection(heroId, _collectionType);
			if (inventoryOfHero != null)
			{
				// Any count from 1 up shows the object, so a full collection of nine also passes;
				// zero or a null collection hides it.
				isActive = inventoryOfHero.Count > 0;
			}
			_gameObject.SetActive(isActive);
		}

		private void SetupStateForMainHeroPanel()
		{
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.MainHero)
			{
				return;
			}
			bool isActive = false;
			var inventoryOfHero = GameMaster.Hero.Gear.GetCollection(_collectionType);
			isActive = inventoryOfHero.Count > 0;

			_gameObject.SetActive(isActive);
		}
	}
}

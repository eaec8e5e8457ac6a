/*
 * Shows or hides _gameObject depending on whether one collection type holds at least nine items.
 * On the MainHero screen the count comes from the main hero's gear. On the HeroProfile screen it
 * comes from a viewed hero's profile items. Each setup method returns at once while the other
 * screen is current. Awake runs both once, and after that the HeroInventoryChanged and
 * SetupCollectionBackground events rerun the matching method.
 */
namespace Questland.CollectionGameView
{
	using UnityEngine;

	public class CompletedCollectionBackgroundBehaviour : ExtendedMonoBehaviour
	{
		private const int MAX_ITEMS_IN_ONE_COLLECTION = 9;

		[SerializeField]
		private CollectionsType _collectionType;
		[SerializeField]
		private GameObject _gameObject;

		protected override void Awake()
		{
			this.ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.SetupCollectionBackground);
			this.SetupStateForMainHeroPanel();
			// At Awake no hero id has arrived yet, so -1 is passed to the profile lookup.
			this.SetupStateForHeroProfilePanel(-1);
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
				// Only a long parameter is read as the hero id; any other payload leaves the
				// object's state unchanged.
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
				// A count of 9 or more counts as complete, so 9 shows the object and 8 hides it; a
				// null collection also hides it.
				isActive = inventoryOfHero.Count >= MAX_ITEMS_IN_ONE_COLLECTION;
			}
			_gameObject.SetActive(isActive);
		}

		private void SetupStateForMainHeroPanel()
		{
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.MainHero)
			{
				return;
			}
			
			var inventoryOfHero = GameMaster.Hero.Gear.GetCollection(_collectionType);
			var isActive = inventoryOfHero.Count >= MAX_ITEMS_IN_ONE_COLLECTION;

			_gameObject.SetActive(isActive);
		}
	}
}

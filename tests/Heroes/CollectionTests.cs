using System.Linq;
using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The collection panel's bonuses, the slots' unlock rules and the wearable sets' progress.</summary>
	public class CollectionTests
	{
		[Fact]
		public void TheFirstCollectionShowsItsSlotBonusAndTheSetsWorn()
		{
			using (HeroWorld.Start())
			{
				var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero).GetComponentInChildren<QLCollectionsPanelBehaviour>().gameObject;

				// The ring in slot 1 (a magic slot upgraded 20 %): 20 % of its magic 30.
				Assert.Equal("+6", HeroWorld.Text(panel, "_magicValue"));
				Assert.Equal("--", HeroWorld.Text(panel, "_damageValue"));
				Assert.Equal("150", HeroWorld.Text(panel, "_currencyLabel"));
				Assert.True(panel.transform.Find("_normalModeObject").gameObject.activeSelf);
				Assert.False(panel.transform.Find("_lvlToLow").gameObject.activeSelf);
				HeroWorld.LeaveScreen();
			}
		}

		[Fact]
		public void SlotsUnlockInOrderOnceTheLevelAndScrollsAllow()
		{
			using (HeroWorld.Start())
			{
				var stats = GameMaster.Hero.Stats;
				Assert.Equal(1, stats.GetCollectionUnlockedSlots(CollectionsType.Collection1));
				// Slot 2: level 3 + 5 reached, 150 scrolls for a cost of 100.
				Assert.True(stats.CollectionSlotCanBeUnlocked(CollectionsType.Collection1, 2));
				// Slot 3 before slot 2: no.
				Assert.False(stats.CollectionSlotCanBeUnlocked(CollectionsType.Collection1, 3));
				// The second collection opens at level 30; the hero is 12.
				Assert.False(stats.CollectionSlotCanBeUnlocked(CollectionsType.Collection2, 1));
			}
		}

		[Fact]
		public void ASetBonusCountsOnlyWhenItsPartnerIsWorn()
		{
			using (HeroWorld.Start())
			{
				var vest = GameMaster.World.Items.GetItem(9002);
				var blade = GameMaster.World.Items.GetItem(9003);
				Assert.Equal("Ember Set", GameMaster.World.WearableSets.GetSetName(blade.WearableSetID));

				// The vest's bonus needs the helm, which is worn; the blade's needs the Ember Guard, which is not.
				Assert.Equal(new[] { true }, GameMaster.Hero.Gear.AreItemsInAnySlot(vest.GetCombinedEffects()));
				Assert.Equal(new[] { false }, GameMaster.Hero.Gear.AreItemsInAnySlot(blade.GetCombinedEffects()));
				Assert.Equal(1, vest.GetActiveCombinedEffectsCount());
				Assert.Equal(0, blade.GetActiveCombinedEffectsCount());

				// A bonus naming no item (an empty template) counts as not worn, and the bonuses after it keep their places.
				var empty = Tornelia.Stone.Network.DataObject<ItemTemplateData.CombinedEffectData>.Create<CombinedEffect>(
					new ItemTemplateData.CombinedEffectData { Name = "Spare", RequiredItemTemplates = { 0 } });
				Assert.Equal(new[] { false, true }, GameMaster.Hero.Gear.AreItemsInAnySlot(new System.Collections.Generic.List<CombinedEffect> { empty, vest.GetCombinedEffects()[0] }));
			}
		}
	}
}

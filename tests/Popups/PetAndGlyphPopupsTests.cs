using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class PetAndGlyphPopupsTests
    {
        // The pet's popup, opened by tapping the pet, lists its three skills and opens the skill
        // upgrade popup with the pet: its skill cap is the first evolve level's (5).
        [Fact]
        public void ThePetPopupsUpgradeButtonShowsThePetsSkillCap()
        {
            using (PopupsWorld.Start())
            {
                var pet = GameMaster.World.Items.GetItem(9008);
                pet.ShowPopup();
                var petPopup = PopupsWorld.Shown<QLPetPopupBehaviour>(PopupType.Pet);
                Assert.Equal(new[] { "Ember Bite", "Fox Dash", "Ash Cloud" },
                    petPopup.GetComponentsInChildren<QLPetSkillSlotBehaviour>().Select(s => PopupsWorld.Text(s, "_txtSkillName")));

                petPopup.OnClickUpgradeButton();

                var upgrade = PopupsWorld.Shown<UUIUpgradePetSkillPopupBehaviour>(PopupType.PetSkillUpgrade);
                Assert.NotNull(upgrade);
                Assert.Same(pet, PopupsWorld.Get<GearItem>(upgrade, "_pet"));
                Assert.Equal("MAX 5", PopupsWorld.Text(upgrade, "_maxSkillLevel"));
            }
        }

        // The first tutorial shows the talent it hands out in the pets' hold popup, which stays
        // open without a finger on it.
        [Fact]
        public void TheFirstTutorialShowsTheEquippedTalentsSkills()
        {
            using (PopupsWorld.Start())
            {
                var talent = GameMaster.World.Items.GetItem(9008);
                var tutorial = new TutorialInitialCataclysm();
                typeof(TutorialInitialCataclysm).GetMethod("OnGetEquippedTalent", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tutorial, new object[] { new GameEvent(GameEventType.TutorialCustomEvent, talent, null) });

                var hold = PopupsWorld.Shown<QLPetSkillsPopupBehaviour>(PopupType.TalentSkillsHoldPopup);
                Assert.NotNull(hold);
                for (var i = 0; i < 3; i++)
                    EngineLoop.RunFrame();
                Assert.True(PopupManager.Instance.IsPopupVisible(PopupType.TalentSkillsHoldPopup));
                var config = PopupsWorld.Get<QLPetSkillsPopupBehaviour.Config>(hold, "_config");
                Assert.Same(talent, config.Pet);
                Assert.False(config.CloseOnUpdate);
            }
        }

        // The worn helm's details, opened from the hero screen, show its docked orb in an orb slot,
        // whose upgrade button opens the glyph upgrade popup on that orb.
        [Fact]
        public void AnOrbSlotsUpgradeButtonShowsTheOrbInTheUpgradePopup()
        {
            using (PopupsWorld.Start())
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.MainHero);
                QLHeroPanelBehaviour hero = null;
                GameSession.WaitFor("the hero screen", () => (hero = UnityEngine.Object.FindObjectOfType<QLHeroPanelBehaviour>()) != null && !GameMaster.Switcher.DuringTransition());
                hero.EquippedSlotSelected(GearItem.EquipSlot.Head);
                var details = PopupsWorld.Shown<QLItemDetailsPopupBehaviour>(PopupType.ItemComaprison);
                var slot = details.GetComponentsInChildren<QLOrbSlotBehaviour>().First(s => s.Orb != null && s.Orb.ID == 9020);

                slot.OnClickUpgradeButton();

                var upgrade = PopupsWorld.Shown<QLGlyphUpgradePopupBehaviour>(PopupType.GlyphTransmutation);
                Assert.NotNull(upgrade);
                Assert.Equal("Ember Orb", PopupsWorld.Text(upgrade, "_glyphName"));
                Assert.EndsWith(" 3", PopupsWorld.Text(upgrade, "_glyphLevel"));
                Assert.Equal(9020L, PopupsWorld.Get<long>(upgrade, "_orbId"));
            }
        }

        // The pet loadouts' popup: a loadout picked in it and left by the exit button goes back to
        // the one in use, and the popup closes.
        [Fact]
        public void ThePetLoadoutsPopupsExitPutsBackTheLoadoutAndCloses()
        {
            using (PopupsWorld.Start())
            {
                GameMaster.Hero.CurrentPetConfig = 1;
                PopupManager.Instance.ShowPopup(PopupType.PetConfigSelection, null);
                var popup = PopupsWorld.Shown<SelectPetConfigPopupBehaviour>(PopupType.PetConfigSelection);
                // the second loadout picked, as its slot in the popup does
                GameMaster.Hero.CurrentPetConfig = 2;

                popup.OnClickExitButton();

                Assert.Equal(1, GameMaster.Hero.CurrentPetConfig);
                GameSession.WaitFor("the popup to close", () => !PopupManager.Instance.IsPopupVisible(PopupType.PetConfigSelection));
            }
        }
    }
}

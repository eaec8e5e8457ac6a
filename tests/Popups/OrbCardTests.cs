using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Popups.Tests
{
    public class OrbCardTests
    {
        // The player's tap on a card's button: the press and release of the button its loader spawned.
        internal static void Tap(Component card, string button)
        {
            var spawned = PopupsWorld.Get<QLButtonLoader>(card, button).GetComponentInChildren<QLButton>();
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(spawned.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(spawned.gameObject, data, ExecuteEvents.pointerUpHandler);
        }

        private static QLOrbPopupBehaviour Card()
        {
            var popup = PopupsWorld.Shown<QLOrbDetailsBehaviour>(PopupType.Glyph);
            return popup.GetComponentsInChildren<QLOrbPopupBehaviour>().First();
        }

        private static void Close(PopupType type)
        {
            PopupManager.Instance.HidePopup(type);
            GameSession.WaitFor("the popup " + type + " to close", () => !PopupManager.Instance.IsPopupVisible(type));
        }

        // The Ember Orb docked in the worn helm, tapped on the helm's details, shows its card: its
        // name and its attack at level 3 (30 + 2 * 3), and the helm it favours as its active bonus.
        // Its upgrade opens the orb upgrade, its change the orb swap (whose closing closes the card),
        // and its unequip sends the undocking. The Vital Orb tapped in the item shop shows its card
        // with only its buy button, which buys it from the shop's first slot.
        [Fact]
        public void AnOrbsCardUpgradesChangesAndUnequipsTheDockedOrb_AndBuysTheShopsOrb()
        {
            using (var session = PopupsWorld.Start())
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.MainHero);
                QLHeroPanelBehaviour hero = null;
                GameSession.WaitFor("the hero screen", () => (hero = Object.FindObjectOfType<QLHeroPanelBehaviour>()) != null && !GameMaster.Switcher.DuringTransition());
                hero.EquippedSlotSelected(GearItem.EquipSlot.Head);
                var details = PopupsWorld.Shown<QLItemDetailsPopupBehaviour>(PopupType.ItemComaprison);
                var slot = details.GetComponentsInChildren<QLOrbSlotBehaviour>().First(s => s.Orb != null && s.Orb.ID == 9020);
                var errors = new System.Collections.Generic.List<string>();
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
                Application.logMessageReceived += log;

                slot.OnClick();
                var card = Card();
                Assert.Equal("EMBER ORB", PopupsWorld.Text(card, "_name"));
                Assert.Contains(" 36 ", PopupsWorld.Text(card, "_stat"));
                Assert.True(PopupsWorld.Get<Transform>(card, "_equippedBonusContainer").gameObject.activeSelf);
                Tap(card, "_upgradeButton");
                Assert.Equal(9020L, PopupsWorld.Get<long>(PopupsWorld.Shown<QLGlyphUpgradePopupBehaviour>(PopupType.GlyphUpgrade), "_orbId"));
                Close(PopupType.GlyphUpgrade);
                Tap(card, "_changeButton");
                Assert.NotNull(PopupsWorld.Shown<QLOrbSwapPopupBehaviour>(PopupType.GlyphSwap));
                Close(PopupType.GlyphSwap);
                Assert.False(PopupManager.Instance.IsPopupVisible(PopupType.Glyph));
                slot.OnClick();
                Tap(Card(), "_unequipButton");
                GameSession.WaitFor("the orb's card to close", () => !PopupManager.Instance.IsPopupVisible(PopupType.Glyph));
                Assert.Equal("9020", session.Server.Requests.Single(r => r.Path == "item/undockglyph/").Fields["glyphID"]);
                Assert.False(GameMaster.World.Items.GetItem(9020).IsDocked);
                Close(PopupType.ItemComaprison);

                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ItemShop);
                QLItemShopPanelBehaviour shop = null;
                GameSession.WaitFor("the item shop", () => (shop = Object.FindObjectOfType<QLItemShopPanelBehaviour>()) != null && !GameMaster.Switcher.DuringTransition());
                shop.SelectShopItem(1);
                card = Card();
                Assert.Equal("VITAL ORB", PopupsWorld.Text(card, "_name"));
                Assert.False(PopupsWorld.Get<QLButtonLoader>(card, "_upgradeButton").gameObject.activeSelf);
                Tap(card, "_buyButton");
                GameSession.WaitFor("the shops/buy/ request", () => session.Server.Requests.Any(r => r.Path == "shops/buy/"));
                Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "shops/buy/").Fields["slot"]);
                Assert.False(PopupManager.Instance.IsPopupVisible(PopupType.Glyph));
                Application.logMessageReceived -= log;
                // Apart from the missing localization file, the game logged no error.
                Assert.Empty(errors.Where(e => !e.Contains("localization file")));
            }
        }
    }
}

/*
 * Opening the league screen, after the stored last PvP recalculation day has been deleted, must
 * bring up the league promotion popup with no exception logged. The checks are that only the cup
 * at index 2 is active, the up arrow is shown, and the overlay takes the colour at that same index
 * from the popup's colour list.
 */
using System.Linq;
using Network.Tests;
using Questland;
using Questland.LeaguePopups;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class LeaguePromotionTests
    {
        // The league screen, on a promotion from league 4 to 3 it hasn't shown yet, opens the
        // promotion popup: the new league's cup alone, the up arrow and the overlay in the league's colour.
        [Fact]
        public void TheLeagueScreenShowsThePromotionWithTheNewLeaguesCup()
        {
            using (PopupsWorld.Start())
            {
                var thrown = new System.Collections.Generic.List<string>();
                // Only messages of type Exception are collected. The callback is unhooked as soon
                // as the popup is found, so the checks only cover the screen's opening.
                Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
                Application.logMessageReceived += log;
                // The setting is removed before the screen is shown, so the screen reads it as
                // absent.
                GameplaySettings.LastPvpRecalculationDay.Delete();
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.League);

                var popup = PopupsWorld.Shown<QLLeaguePromotionPopupBehaviour>(PopupType.PvpLeaguePromotionInfoPopup);
                Application.logMessageReceived -= log;
                Assert.Empty(thrown);
                Assert.NotNull(popup);
                // PopupsWorld.Get reads the popup's own fields by their names.
                var cups = PopupsWorld.Get<System.Collections.Generic.List<GameObject>>(popup, "_cupIcons");
                // The set of active cup indices must be exactly {2}.
                Assert.Equal(new[] { 2 }, Enumerable.Range(0, cups.Count).Where(i => cups[i].activeSelf));
                Assert.True(PopupsWorld.Get<GameObject>(popup, "_upArrow").activeSelf);
                var overlay = PopupsWorld.Get<UnityEngine.UI.Image>(popup, "_overlay");
                Assert.True(overlay.gameObject.activeInHierarchy);
                Assert.Equal(PopupsWorld.Get<System.Collections.Generic.List<Color>>(popup, "_cupOverlayColors")[2], overlay.color);
            }
        }
    }
}

/*
 * OpenVipBenefits shows the premium items screen, waits for its gem shop panel to settle, taps the
 * VIP benefits button, and returns the first active perks popup. The first test reads each level
 * page's active perk texts and each pagination label from the default data. The second test
 * rewrites the client/init answer to 55 levels with one perk, then checks that tapping the last
 * pagination button snaps level 55's page into the view without logging an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class VipBenefitsTests
    {
        // The gem shop's VIP benefits button, tapped: the perks popup it opens.
        private static PerksPopupBehaviour OpenVipBenefits()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.PremiumItemsShop);
            GemShopPanel shop = null;
            // The shop is assigned inside the predicate, so it holds the found panel when the wait
            // ends. Waiting for the transition to end keeps the tap off a panel that is still
            // moving.
            GameSession.WaitFor("the gem shop", () => (shop = UnityEngine.Object.FindObjectOfType<GemShopPanel>()) != null && !GameMaster.Switcher.DuringTransition());
            OrbCardTests.Tap(shop, "_buttonVipBenefits");
            PerksPopupBehaviour popup = null;
            // Only a popup whose GameObject is active in the hierarchy counts.
            GameSession.WaitFor("the VIP benefits", () => (popup = UnityEngine.Object.FindObjectsOfType<PerksPopupBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
            return popup;
        }

        // The gem shop's VIP benefits button opens them: a page per VIP level (three), each with the
        // perks its level grants, and a pagination button per level.
        [Fact]
        public void TheVipBenefitsShowEachLevelsPerks()
        {
            using (PopupsWorld.Start())
            {
                var popup = OpenVipBenefits();

                // Pages are keyed by their level label's text, and each value lists the texts of
                // the page's active perk slots in order. ToDictionary throws on a repeated level,
                // so each level must appear once.
                var pages = popup.GetComponentsInChildren<PerksPerLevelSlotBehaviour>().ToDictionary(p => PopupsWorld.Text(p, "_perkLevel"),
                    p => PopupsWorld.Get<List<SinglePerkSlotBehaviour>>(p, "_perkSlots").Where(s => s.gameObject.activeSelf).Select(s => PopupsWorld.Text(s, "_text")).ToArray());
                Assert.Equal(new[] { "Buy energy 1 times a day" }, pages["1"]);
                Assert.Equal(new[] { "Buy energy 2 times a day", "Reload the journey 1 times a day" }, pages["2"]);
                Assert.Equal(new[] { "Buy energy 3 times a day", "Reload the journey 2 times a day", "Skip battles" }, pages["3"]);
                // The pagination labels must read 1 to 3 in order; only the first of each button's
                // labels is compared.
                Assert.Equal(new[] { "1", "2", "3" }, popup.GetComponentsInChildren<PerkPaginationButton>()
                    .Select(b => PopupsWorld.Get<TextMeshProUGUI[]>(b, "_lvlLabels")[0].text));
                // The popups are cleared before the session is disposed.
                PopupManager.Instance.Clear(true, true);
            }
        }

        // VIP benefits of fifty-five levels (energy bought as many times a day as the level): a
        // pagination button per level, and the last one's tap brings the 55th level's page into the view.
        [Fact]
        public void TheLastOfFiftyFiveVipLevelsShowsItsPage()
        {
            var data = GameSession.DataWith("Popups/data", "client/init", init =>
            {
                var vip = init["static_perks"]["vip_status"];
                // There are 55 requirement entries, 0, 100, …, 5400, one per VIP level.
                vip["req_points"] = new JsonArray(Enumerable.Range(0, 55).Select(level => (JsonNode)(level * 100)).ToArray());
                vip["perks"] = new JsonArray(JsonNode.Parse("{\"kind\":\"energy_buy_uses\",\"txt\":\"Buy energy {0} times a day\"}"));
                // The single energy perk lists levels 1 to 55. Its text has a {0} placeholder, so
                // level n's page reads "Buy energy n times a day", for example "Buy energy 55
                // times a day" for level 55.
                vip["perks"][0]["lvls"] = new JsonArray(Enumerable.Range(1, 55).Select(level => (JsonNode)level).ToArray());
            });
            var errors = new List<string>();
            // Only errors and exceptions are collected. The hook is added after Start, so startup
            // messages are not counted.
            Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            using (PopupsWorld.Start(data))
            {
                Application.logMessageReceived += log;
                try
                {
                    var popup = OpenVipBenefits();
                    var view = (RectTransform)PopupsWorld.Get<ScrollRectSnap>(popup, "_gridSnap").transform;
                    // The level of the page in the view and its perks.
                    Func<(string, string)> shown = () => popup.GetComponentsInChildren<PerksPerLevelSlotBehaviour>().Where(p => Mathf.Abs(view.InverseTransformPoint(p.transform.position).x) < 1)
                        .Select(p => (PopupsWorld.Text(p, "_perkLevel"), PopupsWorld.Text(PopupsWorld.Get<List<SinglePerkSlotBehaviour>>(p, "_perkSlots")[0], "_text"))).FirstOrDefault();
                    var buttons = popup.GetComponentsInChildren<PerkPaginationButton>();
                    // There must be one pagination button per level, 55 in all.
                    Assert.Equal(55, buttons.Length);
                    // The button's onClick is invoked directly, as a tap would do.
                    PopupsWorld.Get<UnityEngine.UI.Button>(buttons.Single(b => b.Level == 55), "_button").onClick.Invoke();
                    GameSession.WaitFor("the 55th level's page", () => shown().Item1 == "55");
                    Assert.Equal(("55", "Buy energy 55 times a day"), shown());
                    PopupManager.Instance.Clear(true, true);
                    // One frame runs after clearing, so errors raised while the popup is torn down
                    // are logged before the log is checked.
                    EngineLoop.RunFrame();
                    Assert.Empty(errors);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                }
            }
        }
    }
}

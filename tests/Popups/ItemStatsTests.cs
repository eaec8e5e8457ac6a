using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using Xunit;

namespace Popups.Tests
{
    public class ItemStatsTests
    {
        // The Iron Helm in the bag, tapped: its details' page, the helm's health (30 + 5 at level 2)
        // and defence (12 + 3) by name, no attack or magic.
        private static QLItemDetailsBehaviour IronHelmsPage()
        {
            GameMaster.World.Items.GetItem(9003).ShowPopup();
            QLItemDetailsBehaviour page = null;
            GameSession.WaitFor("the Iron Helm's details", () => (page = UnityEngine.Object.FindObjectsOfType<QLItemDetailsBehaviour>()
                .FirstOrDefault(p => p.gameObject.activeInHierarchy && p.GetItem()?.ID == 9003)) != null);
            return page;
        }

        private static string[] Shown(IEnumerable<TMP_Text> labels)
        {
            return labels.Select(l => l.gameObject.activeInHierarchy ? l.text : null).ToArray();
        }

        [Fact]
        public void AnItemsDetailsShowEachStatsNameAndValue()
        {
            using (PopupsWorld.Start())
            {
                var page = IronHelmsPage();

                // Health, attack, defence, magic.
                Assert.Equal(new[] { "T_HEALTH", null, "T_DEFENSE", null }, Shown(PopupsWorld.Get<List<TextMeshProUGUI>>(page, "_statNames")));
                Assert.Equal(new[] { "35", null, "15", null }, Shown(PopupsWorld.Get<List<TMPContentWidthFitter>>(page, "_statValues").Select(v => v.TextComponent)));
                // Its bars' scale past its best stat (35): its half and full marks.
                var scale = PopupsWorld.Get<QLStatScaleBehaviour>(PopupsWorld.Get<QLItemStatisticsBehaviour>(page, "_itemStatisticsBehaviour"), "_scaleBehaviour");
                GameSession.WaitFor("the scale's marks", () => ScaleMarks(scale) == "50 / 100");
                PopupManager.Instance.Clear(true, true);
            }
        }

        // Compared with the Rusty Helm worn (defence 10 + 2 * 2 at level 3, the Ember Orb docked),
        // the info shows each helm's four stats and the orbs docked in them.
        [Fact]
        public void TheCompareInfoShowsBothItemsStatsAndTheirOrbs()
        {
            using (PopupsWorld.Start())
            {
                var page = IronHelmsPage();
                page.OnClickCompareSwitch();
                var compare = page.GetComponentInChildren<QLCompareItemDetailsPopupBehaviour>();

                // Both helms' bars on one scale, past the best stat of either (35).
                GameSession.WaitFor("the compare's scale marks", () => ScaleMarks(PopupsWorld.Get<QLStatScaleBehaviour>(compare, "_scaleBehaviour")) == "50 / 100");
                compare.OnClickInfoButton();

                var specification = PopupsWorld.Get<QLCompareSpecificationPopupBehaviour>(compare, "_specificationPopup");
                // Health, attack, defence, magic: each helm's stat with its upgrades, its share of the stat first
                // on the right (the Iron Helm), last on the left (the Rusty Helm).
                var rows = PopupsWorld.Get<List<QLCompareSpecificationSingleStatBehaviour>>(specification, "_stats");
                Assert.Equal(new[] { "(100%) 35 / 0 (%)", "(%) 0 / 0 (%)", "(100%) 15 / 14 (100%)", "(%) 0 / 0 (%)" },
                    rows.Select(r => StatWithUpgrades(r, "_rightItemBehaviour") + " / " + StatWithUpgrades(r, "_leftItemBehaviour")));
                // The orbs' health, attack and defence: the Ember Orb at level 3 (attack 30 + 3 * 2) in the Rusty Helm.
                var orbs = PopupsWorld.Get<List<QLCompareSpecificationSingleOrbStatBehaviour>>(PopupsWorld.Get<QLCompareSpecificationOrbsBarBehaviour>(specification, "_orbs"), "_stats");
                Assert.Equal(new[] { "0 / 0", "0 / Ember Orb 36", "0 / 0" }, orbs.Select(o => Orb(o, "_rightOrbBehaviour") + " / " + Orb(o, "_leftOrbBehaviour")));
                PopupManager.Instance.Clear(true, true);
            }
        }

        private static string ScaleMarks(QLStatScaleBehaviour scale)
        {
            return PopupsWorld.Get<TextMeshProUGUI[]>(scale, "_halfScales")[0].text + " / " + PopupsWorld.Get<TextMeshProUGUI[]>(scale, "_maxScales")[0].text;
        }

        private static string StatWithUpgrades(QLCompareSpecificationSingleStatBehaviour row, string side)
        {
            return PopupsWorld.Get<TMP_Text>(((System.Collections.IList)PopupsWorld.Get<object>(PopupsWorld.Get<object>(row, side), "_statBars"))[0], "StatValue").text.Trim();
        }

        private static string Orb(QLCompareSpecificationSingleOrbStatBehaviour row, string side)
        {
            var orb = PopupsWorld.Get<QLCompareSpecificationSingleOrbBehaviour>(row, side);
            return (PopupsWorld.Text(orb, "_orbName") + " " + PopupsWorld.Text(orb, "_stat")).Trim();
        }
    }
}

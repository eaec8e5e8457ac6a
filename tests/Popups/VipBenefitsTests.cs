using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using Xunit;

namespace Popups.Tests
{
    public class VipBenefitsTests
    {
        // The gem shop's VIP benefits button opens them: a page per VIP level (three), each with the
        // perks its level grants, and a pagination button per level.
        [Fact]
        public void TheVipBenefitsShowEachLevelsPerks()
        {
            using (PopupsWorld.Start())
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.PremiumItemsShop);
                GemShopPanel shop = null;
                GameSession.WaitFor("the gem shop", () => (shop = UnityEngine.Object.FindObjectOfType<GemShopPanel>()) != null && !GameMaster.Switcher.DuringTransition());
                OrbCardTests.Tap(shop, "_buttonVipBenefits");
                PerksPopupBehaviour popup = null;
                GameSession.WaitFor("the VIP benefits", () => (popup = UnityEngine.Object.FindObjectsOfType<PerksPopupBehaviour>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);

                var pages = popup.GetComponentsInChildren<PerksPerLevelSlotBehaviour>().ToDictionary(p => PopupsWorld.Text(p, "_perkLevel"),
                    p => PopupsWorld.Get<List<SinglePerkSlotBehaviour>>(p, "_perkSlots").Where(s => s.gameObject.activeSelf).Select(s => PopupsWorld.Text(s, "_text")).ToArray());
                Assert.Equal(new[] { "Buy energy 1 times a day" }, pages["1"]);
                Assert.Equal(new[] { "Buy energy 2 times a day", "Reload the journey 1 times a day" }, pages["2"]);
                Assert.Equal(new[] { "Buy energy 3 times a day", "Reload the journey 2 times a day", "Skip battles" }, pages["3"]);
                Assert.Equal(new[] { "1", "2", "3" }, popup.GetComponentsInChildren<PerkPaginationButton>()
                    .Select(b => PopupsWorld.Get<TextMeshProUGUI[]>(b, "_lvlLabels")[0].text));
                PopupManager.Instance.Clear(true, true);
            }
        }
    }
}

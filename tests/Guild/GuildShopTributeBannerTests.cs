using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildShopTributeBannerTests
    {
        [Fact]
        public void TheHeroBuysAnOfferOnTheGuildShopsUnlimitedTabWithGuildCoins()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // The screen asks for the shops and brings the limited one's offers alone into its view; the unlimited tab, its own.
                var panel = GuildWorld.ShowScreen<QLGuildShopPanel>(SceneSwitcher.GameplayScreen.GuildShop);
                GameSession.WaitFor("the guild shop's offers", () => panel.GetComponentInChildren<QLGuildShopOfferSlot>() != null);
                var snap = GuildWorld.Field<ScrollRectSnap>(panel, "_scrollRectSnap");
                var tabs = GuildWorld.Field<System.Collections.Generic.List<QLGuildShopBottomButtonBehaviour>>(panel, "_guildBottomButtons");
                GameSession.WaitFor("the limited offers alone in view", () => Offers(snap).SequenceEqual(new[] { "IRON INGOT" }));
                GuildWorld.Field<UnityEngine.UI.Button>(tabs[1], "_button").onClick.Invoke();
                GameSession.WaitFor("the unlimited offers alone in view", () => Offers(snap).SequenceEqual(new[] { "ENERGY STEW" }));
                var offer = GameMaster.World.GuildShops.GetShop(GuildShopType.Unlimited).GetOffers()[0];
                var slot = snap.GetCenteredObject().GetComponentInChildren<QLGuildShopOfferSlot>();
                // Its buy button shows its title, the guild coins' icon and the price.
                Assert.Equal("B_BUY <sprite=\"text_icons\" index=\"39\"> 120", ButtonText(GuildWorld.Field<QLButtonLoader>(slot, "_button")));

                slot.OnClickBuy();
                // The coins go at once; the answer counts the guild's use of the offer.
                Assert.Equal(180, GameMaster.World.Items.ItemAmount(4001));
                GameSession.WaitFor("the purchase's answer", () => offer.GuildUses == 1);
                Assert.Equal("5", GuildWorld.Sent(session, "shops/guildshopbuy/", "shop_id"));
                Assert.Equal("41", GuildWorld.Sent(session, "shops/guildshopbuy/", "component_id"));
                // The limited tab shows its own again.
                GuildWorld.Field<UnityEngine.UI.Button>(tabs[0], "_button").onClick.Invoke();
                GameSession.WaitFor("the limited offers alone in view again", () => Offers(snap).SequenceEqual(new[] { "IRON INGOT" }));
            }
        }

        /// <summary>The names of the offers that lie within the shop's view.</summary>
        private static string[] Offers(ScrollRectSnap snap)
        {
            var view = snap.GetComponent<UnityEngine.UI.ScrollRect>().viewport;
            return snap.GetComponentsInChildren<QLGuildShopOfferSlot>().Where(s => view.rect.Contains((Vector2)view.InverseTransformPoint(s.transform.position)))
                .Select(s => GuildWorld.Field<TMPro.TextMeshProUGUI>(s, "_name").text).ToArray();
        }

        [Fact]
        public void TheHeroPaysIronIngotsAsTributeToTheAcademy()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var bonuses = Di.Resolve<GuildAcademyBonuses>();
                var house = GuildWorld.ShowScreen<QLGuildHousePanel>(SceneSwitcher.GameplayScreen.GuildHouse);
                house.OnClickAcademy();
                // The academy shows the damage's tributes: gold first, then the ingots (5 asked of 8 held).
                var academy = house.GetComponentInChildren<QLGuildAcademy>();
                var slot = GuildWorld.Field<QLGuildTributeSlot[]>(academy, "_tributeSlots")[1];
                GameSession.WaitFor("the academy's tribute", () => GuildWorld.Field<Tribute.TributeInfo>(slot, "_tribute") != null);
                // Its costs' slots: the gold and the ingots, each with what the hero holds.
                Assert.Equal(new[] { "Gold 5000", "Iron ingot 8" }, academy.GetComponentsInChildren<QLGuildTributeAmountSlot>()
                    .Where(s => s.GetComponentInChildren<QLItemIcon>() != null)
                    .Select(s => s.GetComponentInChildren<QLItemIcon>().Item.Name + " " + GuildWorld.Field<TMPro.TextMeshProUGUI>(s, "_textAmount").text));
                // The tributes' buttons show what each costs, their currency's icon beside the price: 200 gold, 5 ingots.
                Assert.Equal(new[] { "B_TRIBUTE [Gold] 200", "B_TRIBUTE [Iron ingot] 5" }, GuildWorld.Field<QLGuildTributeSlot[]>(academy, "_tributeSlots")
                    .Take(2).Select(s => GuildWorld.Field<QLButtonLoader>(s, "_button").GetComponentInChildren<QLButtonContent>()).Select(content =>
                        ButtonText(content) + " [" + GuildWorld.Field<UnityEngine.UI.LayoutElement>(content, "_iconParent").GetComponentInChildren<QLItemIcon>().Item.Name
                        + "] " + GuildWorld.Field<TMPro.TextMeshProUGUI>(content, "_secondaryText").text));

                slot.OnClickTribute();
                Assert.Equal(3, GameMaster.World.Items.ItemAmount(4101));
                // The answer starts the ingot slot's cooldown.
                GameSession.WaitFor("the tribute's answer", () => bonuses.GetAttributeTimeStamp("damage", 1) > 0);
                Assert.Equal("damage", GuildWorld.Sent(session, "guild/academytribute/", "attribute"));
                Assert.Equal("2", GuildWorld.Sent(session, "guild/academytribute/", "number"));
            }
        }

        /// <summary>The text the button's content shows.</summary>
        private static string ButtonText(Component button)
        {
            return GuildWorld.Field<TMPro.TextMeshProUGUI>(button.GetComponentInChildren<QLButtonContent>(true), "_buttonText").text;
        }

        [Fact]
        public void TheOfficerRenamesTheGuildAndSavesTheBannerChangedInItsEditor()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var profile = GuildWorld.ShowPopup<QLGuildCreatePopupBehaviour>(PopupType.GuildCreate);
                // Typing a new name enables Change.
                Assert.False(GuildWorld.Field<QLButtonLoader>(profile, "_changeButton").IsEnabled);
                GuildWorld.Field<TMPro.TMP_InputField>(profile, "_name").text = "Iron Vows";
                Assert.True(GuildWorld.Field<QLButtonLoader>(profile, "_changeButton").IsEnabled);

                // The editor lists the symbols the guild may use: Oak (free) and Anvil (collected), not the locked Wolf.
                profile.OnClickEditBanner();
                GameSession.WaitFor("the banner editor", () => PopupManager.Instance.IsPopupVisible(PopupType.BannerEditor));
                var editor = Object.FindObjectsOfType<QLBannerEditorPopup>().First(p => p.gameObject.activeInHierarchy);
                var slots = GuildWorld.Field<QLLoopGrid>(editor, "_loopGrid").GetCreatedBehaviours().Cast<QLGuildBannerSlot>().ToList();
                Assert.Equal(new uint[] { 720, 733 }, slots.Select(s => s.TemplateID).OrderBy(id => id));
                Assert.True(slots.Single(s => s.TemplateID == 720).IsSelected);
                slots.Single(s => s.TemplateID == 733).OnClick();
                editor.OnClickClose();

                // Closing the editor saves the guild with the new name and the banner, the picked symbol in place of the old.
                GameSession.WaitFor("the banner saved", () => GuildWorld.MyGuild().BannerTemplateIDs.Contains(733));
                Assert.Equal("501,612,733", GuildWorld.Sent(session, "guild/editguild/", "banner"));
                Assert.Equal("Iron Vows", GuildWorld.Sent(session, "guild/editguild/", "name"));
                Assert.Equal("Iron Vows", GuildWorld.MyGuild().Name);
                Assert.True(PopupManager.Instance.IsPopupVisible(PopupType.GuildCreate));
            }
        }
    }
}

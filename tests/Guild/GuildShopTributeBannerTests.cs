using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildShopTributeBannerTests
    {
        /// <summary>A slot of a guild house page as its layout holds it: a blank one, shown.</summary>
        private static T Slot<T>() where T : MonoBehaviour
        {
            var slot = Object.Instantiate(Prefabs.Create(typeof(T)));
            slot.SetActive(true);
            return slot.GetComponent<T>();
        }

        [Fact]
        public void TheHeroBuysAnOfferOfTheGuildShopWithGuildCoins()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GetGuildShopRequest());
                var shop = GameMaster.World.GuildShops.GetShop(GuildShopType.Unlimited);
                var offer = shop.GetOffers()[0];
                // The shop panel's layout names the guild coin as the shop's currency.
                QLGuildShopPanel.CurrencyTplId = GameMaster.World.Config.GuildCurrencyTplId;
                var slot = Slot<QLGuildShopOfferSlot>();
                slot.SetSlot(offer, shop.ID, null);

                slot.OnClickBuy();
                // The coins go at once; the answer counts the guild's use of the offer.
                Assert.Equal(180, GameMaster.World.Items.ItemAmount(4001));
                Assert.True(GameSession.RunUntil(() => offer.GuildUses == 1));
                Assert.Equal("5", GuildWorld.Sent(session, "shops/guildshopbuy/", "shop_id"));
                Assert.Equal("41", GuildWorld.Sent(session, "shops/guildshopbuy/", "component_id"));
                Object.Destroy(slot.gameObject);
            }
        }

        [Fact]
        public void TheHeroPaysIronIngotsAsTributeToTheAcademy()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var guild = GuildWorld.MyGuild();
                var bonuses = Di.Resolve<GuildAcademyBonuses>();
                var bonus = bonuses.Get("damage", guild.GetAttributeLevel("damage"));
                // Gold first, then the ingots: 5 asked of 8 held.
                var ingots = bonus.GetTributeInfo()[1];
                var slot = Slot<QLGuildTributeSlot>();
                slot.Set(ingots, bonuses, bonus, guild);

                slot.OnClickTribute();
                Assert.Equal(3, GameMaster.World.Items.ItemAmount(4101));
                // The answer starts the ingot slot's cooldown.
                Assert.True(GameSession.RunUntil(() => bonuses.GetAttributeTimeStamp("damage", 1) > 0));
                Assert.Equal("damage", GuildWorld.Sent(session, "guild/academytribute/", "attribute"));
                Assert.Equal("2", GuildWorld.Sent(session, "guild/academytribute/", "number"));
                Object.Destroy(slot.gameObject);
            }
        }
        [Fact]
        public void TheOfficerRenamesTheGuildAndSavesTheBannerChangedInItsEditor()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var profile = GuildWorld.ShowPopup<QLGuildCreatePopupBehaviour>(PopupType.GuildCreate, "UUIGuildCreatePopup");
                // Typing a new name enables Change.
                Assert.False(GuildWorld.Field<QLButtonLoader>(profile, "_changeButton").IsEnabled);
                GuildWorld.Field<TMPro.TMP_InputField>(profile, "_name").text = "Iron Vows";
                Assert.True(GuildWorld.Field<QLButtonLoader>(profile, "_changeButton").IsEnabled);

                // The editor lists the symbols the guild may use: Oak (free) and Anvil (collected), not the locked Wolf.
                Prefabs.Register("MixedGraphics/gui_popup_uuibannereditorpopup/UUIBannerEditorPopup", typeof(QLBannerEditorPopup));
                profile.OnClickEditBanner();
                GameSession.RunUntil(() => PopupManager.Instance.IsPopupVisible(PopupType.BannerEditor));
                var editor = Object.FindObjectsOfType<QLBannerEditorPopup>().First(p => p.gameObject.activeInHierarchy);
                var slots = GuildWorld.Field<QLLoopGrid>(editor, "_loopGrid").GetCreatedBehaviours().Cast<QLGuildBannerSlot>().ToList();
                Assert.Equal(new uint[] { 720, 733 }, slots.Select(s => s.TemplateID).OrderBy(id => id));
                Assert.True(slots.Single(s => s.TemplateID == 720).IsSelected);
                slots.Single(s => s.TemplateID == 733).OnClick();
                editor.OnClickClose();

                // Closing the editor saves the guild with the new name and the banner, the picked symbol in place of the old.
                Assert.True(GameSession.RunUntil(() => GuildWorld.MyGuild().BannerTemplateIDs.Contains(733)));
                Assert.Equal("501,612,733", GuildWorld.Sent(session, "guild/editguild/", "banner"));
                Assert.Equal("Iron Vows", GuildWorld.Sent(session, "guild/editguild/", "name"));
                Assert.Equal("Iron Vows", GuildWorld.MyGuild().Name);
                Assert.True(PopupManager.Instance.IsPopupVisible(PopupType.GuildCreate));
            }
        }
    }
}

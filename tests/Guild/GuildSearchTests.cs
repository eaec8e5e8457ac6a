/*
 * Exercises the guild choice screen: the search a hero outside a guild runs, joining one of the
 * found guilds, a member's guild page, and a banner edit. The screen's search grid is reached
 * through two private fields, and the tests poll it because results arrive asynchronously. What
 * the client asked for is checked through the parameters the test server recorded.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildSearchTests
    {
        [Fact]
        public void ANewcomerSearchesWithTheFilterAndJoinsAPublicGuild()
        {
            using (var session = GuildWorld.Start(GuildWorld.Newcomer))
            {
                // The grid lives inside the search behaviour, which is itself a private field of
                // the panel.
                var panel = GuildWorld.ShowScreen<QLGuildChoicePanelBehaviour>(SceneSwitcher.GameplayScreen.GuildChoice);
                var grid = GuildWorld.Field<QLLoopGrid>(GuildWorld.Field<QLGuildSearchBehviour>(panel, "_guildSearchBehaviour"), "_grid");
                GameSession.WaitFor("the found guilds", () => grid.ItemsCount() > 0);

                // A hero outside a guild searches with the filter on and full guilds left out.
                Assert.Equal("0", GuildWorld.Sent(session, "guild/searchguild/", "include_full"));
                // The search's filter and full-guild flags are read from the recorded request, not
                // from the UI.
                Assert.Equal("3", GuildWorld.Sent(session, "guild/searchguild/", "type"));
                // The newcomer's search fills exactly three slots.
                Assert.Equal(3, grid.ItemsCount());

                // The first slot's join request is expected to carry guild 12.
                var ironOaths = grid.GetCreatedBehaviours().Cast<QLGuildSlotBehaviour>().First();
                ironOaths.SendJoinRequest();
                // The join is asynchronous; the hero's guild ID stays 0 until the answer is
                // applied.
                GameSession.WaitFor("the hero's guild", () => GameMaster.Hero.Stats.GuildID > 0);

                Assert.Equal("12", GuildWorld.Sent(session, "guild/sendjoinrequest/", "guild_id"));
                Assert.Equal(12, GameMaster.Hero.Stats.GuildID);
                // The screen turns to the member's page with the guild's preview.
                GameSession.WaitFor("the guild's preview", () => GuildWorld.Field<QLGuildPreviewBehaviour>(panel, "_guildPreview") != null);
            }
        }

        [Fact]
        public void EveryFoundGuildWithACountryIsListedAndABannerEditAfterwardsIsSaved()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var panel = GuildWorld.ShowScreen<QLGuildChoicePanelBehaviour>(SceneSwitcher.GameplayScreen.GuildChoice);
                var grid = GuildWorld.Field<QLLoopGrid>(GuildWorld.Field<QLGuildSearchBehviour>(panel, "_guildSearchBehaviour"), "_grid");

                // A slot per found guild, each set up with its guild.
                GameSession.WaitFor("a slot per found guild", () => grid.GetCreatedBehaviours().Cast<QLGuildSlotBehaviour>()
                    .Select(s => GuildWorld.Field<Questland.Guild>(s, "_guild")?.ID).SequenceEqual(new int?[] { 21, 22, 23 }));
                // The hero's guild page lists its members by rank, each with his avatar.
                var preview = GuildWorld.Field<QLGuildPreviewBehaviour>(panel, "_guildPreview");
                // The member slots are built after the guild's answer, so the count is polled
                // until all four exist.
                GameSession.WaitFor("the guild's members", () => preview.GetComponentsInChildren<QLGuildMemberSlotBehaviour>().Length == 4);
                // AvatarOf gives each slot's avatar hero ID, so this fixes both which members are
                // listed and their order.
                Assert.Equal(new[] { 901, 777, 903, 902 }, preview.GetComponentsInChildren<QLGuildMemberSlotBehaviour>().Select(GuildWorld.AvatarOf));

                // The answers after the search's go on: the banner picked in the editor is saved.
                GuildWorld.ShowPopup<QLGuildCreatePopupBehaviour>(PopupType.GuildCreate).OnClickEditBanner();
                // The create popup's edit button opens the banner editor as a separate popup,
                // which is waited for.
                GameSession.WaitFor("the banner editor", () => PopupManager.Instance.IsPopupVisible(PopupType.BannerEditor));
                // Only an active editor is taken, in case another instance exists but is not
                // shown.
                var editor = Object.FindObjectsOfType<QLBannerEditorPopup>().First(p => p.gameObject.activeInHierarchy);
                // Single requires exactly one slot with template 733 among the created slots.
                GuildWorld.Field<QLLoopGrid>(editor, "_loopGrid").GetCreatedBehaviours().Cast<QLGuildBannerSlot>().Single(s => s.TemplateID == 733).OnClick();
                editor.OnClickClose();
                // Closing the editor saves; the wait holds until the guild model contains 733.
                GameSession.WaitFor("the banner saved", () => GuildWorld.MyGuild().BannerTemplateIDs.Contains(733));
                // The banner is sent as the template IDs joined by commas.
                Assert.Equal("501,612,733", GuildWorld.Sent(session, "guild/editguild/", "banner"));
            }
        }
    }
}

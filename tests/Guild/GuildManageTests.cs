/*
 * Covers a guild officer's management actions against the test server. They are accepting join
 * requests, sending guild notifications, and the permission checks for removing, promoting and
 * handing over members. Every test first sends a guild/getguild request for guild 12, so the guild
 * model and its popups have data to work on. Outcomes are read from the alert shown last and from
 * the parameters recorded for each server path. Waits cover the requests that answer
 * asynchronously.
 */
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using Xunit;

namespace Guild.Tests
{
    public class GuildManageTests
    {
        [Fact]
        public void AnOfficerAcceptsTheJoinRequestsAndSendsANotification()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // Loads guild 12 into the world; the join requests grid below is filled from this
                // answer.
                session.Send(new GuildGetGuildRequest(12));

                var requests = GuildWorld.ShowPopup<QLGuildJoinRequestsPopupBehaviour>(PopupType.GuildJoinRequests);
                // Exactly one pending request must be listed before all are accepted.
                Assert.Equal(1, GuildWorld.Field<QLLoopGrid>(requests, "_grid").ItemsCount());
                requests.AcceptAllRequests();
                // The accept is asynchronous, so its parameters can only be read once the request
                // has reached the server.
                GameSession.WaitFor("the guild/handlejoinrequest/ request", () => session.Server.Requests.Any(r => r.Path == "guild/handlejoinrequest/"));
                Assert.Equal("950", GuildWorld.Sent(session, "guild/handlejoinrequest/", "hero_id"));
                Assert.Equal("1", GuildWorld.Sent(session, "guild/handlejoinrequest/", "accept"));

                // The join requests popup is hidden before the notification popup is shown on top.
                PopupManager.Instance.HidePopup(PopupType.GuildJoinRequests);
                var notification = GuildWorld.ShowPopup<QLGuildSendNotificationPopup>(PopupType.GuildSendNotification);
                GuildWorld.Field<TMP_InputField>(notification, "_txtInput").text = "Raid at eight";
                notification.OnClickSend();
                // The alert key is the only sign that the send's answer arrived.
                GameSession.WaitFor("the notification's alert", () => GuildWorld.LastAlert() == "L_GUILD_NOT_SEND");
                Assert.Equal("Raid at eight", GuildWorld.Sent(session, "guild/sendnotification/", "text"));
            }
        }

        [Fact]
        public void AnOfficerRemovesMembersButChangesNoRanksAndTheServerRefusesARankChange()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var guild = GuildWorld.MyGuild();
                string error;

                // Borin (officer) outranks Tomm (member) but not Aska (owner).
                Assert.True(guild.AreRemoveMemberRequirementsMet(902, out error));
                // Hero 901 outranks the acting hero, so removal is refused and the error is set.
                // The one error variable is overwritten by each check.
                Assert.False(guild.AreRemoveMemberRequirementsMet(901, out error));
                Assert.Equal("I_GUILD_NO_PERMISSION", error);
                // Neither raising hero 902 to officer nor giving him ownership is allowed, even
                // though he can be removed.
                Assert.False(guild.AreEditMemberRequirementsMet(902, GuildRankType.Officer, out error));
                Assert.False(guild.CanGiveOwnership(902, out error));

                // The rank popup dims every choice for him; a rank sent anyway is refused by the server.
                var rank = GuildWorld.ShowPopup<UUIGuildChangeRankPopup>(PopupType.GuildChangeRank,
                    new UUIGuildChangeRankPopup.Config { Guild = guild, HeroID = 902 });
                // Both rank buttons have their hover overlay active, which is how the popup dims a
                // choice.
                Assert.True(GuildWorld.Field<UnityEngine.GameObject>(rank, "_buttonOfficerHover").activeSelf);
                Assert.True(GuildWorld.Field<UnityEngine.GameObject>(rank, "_buttonMemberHover").activeSelf);
                // The click still sends guild/editmember/; the refusal only shows up as the
                // server's error alert.
                rank.OnClickOfficer();
                GameSession.WaitFor("the refusal's alert", () => GuildWorld.LastAlert() == "err_no_permission");
                Assert.Equal("officer", GuildWorld.Sent(session, "guild/editmember/", "rank"));
            }
        }

        [Fact]
        public void ANotificationNeedsTextAndIsCutAtTheGuildsLimit()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // The guild must be loaded first, because the notification's length limit comes
                // with it.
                session.Send(new GuildGetGuildRequest(12));
                var notification = GuildWorld.ShowPopup<QLGuildSendNotificationPopup>(PopupType.GuildSendNotification);
                var input = GuildWorld.Field<TMP_InputField>(notification, "_txtInput");

                // An empty text is refused locally with L_GUILD_NOT_EMPTY, and no sendnotification
                // request is recorded.
                input.text = string.Empty;
                notification.OnClickSend();
                Assert.Equal("L_GUILD_NOT_EMPTY", GuildWorld.LastAlert());
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "guild/sendnotification/");

                // The field takes no more than the limit of the guild config in client/init (20).
                input.text = "Raid at eight tonight, bring potions";
                notification.OnClickSend();
                GameSession.WaitFor("the notification's alert", () => GuildWorld.LastAlert() == "L_GUILD_NOT_SEND");
                // The 36-character input is cut to its first 20 characters: "Raid at eight tonigh"
                // ends just before the "t".
                Assert.Equal("Raid at eight tonigh", GuildWorld.Sent(session, "guild/sendnotification/", "text"));
            }
        }
    }
}

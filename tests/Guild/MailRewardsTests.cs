/*
 * Opens mails that carry rewards from the member's "/mail" data and claims them through the mail
 * details. It checks the order and names of the listed rewards, the gold, gems and items the hero
 * ends up with, and the collect request's message ID. It also checks a mail that disappears and
 * closes its popup once claimed. Each test finds the message's row by the private _message field
 * and reaches the details through the popup's private _mailSlot.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class MailRewardsTests
    {
        /// <summary>The name that a reward slot shows (a usable item's on its own label).</summary>
        private static string Name(Component slot)
        {
            // Every slot must have both child labels; the name is their two texts joined, so an
            // empty one leaves only the other's text.
            return string.Concat(new[] { "_nameLabel", "_itemNameLabel" }.Select(label => slot.transform.Find(label).GetComponent<TMP_Text>().text));
        }

        [Fact]
        public void AMailWithGoldGemsAndAnItemOpensWithItsRewardsListed_ItsClaimTakesThem()
        {
            var thrown = new List<string>();
            // Only exceptions are collected; logged errors are ignored.
            Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
            // Attached before the session starts, so exceptions during startup and teardown count
            // too.
            Application.logMessageReceived += log;
            try
            {
                // The "/mail" suffix selects a variant of the member's data that contains the
                // reward mails 103 and 104.
                using (var session = GuildWorld.Start(GuildWorld.Member + "/mail"))
                {
                    var mailbox = GuildWorld.ShowScreen<QLMailboxPanelBehaviour>(SceneSwitcher.GameplayScreen.Mailbox);
                    // The null-conditional lets rows without a bound message be skipped while the
                    // list fills.
                    GameSession.WaitFor("the mail's row", () => mailbox.GetComponentsInChildren<QLMailMessageBehaviour>().Any(row => GuildWorld.Field<MailMessage>(row, "_message")?.ID == 103));
                    // a tap on the message's row opens it
                    mailbox.GetComponentsInChildren<QLMailMessageBehaviour>().Single(row => GuildWorld.Field<MailMessage>(row, "_message")?.ID == 103).ShowMailPopup();
                    GameSession.WaitFor("the mail popup", () => PopupManager.Instance.IsPopupVisible(PopupType.MailMessage));
                    // Only the active popup is taken, and its details component is read from the
                    // private _mailSlot field.
                    var mail = GuildWorld.Field<QLMailDetailsBehaviour>(Object.FindObjectsOfType<QLMailPopupBehaviour>().Single(p => p.gameObject.activeInHierarchy), "_mailSlot");

                    // the items first, then the gems and the gold
                    Assert.Equal(new[] { "Iron ingot", "Gems", "Gold" }, mail.GetComponentsInChildren<QLRewardPopupSlot>().Select(Name));
                    // The claim updates gold, gems, the item's amount and the attachment flag
                    // locally; the request follows asynchronously.
                    mail.OnClickClaimButton();

                    Assert.Equal(5250, GameMaster.Hero.Stats.Money.Basic);
                    Assert.Equal(115, GameMaster.Hero.Stats.Money.Premium);
                    Assert.Equal(12, GameMaster.World.Items.GetItem(9102).Amount);
                    Assert.True(GameMaster.World.MailBox.GetMessage(103).AttachmentTaken);
                    GameSession.WaitFor("the messages/collect/ request", () => session.Server.Requests.Any(r => r.Path == "messages/collect/"));
                    // The collect request names the mail by its ID in messageID.
                    Assert.Equal("103", GuildWorld.Sent(session, "messages/collect/", "messageID"));
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            // Checked after the handler is removed and the session is disposed, so teardown
            // exceptions are included.
            Assert.Empty(thrown);
        }

        [Fact]
        public void AMailThatGoesOnceClaimed_ItsClaimTakesTheGoldAndClosesItsPopup()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member + "/mail"))
            {
                var mailbox = GuildWorld.ShowScreen<QLMailboxPanelBehaviour>(SceneSwitcher.GameplayScreen.Mailbox);
                GameSession.WaitFor("the mail's row", () => mailbox.GetComponentsInChildren<QLMailMessageBehaviour>().Any(row => GuildWorld.Field<MailMessage>(row, "_message")?.ID == 104));
                mailbox.GetComponentsInChildren<QLMailMessageBehaviour>().Single(row => GuildWorld.Field<MailMessage>(row, "_message")?.ID == 104).ShowMailPopup();
                GameSession.WaitFor("the mail popup", () => PopupManager.Instance.IsPopupVisible(PopupType.MailMessage));
                var mail = GuildWorld.Field<QLMailDetailsBehaviour>(Object.FindObjectsOfType<QLMailPopupBehaviour>().Single(p => p.gameObject.activeInHierarchy), "_mailSlot");

                // This mail is removed from the mailbox on claim, so its popup closes as well.
                mail.OnClickClaimButton();

                // 5100 is the gold after this mail's claim, and GetMessage returns null once it is
                // gone.
                Assert.Equal(5100, GameMaster.Hero.Stats.Money.Basic);
                Assert.Null(GameMaster.World.MailBox.GetMessage(104));
                Assert.False(PopupManager.Instance.IsPopupVisible(PopupType.MailMessage));
                GameSession.WaitFor("the messages/collect/ request", () => session.Server.Requests.Any(r => r.Path == "messages/collect/"));
                // The request is still sent with 104, even though the local message is already
                // gone.
                Assert.Equal("104", GuildWorld.Sent(session, "messages/collect/", "messageID"));
                // The other mail leaves the world with its server.
                GameMaster.World.MailBox.Clean();
            }
        }
    }
}

/*
 * Exercises the mailbox and the news feed through the world's models. It claims all attachments,
 * clears the mailbox, and checks that a message with an unclaimed reward survives a clear. It also
 * checks the empty state's note and that started news stays new until marked seen. Requests are
 * checked through the test server's record, and the shared mailbox and settings are reset wherever
 * a test depends on them being empty.
 */
using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Guild.Tests
{
    public class MailAndNewsTests
    {
        /// <summary>The mailbox screen, once the hero's messages are in.</summary>
        private static QLMailboxPanelBehaviour ShowMailbox()
        {
            // Message 102 appearing in the world's mailbox is used as the sign that the message
            // list has arrived.
            var panel = GuildWorld.ShowScreen<QLMailboxPanelBehaviour>(SceneSwitcher.GameplayScreen.Mailbox);
            GameSession.WaitFor("the hero's mail", () => GameMaster.World.MailBox.GetMessage(102) != null);
            return panel;
        }

        [Fact]
        public void TheHeroReadsHisMailClaimsTheGoldAndClearsTheMailbox()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                var mailbox = ShowMailbox();
                // IDs are sorted first, so the order in which the mailbox holds messages does not
                // matter.
                Assert.Equal(new uint[] { 101, 102 }, GameMaster.World.MailBox.GetAllMessages().Select(m => m.ID).OrderBy(id => id));

                // Claiming updates the local models at once, before any server answer; 5300 is the
                // gold after the claim.
                mailbox.OnClickClaimAllButton();
                Assert.True(GameMaster.World.MailBox.GetMessage(101).AttachmentTaken);
                // Only the attachment flag of message 101 is checked.
                Assert.Equal(5300, GameMaster.Hero.Stats.Money.Basic);

                // Clearing empties the local list at once, and the empty note is shown.
                mailbox.OnClickClearAllButton();
                Assert.Empty(GameMaster.World.MailBox.GetAllMessages());
                Assert.True(GuildWorld.Field<TMPro.TextMeshProUGUI>(mailbox, "_mailboxIsEmpty").gameObject.activeSelf);
                // The collectall request is only checked after deleteall is seen, so it must have
                // been sent by then.
                GameSession.WaitFor("the messages/deleteall/ request", () => session.Server.Requests.Any(r => r.Path == "messages/deleteall/"));
                Assert.Contains(session.Server.Requests, r => r.Path == "messages/collectall/");
            }
        }

        [Fact]
        public void AMessageWithItsRewardUnclaimedStaysWhenTheMailboxIsCleared()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                var mailbox = ShowMailbox();

                mailbox.OnClickClearAllButton();

                // Without a claim first, message 101 keeps its reward and stays, and it still
                // counts as unread.
                Assert.Equal(101u, GameMaster.World.MailBox.GetAllMessages().Single().ID);
                Assert.Equal(1, GameMaster.Hero.Data.UnreadMessages);
                // Nothing is left to delete: a second clear sends nothing more.
                mailbox.OnClickClearAllButton();
                // The condition never holds, so this just runs the loop for 0.3 before the request
                // count is checked.
                GameSession.RunUntil(() => false, 0.3);
                // Single fails if the second clear sent another deleteall.
                Assert.Single(session.Server.Requests, r => r.Path == "messages/deleteall/");
            }
        }

        [Fact]
        public void AnEmptyMailboxShowsItsNoteWithNothingCoveringIt()
        {
            using (var session = GuildWorld.Start(GuildWorld.Newcomer))
            {
                // A test before may have left its messages.
                GameMaster.World.MailBox.Clean();
                var mailbox = GuildWorld.ShowScreen<QLMailboxPanelBehaviour>(SceneSwitcher.GameplayScreen.Mailbox);
                // The messages/get/ request is seen before the cover and the empty state are
                // checked.
                GameSession.WaitFor("the messages/get/ request", () => session.Server.Requests.Any(r => r.Path == "messages/get/"));

                // The cover put over the list while loading fades out once the answer is in.
                var cover = GuildWorld.Field<UnityEngine.CanvasGroup>(mailbox, "_fakeAlpha");
                // The cover is polled until its object is deactivated.
                GameSession.WaitFor("the cover gone", () => !cover.gameObject.activeSelf);
                Assert.Empty(GameMaster.World.MailBox.GetAllMessages());
                Assert.True(GuildWorld.Field<TMPro.TextMeshProUGUI>(mailbox, "_mailboxIsEmpty").gameObject.activeSelf);
            }
        }

        [Fact]
        public void TheNewsFeedShowsStartedNewsUntilTheyAreSeen()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                // The stored seen flag is deleted, so the news is new regardless of earlier tests.
                GameplaySettings.NewsSeen.Delete();
                // The season news starts in 2100.
                var news = GameMaster.World.NewsFeed.ObtainNews.Single();
                Assert.Equal("Guild wars begin", news.Header);
                Assert.True(news.IsNew);

                // Marking the news seen clears IsNew at once.
                news.MarkSeen();
                Assert.False(news.IsNew);
            }
        }
    }
}

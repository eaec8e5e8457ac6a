/*
 * Drives the chat popup against the test server. It loads the global chat, sends a guild message,
 * refuses bad input locally, and checks which tab a hero outside a guild ends up on. Results are
 * read from the Chat service, from the slots under the popup's private parent, and from the
 * parameters the server recorded. Each test starts its own session, and every popup lookup happens
 * inside it.
 */
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// The popup is reached through the popup manager, so it is the same instance the game
        /// itself shows.
        /// </summary>
        private static QLChatPopupBehaviour ShowChat()
        {
            return GuildWorld.ShowPopup<QLChatPopupBehaviour>(PopupType.Chat);
        }

        /// <summary>
        /// GetComponentsInChildren without its includeInactive flag skips inactive objects, so
        /// hidden slots are not counted.
        /// </summary>
        private static int ShownSlots(QLChatPopupBehaviour chat)
        {
            return GuildWorld.Field<Transform>(chat, "_chatParent").GetComponentsInChildren<GenericChatSlotBehaviour>().Length;
        }

        [Fact]
        public void TheHeroReadsTheGlobalChatAndWritesToHisGuild()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // The -1 start lets the wait tell a finished load that returned zero messages from
                // one that has not answered yet.
                int received = -1;
                Di.Resolve<Chat>().LazyLoad(0, Chat.KIND_GLOBAL, "0", true, (success, error, count) => received = count);
                GameSession.WaitFor("the global chat's messages", () => received >= 0);
                var chat = ShowChat();
                chat.SelectTab(QLChatPopupBehaviour.Tab.Global);
                Assert.Equal(new[] { "Hello all", "Any guild for a level 20?" },
                    Di.Resolve<Chat>().GetMessages(Chat.KIND_GLOBAL, true).Select(m => m.Message));
                Assert.Equal(2, ShownSlots(chat));
                // Sent reads the named parameter of the request recorded for that path.
                Assert.Equal("-1", GuildWorld.Sent(session, "chat/lazyload/", "dir"));

                chat.SelectTab(QLChatPopupBehaviour.Tab.Guild);
                GuildWorld.Field<TMP_InputField>(chat, "_messageInput").text = "Raid at eight?";
                chat.SendChatMessage();

                // Sending is asynchronous: the guild list reaches one message only once the
                // server's answer is applied.
                GameSession.WaitFor("the guild message", () => Di.Resolve<Chat>().GetMessages(Chat.KIND_GUILD, true).Count == 1);
                // The tab is selected again only after the message is in the model, and the slots
                // are counted after that.
                chat.SelectTab(QLChatPopupBehaviour.Tab.Guild);
                Assert.Equal(1, ShownSlots(chat));
                Assert.Equal("guild", GuildWorld.Sent(session, "chat/sendmessage/", "kind"));
                Assert.Equal("12", GuildWorld.Sent(session, "chat/sendmessage/", "target_id"));
                Assert.Equal(777, Di.Resolve<Chat>().GetMessages(Chat.KIND_GUILD, true).Single().SenderID);
                Assert.Equal(string.Empty, GuildWorld.Field<TMP_InputField>(chat, "_messageInput").text);
            }
        }

        /// <summary>
        /// The theory runs once per row: whitespace-only text must raise the empty alert, and text
        /// past the input limit must raise the too-long alert.
        /// </summary>
        [Theory]
        [InlineData("   ", "I_CHAT_EMPTY_MESSAGE")]
        [InlineData("a message far longer than the one hundred and fifty characters the client flags allow in the chat input, written on and on until it passes that limit of the input", "I_CHAT_MESSAGE_TOO_LONG")]
        public void AMessageEmptyOrTooLongIsRefusedWithoutARequest(string text, string alert)
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                var chat = ShowChat();
                chat.SelectTab(QLChatPopupBehaviour.Tab.Global);
                GuildWorld.Field<TMP_InputField>(chat, "_messageInput").text = text;
                chat.SendChatMessage();

                Assert.Equal(alert, GuildWorld.LastAlert());
                // The check runs against the server's recorded requests, so the refusal has to
                // happen before anything is sent.
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "chat/sendmessage/");
            }
        }

        [Fact]
        public void AHeroOutsideAGuildGetsTheGlobalTabForTheGuildOne()
        {
            using (GuildWorld.Start(GuildWorld.Newcomer))
            {
                var chat = ShowChat();
                chat.SelectTab(QLChatPopupBehaviour.Tab.Guild);

                // With no guild, asking for the guild tab leaves the popup on Global, and no guild
                // messages are loaded.
                Assert.Equal(QLChatPopupBehaviour.Tab.Global, chat.CurrentTab);
                Assert.Empty(Di.Resolve<Chat>().GetMessages(Chat.KIND_GUILD, true));
            }
        }
    }
}

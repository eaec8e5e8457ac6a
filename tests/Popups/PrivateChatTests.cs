/*
 * Starting a private chat with hero 901 opens the ChatPrivate popup. The test waits for his one
 * stored message and for an avatar that carries his ID. It then ends an edit of the input field by
 * hand and checks the chat/sendmessage/ request's fields and the second message that follows.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Popups.Tests
{
    public class PrivateChatTests
    {
        // A private chat started with Kara (901): her avatar heads the chat, her message is loaded,
        // and the message the hero types is sent to her when he ends editing the input.
        [Fact]
        public void APrivateMessageIsSentWhenTheInputIsDone()
        {
            using (var session = PopupsWorld.Start())
            {
                Di.Resolve<Chat>().StartPrivateChat(901);

                var chat = PopupsWorld.Shown<GenericPopupBehaviour>(PopupType.ChatPrivate);
                Assert.NotNull(chat);
                // The private message count must reach 1, the message loaded for 901.
                GameSession.WaitFor("his message", () => Di.Resolve<Chat>().GetPrivateMessages(901, true).Count == 1);
                GameSession.WaitFor("his avatar", () => chat.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true) != null);
                // The avatar's _heroID field is read by its name.
                Assert.Equal(901, PopupsWorld.Get<int>(chat.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true), "_heroID"));
                var input = chat.GetComponentInChildren<TMPInputFieldHelper>();
                // The text is set first because onEndEdit hands the input's current text to its
                // listeners.
                input.TmpInputField.text = "See you at the gate";
                input.TmpInputField.onEndEdit.Invoke(input.TmpInputField.text);

                GameSession.WaitFor("the chat/sendmessage/ request", () => session.Server.Requests.Any(r => r.Path == "chat/sendmessage/"));
                // Single requires that exactly one send request went out.
                var sent = session.Server.Requests.Single(r => r.Path == "chat/sendmessage/");
                Assert.Equal("private", sent.Fields["kind"]);
                Assert.Equal("901", sent.Fields["target_id"]);
                Assert.Equal("See you at the gate", sent.Fields["msg"]);
                // The count rises from 1 to 2 once the sent message has been added to the chat's
                // store.
                GameSession.WaitFor("the sent message", () => Di.Resolve<Chat>().GetPrivateMessages(901, true).Count == 2);
            }
        }
    }
}

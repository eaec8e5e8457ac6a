/*
 * Opens the chat popup as a guild member and polls the clock's label until its text reads "UTC "
 * followed by the current UTC time.
 */
using System;
using Network.Tests;
using Questland;
using TMPro;
using Xunit;

namespace Guild.Tests
{
    public class ChatClockTests
    {
        [Fact]
        public void TheChatsClockShowsTheUtcTimeAfterItsPrefix()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                var clock = GuildWorld.ShowPopup<QLChatPopupBehaviour>(PopupType.Chat).GetComponentInChildren<ChatClock>();
                // The expected text is rebuilt on every poll, so a minute turning over during the
                // wait cannot leave it stale.
                var label = GuildWorld.Field<TMP_Text>(clock, "_currentTimeLabel");

                // The layout's format: the text in brackets, then the time in braces.
                GameSession.WaitFor("the chat's clock", () => label.text == "UTC " + DateTime.UtcNow.ToString("dd/MM HH:mm"));
            }
        }
    }
}

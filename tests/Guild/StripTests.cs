/*
 * Opens the world screen, loads the global chat, shows the hidden social bar, and checks that the
 * chat strip's avatar and the first assigned social strip's avatar got their hero ids and
 * textures. The waits keep the order: chat messages, then an assigned strip, then the avatar
 * texture.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Guild.Tests
{
    public class StripTests
    {
        [Fact]
        public void TheChatAndSocialStripsShowTheHeroesAvatars()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                // The world screen holds the chat strip and the social bar.
                var world = GuildWorld.ShowScreen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World);
                var chat = world.GetComponentInChildren<QLChatMinimizedBehaviour>(true);
                var social = world.GetComponentInChildren<QLSocialBarBehaviour>(true);
                // Starting at -1 lets the wait tell an answer with zero messages, count 0, from no
                // answer yet.
                int received = -1;
                Di.Resolve<Chat>().LazyLoad(0, Chat.KIND_GLOBAL, "0", true, (success, error, count) => received = count);
                GameSession.WaitFor("the global chat's messages", () => received >= 0);

                // The world screen shows the bar; it starts hidden.
                social.gameObject.SetActive(true);
                var strips = social.GetComponentsInChildren<QLSocialBarStripBehaviour>(true);
                // The strips are found with includeInactive set, and assignment arrives later, so
                // the test waits for any strip to have a hero.
                GameSession.WaitFor("a social strip's hero", () => strips.Any(s => s.Assigned));

                // The newest message's sender, Newt, and the looter, Vel, get their (blank) avatars.
                var avatar = chat.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true);
                GameSession.WaitFor("the sender's avatar", () => GuildWorld.Field<RawImage>(avatar, "_rawImage").texture != null);
                // 950 is the id of the newest message's sender.
                Assert.Equal(950, GuildWorld.Field<int>(avatar, "_heroID"));
                var looter = strips.First(s => s.Assigned);
                // The social bar's HeroId is unsigned, hence 903u.
                Assert.Equal(903u, GuildWorld.Field<SocialBar>(looter, "_socialBarData").HeroId);
                Assert.NotNull(GuildWorld.Field<RawImage>(looter, "_avatarImage").texture);
            }
        }
    }
}

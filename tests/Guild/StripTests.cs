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
        /// <summary>A part of the world screen's layout: a blank one holding its script, shown.</summary>
        private static T Layout<T>(System.Action<T> wire) where T : MonoBehaviour
        {
            var part = Prefabs.Create(typeof(T));
            wire(part.GetComponent<T>());
            var shown = Object.Instantiate(part);
            return shown.GetComponent<T>();
        }

        [Fact]
        public void TheChatAndSocialStripsShowTheHeroesAvatars()
        {
            using (GuildWorld.Start(GuildWorld.Member))
            {
                // The bottom menu's chat strip: a slot of the global chat with its avatar's place.
                var chat = Layout<QLChatMinimizedBehaviour>(strip =>
                {
                    var slot = Prefabs.Create(typeof(QLChatSlotBehaviour));
                    slot.transform.SetParent(strip.transform, false);
                    slot.SetActive(true);
                    GuildWorld.SetField(slot.GetComponent<QLChatSlotBehaviour>(), "_avatarConfig",
                        new QLHeroInfoAvatarBehaviour.AvatarConfig { Parent = slot.transform });
                    GuildWorld.SetField(strip, "_globalChat", new QLChatSlotBehaviour[] { slot.GetComponent<QLChatSlotBehaviour>() });
                });
                int received = -1;
                Di.Resolve<Chat>().LazyLoad(0, Chat.KIND_GLOBAL, "0", true, (success, error, count) => received = count);
                Assert.True(GameSession.RunUntil(() => received >= 0));

                // The social bar shows the loot of another hero, named in its rarity's colour of the art's palette.
                var palettes = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton;
                if (palettes.fromName("Item_Quality#2") == null)
                {
                    var quality = new PygmyMonkey.ColorPalette.ColorPalette { name = "Item_Quality#2" };
                    for (int i = 0; i < 8; i++) quality.colorInfoList.Add(new PygmyMonkey.ColorPalette.ColorInfo { name = "q" + i, color = Color.white });
                    palettes.colorPaletteList.Add(quality);
                }
                var social = Layout<QLSocialBarBehaviour>(bar =>
                {
                    bar.gameObject.AddComponent<CanvasGroup>();
                    // Each strip fades through its own canvas group and moves by its own rect.
                    var strip = GuildWorld.Field<QLSocialBarStripBehaviour>(bar, "_socialStripPrefab");
                    GuildWorld.SetField(strip, "_cachedRectTransform", strip.GetComponent<RectTransform>());
                    GuildWorld.SetField(strip, "_cachedCanvasGroup", strip.gameObject.AddComponent<CanvasGroup>());
                    GuildWorld.SetField(bar, "_showOnScreens", new[] { GameMaster.Switcher.CurrentScreen });
                });
                // The world screen shows the bar; it starts hidden.
                social.gameObject.SetActive(true);
                var strips = social.GetComponentsInChildren<QLSocialBarStripBehaviour>(true);
                Assert.True(GameSession.RunUntil(() => strips.Any(s => s.Assigned)));

                // The newest message's sender, Newt, and the looter, Vel, get their (blank) avatars.
                var avatar = chat.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true);
                Assert.True(GameSession.RunUntil(() => GuildWorld.Field<RawImage>(avatar, "_rawImage").texture != null));
                Assert.Equal(950, GuildWorld.Field<int>(avatar, "_heroID"));
                var looter = strips.First(s => s.Assigned);
                Assert.Equal(903u, GuildWorld.Field<SocialBar>(looter, "_socialBarData").HeroId);
                Assert.NotNull(GuildWorld.Field<RawImage>(looter, "_avatarImage").texture);
            }
        }
    }
}

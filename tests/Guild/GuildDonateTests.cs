using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class GuildDonateTests
    {
        /// <summary>The donations page of the guild house screen.</summary>
        private static QLGuildDonate ShowDonations()
        {
            return GuildWorld.ShowScreen<QLGuildHousePanel>(SceneSwitcher.GameplayScreen.GuildHouse).GetComponentInChildren<QLGuildDonate>();
        }

        [Fact]
        public void TheHeroDonatesGoldToTheGuildTreasury()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                // Leaving the guild house marks its donation badge seen: a test before may have left it.
                GameplaySettings.GuildDonationsBadgeSeen.Delete();
                session.Send(new GuildGetGuildRequest(12));
                var page = ShowDonations();
                Assert.True(Di.Resolve<GuildTreasures>().CanDonateGuild());
                var slots = GuildWorld.Field<Transform>(page, "_slotsParent").GetComponentsInChildren<QLGuildDonateRewardSlot>();
                Assert.Equal(2, slots.Length);

                slots[0].OnClickDonate();
                // The game takes the gold at once; the server's answer marks the tier done.
                Assert.Equal(4000, GameMaster.Hero.Stats.Money.Basic);
                GameSession.WaitFor("the donation's answer", () => Di.Resolve<GuildTreasures>().Get(1).IsDonateDone());
                Assert.Equal("1", GuildWorld.Sent(session, "guild/treasuredonate/", "treasure_id"));
                // One tier a day: the guild asks for no more.
                Assert.False(Di.Resolve<GuildTreasures>().CanDonateGuild());
            }
        }

        [Fact]
        public void ATierTheHeroCannotPayIsNotSent()
        {
            using (var session = GuildWorld.Start(GuildWorld.Member))
            {
                session.Send(new GuildGetGuildRequest(12));
                var page = ShowDonations();
                var gemsTier = GuildWorld.Field<Transform>(page, "_slotsParent").GetComponentsInChildren<QLGuildDonateRewardSlot>()[1];

                // 500 gems asked, 100 held.
                gemsTier.OnClickDonate();
                EngineLoop.RunFrame();

                Assert.False(Di.Resolve<GuildTreasures>().Get(2).CanDonate());
                Assert.Equal(100, GameMaster.Hero.Stats.Money.Premium);
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "guild/treasuredonate/");
            }
        }
    }
}

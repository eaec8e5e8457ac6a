using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using Xunit;

namespace Guild.Tests
{
    public class GuildSearchTests
    {
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        [Fact]
        public void ANewcomerSearchesWithTheFilterAndJoinsAPublicGuild()
        {
            using (var session = GuildWorld.Start(GuildWorld.Newcomer))
            {
                var panel = GuildWorld.ShowScreen<QLGuildChoicePanelBehaviour>(SceneSwitcher.GameplayScreen.GuildChoice);
                var grid = Field<QLLoopGrid>(Field<QLGuildSearchBehviour>(panel, "_guildSearchBehaviour"), "_grid");
                GameSession.RunUntil(() => grid.ItemsCount() > 0);

                // A hero outside a guild searches with the filter on and full guilds left out.
                Assert.Equal("0", GuildWorld.Sent(session, "guild/searchguild/", "include_full"));
                Assert.Equal("3", GuildWorld.Sent(session, "guild/searchguild/", "type"));
                Assert.Equal(3, grid.ItemsCount());

                var ironOaths = grid.GetCreatedBehaviours().Cast<QLGuildSlotBehaviour>().First();
                ironOaths.SendJoinRequest();
                GameSession.RunUntil(() => GameMaster.Hero.Stats.GuildID > 0);

                Assert.Equal("12", GuildWorld.Sent(session, "guild/sendjoinrequest/", "guild_id"));
                Assert.Equal(12, GameMaster.Hero.Stats.GuildID);
            }
        }
    }
}

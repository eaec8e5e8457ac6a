using Questland;
using Xunit;

namespace Guild.Tests
{
    public class EventTopPlayersTests
    {
        private static TopEventRankingPlayerData Player(uint id, string name, SubeventType type)
        {
            return new TopEventRankingPlayerData { Id = id, Name = name, GuildShortcut = "IRO", SubEventType = type };
        }

        [Fact]
        public void TheEventKeepsOneTopPlayerPerSubEventTheLatestWinning()
        {
            var topPlayers = new TopEventRankingPlayers();

            // A batch of answers as the server sends them: two for the trade sub-event.
            topPlayers.MultiDataAddStart();
            topPlayers.Data.Container.Add(Player(901, "Aska", SubeventType.Trade));
            topPlayers.Data.Container.Add(Player(777, "Borin", SubeventType.Trade));
            topPlayers.Data.Container.Add(Player(902, "Tomm", SubeventType.SpendPremium));
            topPlayers.MultiDataAddEnd();

            Assert.Equal("Borin", topPlayers.GetTopPlayerBySubEventType(SubeventType.Trade).Name);
            Assert.Equal(902u, topPlayers.GetTopPlayerBySubEventType(SubeventType.SpendPremium).HeroId);
            // A sub-event nobody ranks in yet has no top player.
            Assert.Null(topPlayers.GetTopPlayerBySubEventType(SubeventType.TopupPremium));
        }
    }
}

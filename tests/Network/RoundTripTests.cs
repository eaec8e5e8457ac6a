using Questland;
using Xunit;

namespace Network.Tests
{
    public class RoundTripTests
    {
        [Fact]
        public void ClientInit_FillsTheWorldsHero()
        {
            using (var session = new GameSession("data"))
            {
                var request = session.Send(new ClientInitRequest());

                Assert.True(request.IsSucces());
                Assert.Equal("Aldra", GameMaster.Hero.Stats.Name);
                Assert.Equal(12, (int)GameMaster.Hero.Stats.Level);
                Assert.Contains(session.Server.Requests, r => r.Path == "client/init/");
            }
        }
    }
}

/*
 * Round trips through GameSession. A ClientInitRequest answered from a data folder fills the hero.
 * An ItemPutOnRequest passed to the NetworkManager queue is counted as waiting and sent with its
 * form fields. Its callback receives the same instance, and its answer rewrites the item.
 */
using System.Linq;
using Questland;
using Xunit;

namespace Network.Tests
{
    public class RoundTripTests
    {
        [Fact]
        public void ClientInit_FillsTheWorldsHero()
        {
            // This test loads "data" rather than "Network/data", which the next test uses.
            using (var session = new GameSession("data"))
            {
                var request = session.Send(new ClientInitRequest());

                Assert.True(request.IsSucces());
                Assert.Equal("Aldra", GameMaster.Hero.Stats.Name);
                Assert.Equal(12, (int)GameMaster.Hero.Stats.Level);
                Assert.Contains(session.Server.Requests, r => r.Path == "client/init/");
            }
        }

        [Fact]
        public void ItemPutOn_IsQueuedSentWithItsFieldsAndItsAnswerRefillsTheItem()
        {
            using (var session = new GameSession("Network/data"))
            {
                session.Send(new ClientInitRequest());
                var request = new ItemPutOnRequest(9003, GearItem.EquipedPlace.Collection1, 2);
                ItemPutOnRequest answered = null;

                GameMaster.Network.SendRequest(request, r => answered = r);
                // Right after SendRequest, the request still counts as waiting in the queue.
                Assert.Equal(1, GameMaster.Network.RequestsToSendCount());
                GameSession.WaitFor("the answer to item/puton/", () => answered != null);

                var sent = session.Server.Requests.Last(r => r.Path == "item/puton/");
                Assert.Equal("9003", sent.Fields["itemID"]);
                // Collection1 is sent as collectionNO 2, and the slot argument 2 as slotNO.
                Assert.Equal("2", sent.Fields["collectionNO"]);
                Assert.Equal("2", sent.Fields["slotNO"]);
                // req_id is the request's own Id, and token is the value the init answer set.
                Assert.Equal(request.Id.ToString(), sent.Fields["req_id"]);
                Assert.Equal("tok-7f3", sent.Fields["token"]);

                Assert.Same(request, answered);
                Assert.True(request.Parsed);
                // Level 6 and attack 20 are read after the answer has been parsed.
                var item = GameMaster.World.Items.GetItem(9003);
                Assert.Equal(GearItem.EquipedPlace.Collection1, item.Data.EquippedOn);
                Assert.Equal(6, item.Data.Level);
                Assert.Equal(20f, item.GetStat(GearItem.StatType.Attack));
            }
        }
    }
}

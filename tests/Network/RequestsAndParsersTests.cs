/*
 * Sends real request classes through a GameSession loaded from Network/data and checks, on the
 * server's record, the paths and form fields each class builds. It then checks that
 * ClientInitRequest's answer fills the hero, templates, items and lists. It also covers the
 * NetworkManager queue's order and the dropping of waiting requests after a failure. Last, it
 * checks the error types given for failing or unknown answers. A failure raises the reload alert,
 * which each test waits for and dismisses through the ServerErrorTests helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using Questland;
using Tornelia.Stone.Network;
using UnityEngine;
using Xunit;

namespace Network.Tests
{
    public class RequestsAndParsersTests
    {
        // The values of a field in the order sent (a repeated "name[]" field keeps each one).
        private static string[] Values(ServerRequest request, string field)
        {
            // Splits the url-encoded body on & and =, unescapes both sides, and keeps every value
            // whose name matches, so a repeated array field comes back with all its values in
            // order.
            return request.Body.Split('&').Select(p => p.Split('='))
                .Where(p => Uri.UnescapeDataString(p[0]) == field).Select(p => Uri.UnescapeDataString(p[1])).ToArray();
        }

        [Fact]
        public void RequestClasses_BuildTheirUrlsAndFieldsFromTheirArguments()
        {
            using (var session = new GameSession("Network/data"))
            {
                session.Send(new ShopSellRequest(new List<long> { 5, 7 }));
                session.Send(new BarbershopBuyMultiRequest(new List<int> { 4, 9 }, 2, 3));
                session.Send(new ItemSendGiftBoxRequest(new Dictionary<int, int> { { 11, 2 }, { 12, 5 } }, 9100));
                session.Send(new ClientOpenScreenRequest(SceneSwitcher.GameplayScreen.EventsPanelNew));

                // The game's own requests (a static data check) may come between.
                var paths = new[] { "shops/sell/", "barbershop/buymulti/", "item/sendgiftbox/", "client/openscreen/" };
                // Only the four expected paths are kept, and they must appear in the order they
                // were sent.
                var sent = session.Server.Requests.Where(r => paths.Contains(r.Path)).ToList();
                Assert.Equal(paths, sent.Select(r => r.Path));
                Assert.Equal(new[] { "5", "7" }, Values(sent[0], "itemIDs[]"));
                Assert.Equal(new[] { "4", "9" }, Values(sent[1], "productIDs[]"));
                // BarbershopBuyMultiRequest(products, 2, 3) sends 3 as skinColor and 2 as
                // hairColor.
                Assert.Equal(("3", "2"), (sent[1].Fields["skinColor"], sent[1].Fields["hairColor"]));
                Assert.Equal("9100", sent[2].Fields["item_id"]);
                // The gift dictionary is sent as two parallel arrays, keys in hero_ids[] and
                // values in amounts[], pairing 11 with 2 and 12 with 5.
                Assert.Equal(new[] { "11", "12" }, Values(sent[2], "hero_ids[]"));
                Assert.Equal(new[] { "2", "5" }, Values(sent[2], "amounts[]"));
                // EventsPanelNew is sent as the text events_new.
                Assert.Equal("events_new", sent[3].Fields["type"]);
                // Every request carries req_id and client_platform in addition to its own fields.
                Assert.All(sent, r => Assert.True(r.Fields.ContainsKey("req_id") && r.Fields.ContainsKey("client_platform")));
            }
        }

        [Fact]
        public void Parsers_FillTheHeroItemsTemplatesAndListsFromAnAnswer()
        {
            using (var session = new GameSession("Network/data"))
            {
                Assert.True(session.Send(new ClientInitRequest()).IsSucces());

                var stats = GameMaster.Hero.Stats;
                Assert.Equal(15, stats.GetFinalStat(HeroCharacteristics.Stat.Strength));
                // StatPrices is indexed by stat and then by level: strength costs 100 at level 11
                // and 150 at level 12.
                Assert.Equal(new[] { 100, 150 }, new[] { 11, 12 }.Select(l => GameMaster.Hero.Data.StatPrices[(int)HeroCharacteristics.Stat.Strength][l]));

                var vest = GameMaster.World.ItemTemplates.GetTemplate(2002);
                Assert.Equal("Leather Vest", vest.Data.Name);
                // The vest template gives a base defence of 20 and 3 per level.
                Assert.Equal((20, 3), (vest.Data.Stats.Defense, vest.Data.StatIncements.Defense));

                var worn = GameMaster.World.Items.GetItem(9002);
                Assert.Equal(GearItem.EquipedPlace.Hero, worn.Data.EquippedOn);
                Assert.Equal(1, worn.Data.Amount);
                Assert.Equal(20f, worn.GetStat(GearItem.StatType.Defence));
                Assert.Equal(18f, GameMaster.World.Items.GetItem(9003).GetStat(GearItem.StatType.Attack));

                // A list parser: the string, the null and the empty entry add nothing.
                Assert.Equal(new[] { "Borin", "Zog" }, GameMaster.World.NPCs.Data.Container.Select(n => n.Name).OrderBy(n => n));
                Assert.Equal("Zog", GameMaster.World.NPCs.GetByType(NPCType.Goblin).Data.Name);
                // A bare value goes to the parser's own reading: the token the next requests carry.
                Assert.Equal("tok-7f3", GameplaySettings.DeviceToken.Get());
            }
        }
    

        [Fact]
        public void RequestQueue_SendsAForcedRequestFirst_AndDropsTheWaitingOnesWhenOneFails()
        {
            using (var session = new GameSession("Network/data"))
            {
                var answered = new List<string>();
                // Two requests are queued normally, and the third gets true as its last argument.
                // That third request is answered first.
                GameMaster.Network.SendRequest(new ClientOpenScreenRequest(SceneSwitcher.GameplayScreen.EventsPanelNew), r => answered.Add(r.URL()));
                GameMaster.Network.SendRequest(new ShopSellRequest(null), r => answered.Add(r.URL()));
                GameMaster.Network.SendRequest(new ItemSendGiftBoxRequest(new Dictionary<int, int>(), 1), r => answered.Add(r.URL()), true);
                GameSession.WaitFor("the three answers", () => answered.Count == 3);
                Assert.Equal(new[] { "item/sendgiftbox/", "client/openscreen/", "shops/sell/" }, answered);
                // The server's record, filtered to these paths, follows the same order as the
                // answers, so the third request was also sent first.
                Assert.Equal(answered, session.Server.Requests.Select(r => r.Path).Where(answered.Contains));

                // BankGetRequest fails as a ServerError, and the JourneyReloadRequest queued
                // behind it is dropped. Its callback never runs, the queue ends up empty, and the
                // server never sees journey/reload/.
                var failing = new BankGetRequest();
                GameMaster.Network.SendRequest(failing);
                GameMaster.Network.SendRequest(new JourneyReloadRequest(), r => answered.Add(r.URL()));
                ServerErrorTests.WaitForReloadAlert();
                Assert.Equal((HTTPRequest.ErrorType.ServerError, "mising request status"), (failing.Error(), failing.ErrorMessage()));
                Assert.Equal(3, answered.Count);
                Assert.Equal(0, GameMaster.Network.RequestsToSendCount());
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "journey/reload/");
                ServerErrorTests.PressAlertButton();
            }
        }

        [Fact]
        public void Answers_WithListDataAnIgnoredErrorOrAnUnknownStatus()
        {
            using (var session = new GameSession("Network/data"))
            {
                var listData = session.Send(new JourneyReloadRequest());
                // Success is checked only after Parsed has turned true.
                GameSession.WaitFor("the journey list's answer parsed", () => listData.Parsed);
                Assert.True(listData.IsSucces());

                var ignored = session.Send(new JourneyShipsRequest());
                // journey/ships/ fails as InternalServerError and still leads to the reload alert,
                // which is awaited before the next request is sent.
                Assert.Equal((HTTPRequest.ErrorType.InternalServerError, "internal server error"), (ignored.Error(), ignored.ErrorMessage()));
                ServerErrorTests.WaitForReloadAlert();

                var unknown = session.Send(new JourneyListRequest());
                // An unknown status is reported as UnknownStatus, with the status text in the
                // message.
                Assert.Equal((HTTPRequest.ErrorType.UnknownStatus, "status: banana"), (unknown.Error(), unknown.ErrorMessage()));
                // Exactly three journey/ requests were recorded and each was answered, so each was
                // sent once and none was repeated.
                Assert.Equal(3, session.Server.Requests.Count(r => r.Path.StartsWith("journey/")));
                ServerErrorTests.PressAlertButton();
            }
        }
    }
}

/*
 * Checks what the player sees when a request fails. A server error answer is not sent again, and
 * it raises an alert whose reload button brings the game back to the world with a fresh
 * client/init. A request that times out is sent repeatedly until the connection problem alert
 * appears. The internal helpers are shared with RequestsAndParsersTests, which also has to wait
 * for the alert and close it before a test ends.
 */
using System.Linq;
using Questland;
using TMPro;
using Tornelia.Stone.Network;
using UnityEngine;
using Xunit;

namespace Network.Tests
{
    public class ServerErrorTests
    {
        /// <summary>
        /// Reads the _message label of the current popup. It gives an empty string when no popup is
        /// current or when the popup isn't a QLPopupBehaviour, so callers can test Length or
        /// Contains directly.
        /// </summary>
        internal static string AlertText()
        {
            var alert = PopupManager.Instance.GetCurrentPopup() as QLPopupBehaviour;
            return alert != null ? alert.transform.Find("_message").GetComponent<TextMeshProUGUI>().text : string.Empty;
        }

        internal static void PressAlertButton()
        {
            // The player's tap on the alert's first button.
            Heroes.Tests.HeroPagesTests.Tap(PopupManager.Instance.GetCurrentPopup().GetComponentInChildren<QLButtonLoader>());
            // Returns only once the reload has finished and no popup is current any more.
            GameSession.WaitFor("the reload to end, its alert closed", () => !Questland.NetworkManager.IsReloading && PopupManager.Instance.GetCurrentPopup() == null);
        }

        // The alert that a failed request's reload shows once the game is cleaned up.
        internal static void WaitForReloadAlert()
        {
            // Both conditions must hold: the reload has started and the alert shows text.
            GameSession.WaitFor("the reload's alert", () => Questland.NetworkManager.IsReloading && AlertText().Length > 0);
        }

        [Fact]
        public void AnErrorAnswer_IsNotRetried_ShowsTheServerErrorAlert_AndItsButtonReloadsBackToTheWorld()
        {
            using (var session = new GameSession("Network/data"))
            {
                // The hero's world, where the request fails.
                session.Send(new ClientInitRequest());
                // The world screen is shown first, so the return to it after the reload can be
                // checked.
                Heroes.Tests.HeroWorld.ShowScreen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World);
                var request = session.Send(new JourneyCollectRequest(77));

                // The 500 answer is typed as ServerError and keeps the server's own message.
                Assert.Equal(HTTPRequest.ErrorType.ServerError, request.Error());
                Assert.Equal(500, request.HttpCode);
                Assert.Equal("journey already collected", request.ErrorMessage());
                var title = Lexicon.Get(LexiconTags.T_SERVER_ERROR);
                var message = Lexicon.Get(LexiconTags.I_SERVER_ERROR_MESSAGE, request.ErrorMessage());
                // The alert must hold the localized title and the message built with the server's
                // text as its argument.
                GameSession.WaitFor("the server error alert", () => AlertText().Contains(title) && AlertText().Contains(message));
                Assert.True(Questland.NetworkManager.IsReloading);
                // Assert.Single shows that the failed collect was sent once and not retried.
                var sent = Assert.Single(session.Server.Requests, r => r.Path == "journey/collect/");
                Assert.Equal("77", sent.Fields["journeyID"]);

                Assert.Equal(Lexicon.Get(LexiconTags.B_RELOAD), PopupManager.Instance.GetCurrentPopup().GetComponentInChildren<QLButtonContent>().transform.Find("_buttonText").GetComponent<TextMeshProUGUI>().text);
                // Counts client/init/ requests before the tap, because the reload must add exactly
                // one.
                var inits = session.Server.Requests.Count(r => r.Path == "client/init/");
                PressAlertButton();
                // A larger limit of 60 is passed here, for the reload through the loading screen.
                GameSession.WaitFor("the world", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.World && !GameMaster.Switcher.DuringTransition(), 60);
                // the world the reload's loading screen reached, the hero loaded again
                Assert.Equal(inits + 1, session.Server.Requests.Count(r => r.Path == "client/init/"));
            }
        }

        [Fact]
        public void ARequestThatTimesOut_IsRetriedUntilTheConnectionProblemAlert()
        {
            // The shared default timeout is set to one second for this test and restored in
            // finally.
            var timeout = WebRequestFactory.Default.Timeout;
            WebRequestFactory.Default.Timeout = new WebTimeout { TotalSeconds = 1 };
            try
            {
                using (var session = new GameSession("Network/data"))
                {
                    var request = new ClientWakeUpRequest();

                    GameMaster.Network.SendRequest(request);

                    GameSession.WaitFor("the network problem", () => GameMaster.Network.NetworkProblem());
                    var title = Lexicon.GetByTextTag("T_CONNECTION_PROBLEM");
                    // The larger limit of 45 leaves room for the repeated attempts.
                    GameSession.WaitFor("the connection problem alert", () => AlertText().Contains(title), 45);
                    Assert.Contains(Lexicon.GetByTextTag("I_CHECK_NETWORK_SETTINGS"), AlertText());
                    // Once the attempts run out, the error is TooManyRetries. Every attempt
                    // reached the server with the same req_id, so the same request was sent again
                    // each time.
                    Assert.Equal(HTTPRequest.ErrorType.TooManyRetries, request.Error());
                    var sent = session.Server.Requests.Where(r => r.Path == "client/wakeup/").ToList();
                    Assert.True(sent.Count > 1);
                    Assert.All(sent, r => Assert.Equal(request.Id.ToString(), r.Fields["req_id"]));
                    PressAlertButton();
                }
            }
            finally
            {
                WebRequestFactory.Default.Timeout = timeout;
            }
        }
    }
}

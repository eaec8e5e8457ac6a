using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class ReportTests
    {
        // The reporter the controller made from its prefab, switched on as its layout is saved.
        private static BugReporterBehaviour Reporter()
        {
            var reporter = (GameObject)EventsWorld.Get(BugReporterController.Instance, "_reporterGameObject");
            reporter.SetActive(true);
            return reporter.GetComponent<BugReporterBehaviour>();
        }

        private static void Type(object component, string field, string text)
        {
            ((TMP_InputField)EventsWorld.Get(component, field)).text = text;
        }

        // The server's client flags turn the bug reporter on; a report with a title and the
        // tester's name goes to the server with the description the reporter writes around it.
        [Fact]
        public void BugReportIsSentWhenTheServerTurnsTheReporterOn()
        {
            using (var session = EventsWorld.Start())
            {
                var reporter = Reporter();
                Assert.True(BugReporterController.Enabled);
                Type(reporter, "_name", "tester");
                Type(reporter, "_description", "the map is empty");
                reporter.OnClickSend();
                Type(reporter, "_title", "Empty map");
                reporter.OnClickSend();
                GameSession.WaitFor("the client/reportbug/ request", () => session.Server.Requests.Any(r => r.Path == "client/reportbug/"));

                var sent = session.Server.Requests.Where(r => r.Path == "client/reportbug/").ToList();
                Assert.Single(sent);
                Assert.Equal("Empty map", sent[0].Fields["title"]);
                Assert.Contains("hero name: Aldra", sent[0].Fields["description"]);
                Assert.Contains("the map is empty", sent[0].Fields["description"]);
                Assert.Equal("", ((TMP_InputField)EventsWorld.Get(reporter, "_title")).text);
            }
        }

        // Asked for a review, a player who would rather write gets the feedback form: the
        // message goes to the server and the popup is not offered again; "remind me" keeps it.
        [Fact]
        public void AppReviewFeedbackIsSentAndNotAskedAgain()
        {
            using (var session = EventsWorld.Start())
            {
                CrossRegionSettings.AppReviewPopupShowed.Set(false);
                var popup = EventsWorld.ShowPopup<QLAppReviewPopup>(PopupType.AppReview);

                popup.OnClickRemind();
                Assert.False(CrossRegionSettings.AppReviewPopupShowed.Get());
                Assert.True(CrossRegionSettings.AppReviewPopupTimestamp.Get() > 0);

                popup.OnClickNo();
                Type(popup, "_inputMessage", "More pets please");
                Type(popup, "_inputEmail", "aldra@example.org");
                popup.OnClickSend();
                GameSession.WaitFor("the user/feedback/ request", () => session.Server.Requests.Any(r => r.Path == "user/feedback/"));

                var sent = session.Server.Requests.Single(r => r.Path == "user/feedback/");
                Assert.Equal("More pets please", sent.Fields.Values.First(v => v.StartsWith("More")));
                Assert.True(CrossRegionSettings.AppReviewPopupShowed.Get());
            }
        }
    }
}

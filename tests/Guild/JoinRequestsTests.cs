/*
 * Fills guild 12's answer with 55 join requests and opens them from the management panel. It then
 * drags the list's scroll view one row at a time to the bottom. The grid creates only 50 row
 * behaviours for 55 items, so the test checks that the rows cycle through every request. It also
 * checks that the visible rows stay exactly one slot height apart, and that no error or exception
 * is logged. The log handler is attached only while the session runs and is always removed in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    public class JoinRequestsTests
    {
        // Borin's guild with 55 join requests (R1 to R55): the manage part's join requests list them
        // on 50 rows, five to the view's height; dragged down a row at a time, the rows turn through
        // the rest, each a slot below another, to the 55th at the bottom of the view.
        [Fact]
        public void DraggingDownTheJoinRequestsShowsEveryRequestToTheLast()
        {
            // DataWith edits the member's stored guild/getguild answer: the join list is cleared
            // and refilled with heroes 2001 to 2055, named R1 to R55.
            var data = GameSession.DataWith(GuildWorld.Member, "guild/getguild", answer =>
            {
                var requests = answer["guilds_list"][0]["join_requests"].AsArray();
                requests.Clear();
                for (var i = 1; i <= 55; i++)
                    requests.Add(JsonNode.Parse("{\"hero_id\":" + (2000 + i) + ",\"name\":\"R" + i + "\",\"level\":16,\"power\":21000,\"created_at\":1765615000}"));
            });
            var errors = new List<string>();
            // Both errors and exceptions are collected, since either would show a row failing to
            // bind.
            Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            using (var session = GuildWorld.Start(data))
            {
                // It is attached after the session has started, so startup logs are not counted.
                Application.logMessageReceived += log;
                try
                {
                    session.Send(new GuildGetGuildRequest(12));
                    var choice = GuildWorld.ShowScreen<QLGuildChoicePanelBehaviour>(SceneSwitcher.GameplayScreen.GuildChoice);
                    choice.ToggleGuildManagement();
                    GuildWorld.Field<QLManageGuild>(choice, "_manageGuild").ManageJoinRequests();
                    GameSession.WaitFor("the join requests", () => PopupManager.Instance.IsPopupVisible(PopupType.GuildJoinRequests));
                    var popup = UnityEngine.Object.FindObjectsOfType<QLGuildJoinRequestsPopupBehaviour>().Single(p => p.gameObject.activeInHierarchy);
                    var grid = GuildWorld.Field<QLLoopGrid>(popup, "_grid");
                    var scroll = popup.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
                    var view = (RectTransform)scroll.transform;
                    // 55 items with 50 created rows means the grid must reuse rows while
                    // scrolling.
                    GameSession.WaitFor("the requests' rows", () => grid.ItemsCount() == 55 && grid.CreatedBehavioursCount == 50);
                    // The requests of the rows in the view, top down.
                    Func<List<MonoBehaviour>> inView = () => grid.GetCreatedBehaviours().Where(r => r.gameObject.activeSelf
                            && Mathf.Abs(view.InverseTransformPoint(r.transform.position).y) < view.rect.height / 2)
                        .OrderByDescending(r => r.transform.position.y).ToList();
                    // A row's name comes from its private _name label.
                    Func<List<string>> names = () => inView().Select(r => GuildWorld.Field<TMPro.TextMeshProUGUI>(r, "_name").text).ToList();
                    Assert.Equal(new[] { "R1", "R2", "R3", "R4", "R5" }, names());
                    // The set gathers every name seen at any scroll position; the final check
                    // compares it with R1 to R55.
                    var seen = new HashSet<string>(names());
                    // In a Unity ScrollRect a vertical position of 0 is the bottom; the small
                    // margin ends the loop despite float rounding.
                    while (scroll.verticalNormalizedPosition > 0.001f)
                    {
                        // Each drag moves by one slot height, using the drag helper of another
                        // test class.
                        Heroes.Tests.ItemDetailsTests.Drag(scroll, new Vector2(0, grid.GetSlotHeight()));
                        // Two frames are run after each drag before the rows are read.
                        EngineLoop.RunFrame();
                        EngineLoop.RunFrame();
                        seen.UnionWith(names());
                        var rows = inView().Select(r => r.transform.position.y).ToList();
                        // rows runs top down, so Skip(1).Zip pairs each row with the one above it.
                        // The upper y minus the lower y must equal the slot height to 3 decimals:
                        // no gap, overlap or duplicate.
                        Assert.All(rows.Skip(1).Zip(rows), r => Assert.Equal(grid.GetSlotHeight(), r.Second - r.First, 3));
                    }
                    // At the bottom the view shows the last five requests.
                    Assert.Equal(new[] { "R51", "R52", "R53", "R54", "R55" }, names());
                    Assert.Equal(Enumerable.Range(1, 55).Select(i => "R" + i).OrderBy(n => n), seen.OrderBy(n => n));
                    // Checked last, so a binding error anywhere during the scroll fails the test.
                    Assert.Empty(errors);
                }
                finally
                {
                    // Detaching in finally keeps a failed assert from leaving the handler on later
                    // tests.
                    Application.logMessageReceived -= log;
                }
            }
        }
    }
}

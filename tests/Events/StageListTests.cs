/*
 * Builds a battle location of sixty stages by editing the client/init data before the world
 * starts. It opens the stage list from the battle map and checks which stage rows lie inside the
 * scroll view at its top and at its bottom. Errors and exceptions logged by the engine during the
 * run are collected through Application.logMessageReceived and must be none at the end. The
 * handler is removed in finally, so it never outlives the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class StageListTests
    {
        // The Whispering Forest of sixty stages, opened from its button on the battle map: its stage
        // list's view, five rows high, shows its first five stages; scrolled to its end, the last five,
        // the sixtieth at the bottom.
        [Fact]
        public void AChapterOfSixtyStagesScrollsToItsLastStage()
        {
            GameplaySettings.TestDots.Set(false);
            var data = GameSession.DataWith("Events/data", "client/init", init =>
            {
                // The first location's stages object is keyed by stage number and already holds
                // stage 1; stages 2 to 60 are added with ids of 100 plus their number, so stage 60
                // has id 160.
                var stages = init["static_battle_locations"][0]["stages"].AsObject();
                for (var no = 2; no <= 60; no++)
                    stages[no.ToString()] = JsonNode.Parse("{\"id\":" + (100 + no) + ",\"battle_location_id\":1,\"stage_no\":" + no + ",\"name\":\"S" + no
                        + "\",\"energy\":[3,5,8],\"daily_limit\":10,\"rewards\":{\"exp\":[10,20,30],\"gold\":[5,10,15]}}");
            });
            var errors = new List<string>();
            Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            using (EventsWorld.Start(data))
            {
                Application.logMessageReceived += log;
                try
                {
                    var map = EventsWorld.Show<QLBattleMapBehaviour>(SceneSwitcher.GameplayScreen.BattleMap);
                    map.GetComponentsInChildren<QLBattleButtonBehaviour>(true)[0].ButtonSelected();
                    QLStageListBehaviour list = null;
                    // Polls until an active forest list exists and its grid holds all 60 items.
                    GameSession.WaitFor("the forest's stages", () => (list = UnityEngine.Object.FindObjectsOfType<QLStageListBehaviour>().FirstOrDefault(l => l.gameObject.activeInHierarchy
                        && l.GetLocationType() == BattleLocationType.Forest)) != null && ((QLLoopGrid)EventsWorld.Get(list, "_grid")).ItemsCount() == 60);
                    var grid = (QLLoopGrid)EventsWorld.Get(list, "_grid");
                    var scroll = (ScrollRectEx)EventsWorld.Get(list, "_vertivalView");
                    var view = (RectTransform)scroll.transform;
                    // The stage numbers of the rows in the view, top down.
                    Func<List<string>> inView = () => grid.GetCreatedBehaviours().Where(s => s.gameObject.activeSelf
                            && Mathf.Abs(view.InverseTransformPoint(s.transform.position).y) < view.rect.height / 2)
                        .OrderByDescending(s => s.transform.position.y).Select(s => ((TMPro.TextMeshProUGUI)EventsWorld.Get(s, "_stageNumber")).text).ToList();
                    Assert.Equal(new[] { "1", "2", "3", "4", "5" }, inView());
                    // Zero is the bottom of a vertical scroll rect, which is the end of the list.
                    scroll.verticalNormalizedPosition = 0;
                    // Two frames let the scroll settle and the loop grid place its reused rows.
                    for (var i = 0; i < 2; i++)
                        EngineLoop.RunFrame();
                    Assert.Equal(new[] { "56", "57", "58", "59", "60" }, inView());
                    // Closing the popups and running one more frame lets any error from closing
                    // the list be logged before the check.
                    PopupManager.Instance.CloseAllPopups();
                    EngineLoop.RunFrame();
                    Assert.Empty(errors);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                }
            }
        }
    }
}

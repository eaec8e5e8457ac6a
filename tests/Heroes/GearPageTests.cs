using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The gear page of a bag of more than fifty items.</summary>
	public class GearPageTests
	{
		// Heroes/data's hero with 59 more helms in her bag (room for 70): 62 unworn gear items. The page
		// lists all 62 on 50 icons; dragging down the page a row at a time turns the icons through the
		// rest, a row of five a slot below another, each row in view with its items.
		[Fact]
		public void DraggingDownTheGearPageShowsEveryItemPastTheFiftieth()
		{
			var data = GameSession.DataWith("Heroes/data", "client/init", init =>
			{
				init["hero"]["maxInventorySize"] = 70;
				for (var id = 9200; id < 9259; id++)
					init["items_list"].AsArray().Add(JsonNode.Parse("{\"a\":[" + id + ",2001,501,\"hero\",501,1],\"wear\":[\"0\",1,0]}"));
			});
			var errors = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
			using (HeroWorld.Start(data))
			{
				Application.logMessageReceived += log;
				try
				{
					var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
					panel.SwitchToGear();
					var gear = panel.GetComponentsInChildren<QLInventoryPanelBehaviour>(true).Single(p => HeroWorld.Get<InventoryType>(p, "_type") == InventoryType.Gear);
					var grid = HeroWorld.Get<QLLoopGrid>(gear, "_grid");
					var view = HeroWorld.Get<ScrollRectEx>(gear, "_verticalView");
					Func<List<QLItemIcon>> icons = () => grid.GetCreatedBehaviours().Where(s => s.gameObject.activeSelf).Cast<QLItemIcon>().Where(i => i.Item != null).ToList();
					GameSession.WaitFor("the gear", () => grid.ItemsCount() == 62 && icons().Count == 50);
					Assert.Equal(50, grid.CreatedBehavioursCount);
					var seen = new HashSet<long>(icons().Select(i => i.Item.ID));
					var items = HeroWorld.Get<List<object>>(grid, "_items");
					var place = (RectTransform)view.transform;
					// The first row's height in the grid; the rows lie a slot (20) below another.
					var first = grid.transform.InverseTransformPoint(icons().Single(i => i.Item == items[0]).transform.position).y;
					// A row a drag down to the page's end: each row lying (even partly) within the view shows
					// its five items (the last row its two) at its place.
					while (view.verticalNormalizedPosition > 0.001f)
					{
						ItemDetailsTests.Drag(view, new Vector2(0, 20));
						for (var i = 0; i < 2; i++)
							EngineLoop.RunFrame();
						seen.UnionWith(icons().Select(i => i.Item.ID));
						for (var row = 0; row * 5 < items.Count; row++)
						{
							var y = grid.transform.TransformPoint(new Vector3(0, first - 20 * row)).y;
							var inView = place.InverseTransformPoint(new Vector3(0, y)).y;
							if (inView - 10 < place.rect.yMax && inView + 10 > place.rect.y)
								Assert.All(items.Skip(row * 5).Take(5), item => Assert.Contains(icons(), i => i.Item == item && Mathf.Abs(i.transform.position.y - y) < 0.01f));
						}
					}
					Assert.Equal(9258, icons().Last().Item.ID);
					Assert.Equal(GameMaster.Hero.Gear.GetInventoryItemIdsByType(InventoryType.Gear, InventorySort.None).OrderBy(id => id), seen.OrderBy(id => id));
					HeroWorld.LeaveScreen();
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

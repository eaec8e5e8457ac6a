using System.Collections.Generic;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Screens.Tests
{
	public class BankTests
	{
		/// <summary>
		/// The city's bank button opens the bank on its page: the gold stored up to the bank's capacity
		/// (client/init's bank: 900 gold, full), which its collect button takes, telling the server, whose
		/// answer empties the bank.
		/// </summary>
		[Fact]
		public void TheCitysBankButton_ShowsTheStoredGold_AndItsCollectButtonSendsItsRequest()
		{
			using (var session = ScreensWorld.Start())
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				var city = ScreensWorld.Screen<QLCityPanelBehaviour>(SceneSwitcher.GameplayScreen.City, () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.City));
				var panel = ScreensWorld.Screen<QLBankPanelNew>(SceneSwitcher.GameplayScreen.BankNew,
					() => city.transform.Find("_buttonBank/_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
				var bank = panel.GetComponentInChildren<BankTabBehaviour>();
				Assert.True(bank.gameObject.activeInHierarchy);
				GameSession.WaitFor("the bank's gold", () => ScreensWorld.Text(bank, "_storedValue") == "900");

				QLButton collect = null;
				GameSession.WaitFor("the collect button", () => (collect = bank.transform.Find("_collectButton").GetComponentInChildren<QLButton>()) != null && collect.IsEnabled);
				var tap = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(collect.gameObject, tap, ExecuteEvents.pointerDownHandler);
				ExecuteEvents.Execute(collect.gameObject, tap, ExecuteEvents.pointerUpHandler);
				Assert.NotNull(ScreensWorld.Sent(session, "bank/getgold/"));
				// the server's answer: the bank emptied
				GameSession.WaitFor("the bank emptied", () => ScreensWorld.Text(bank, "_storedValue") == "0");
				Assert.Equal(1250 + 900, GameMaster.Hero.Stats.Money.Basic);
				Application.logMessageReceived -= log;
				Assert.Empty(thrown);
			}
		}
	}
}

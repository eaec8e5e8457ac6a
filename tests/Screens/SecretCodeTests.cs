using System.Text.Json.Nodes;
using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class SecretCodeTests
	{
		// Aldra's code was used 7 times by others, whose tiers are at 5, 10 and 20; she used 1 code of
		// others, whose tiers are at 1 and 3. Each page's bars measure its points against its own
		// tiers: 7 of 10 on her code's page, 1 of 3 on the friends' codes' page, whose section bar
		// stands in the first of its two tiers, full.
		[Fact]
		public void EachPagesProgressBarsMeasureItsPointsAgainstItsOwnTiers()
		{
			var data = GameSession.DataWith("Screens/data", "client/init", init =>
			{
				init["hero"]["secret_code"] = "abcdef";
				init["hero"]["secret_codes_byothers"] = 7;
				init["hero"]["secret_codes_byme"] = 1;
				init["static_secretcode_rewards_byothers"] = JsonNode.Parse("[{\"req_score\": 5, \"rewards\": {\"gold\": 100}},"
					+ " {\"req_score\": 10, \"rewards\": {\"gold\": 200}}, {\"req_score\": 20, \"rewards\": {\"gold\": 300}}]");
				init["static_secretcode_rewards_byme"] = JsonNode.Parse("[{\"req_score\": 1, \"rewards\": {\"gold\": 50}}, {\"req_score\": 3, \"rewards\": {\"gold\": 60}}]");
			});
			using (ScreensWorld.Start(data))
			{
				try
				{
					var panel = ScreensWorld.Screen<QLSecretCodePanelBehaviour>(SceneSwitcher.GameplayScreen.SecretCode,
						() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SecretCode));
					System.Func<string, float> bar = name => panel.transform.Find(name).GetComponent<QLProgressBar>().Value;
					Assert.Equal(0.7f, bar("_myCodeHorizontalProgress"), 3);
					Assert.Equal(1f / 3f, bar("_otherCodeHorizontalProgress"), 3);
					Assert.Equal(0.5f - 0.075f, bar("_otherCodeVerticalProgress"), 3);
				}
				finally
				{
					GameMaster.World.SecretCodes.Clean();
				}
			}
		}
	}
}

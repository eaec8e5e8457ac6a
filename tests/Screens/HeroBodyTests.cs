/*
 * After the wake-up answer, the guild tent screen must render the hero into its texture. A body of
 * the Dwarf race must then exist in the scene.
 */
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Screens.Tests
{
	public class HeroBodyTests
	{
		[Fact]
		public void ADwarfsBodyLoads_AndTheGuildTentShowsIt()
		{
			using (var session = ScreensWorld.Start())
			{
				// The wake-up answer unlocks the guild and brings the fame levels' perks.
				Assert.True(session.Send(new ClientWakeUpRequest()).IsSucces());
				var tent = ScreensWorld.Screen<QLGuildTentPanel>(SceneSwitcher.GameplayScreen.GuildTent,
					() => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildTent));

				var picture = tent.transform.Find("_heroTexture").GetComponent<RawImage>();
				// The raw image's texture stays null until the hero's picture has been rendered.
				GameSession.WaitFor("the hero's picture", () => picture.texture != null);
				// Any BodyBehaviour in the scene may satisfy this check, not only the tent's own.
				Assert.Contains(Object.FindObjectsOfType<BodyBehaviour>(), body => body.Race == HeroCharacteristics.Race.Dwarf);
			}
		}
	}
}

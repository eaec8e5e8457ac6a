/*
 * Drives the barber shop and checks what leaving it sends: a new hair part and skin colour go in
 * barbershop/buymulti/, and a change of sex goes in user/changesex/. Leaving unchanged sends
 * neither. Sent reads a field's values from a request body, and the hero's body is checked after
 * the answer.
 */
using System;
using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The look changed in the barber shop and bought when the hero leaves it.</summary>
	public class LookTests
	{
		/// <summary>
		/// Sent unescapes the whole body, splits it on '&amp;' and returns the value of every pair
		/// with that name, so a repeated field such as productIDs[] yields all its values.
		/// </summary>
		static string[] Sent(GameServerStandIn.LocalGameServer server, string path, string field)
		{
			// Single makes the helper fail if the path was requested more than once.
			var body = Uri.UnescapeDataString(server.Requests.Single(r => r.Path == path).Body);
			return body.Split('&').Where(p => p.StartsWith(field + "=")).Select(p => p.Substring(field.Length + 1)).ToArray();
		}

		[Fact]
		public void PickingHairAndSkinThenLeavingBuysTheNewLook()
		{
			using (var session = HeroWorld.Start())
			{
				var shop = HeroWorld.ShowScreen<QLBarberShopPanelBehaviour>(SceneSwitcher.GameplayScreen.BarberShop);
				// The hair tab is open: a slot for each of her hair parts; the crest is tapped, then the
				// light skin in the skin colour tab.
				var crest = shop.GetComponentsInChildren<QLBodyPartSlot>().Single(s => s.GetPartId() == 7);
				// Selecting the crest's icon picks part 7 as the new hair.
				crest.GetComponentInChildren<QLItemIcon>().ItemSelected();
				var tabs = HeroWorld.Get<System.Collections.Generic.List<QLBarberShopTab>>(shop, "_tabs");
				// tabs[1] is the skin colour tab.
				shop.OpenTab(tabs[1]);
				shop.GetComponentsInChildren<QLBodyColorSlot>().Single(s => s.ColorIndex == 0).ItemSelected();

				// Leaving the shop is what sends the purchase; picking alone sends nothing.
				HeroWorld.LeaveScreen();
				GameSession.WaitFor("the barbershop/buymulti/ request", () => session.Server.Requests.Any(r => r.Path == "barbershop/buymulti/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());

				Assert.Contains("7", Sent(session.Server, "barbershop/buymulti/", "productIDs[]"));
				// 3 is the hair she had before, so the old part is not bought again.
				Assert.DoesNotContain("3", Sent(session.Server, "barbershop/buymulti/", "productIDs[]"));
				// Her skin turned light, her hair colour kept.
				Assert.Equal("0", Sent(session.Server, "barbershop/buymulti/", "skinColor").Single());
				Assert.Equal("1", Sent(session.Server, "barbershop/buymulti/", "hairColor").Single());
				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "user/changesex/");
				// The answer's look.
				Assert.Equal(7, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair));
				Assert.Equal(0, GameMaster.Hero.Body.GetBodyColorIndex());
			}
		}

		[Fact]
		public void ChangingSexInTheBarberShopSendsTheChangeOfSex()
		{
			using (var session = HeroWorld.Start())
			{
				var shop = HeroWorld.ShowScreen<QLBarberShopPanelBehaviour>(SceneSwitcher.GameplayScreen.BarberShop);
				// The hero starts female; the switch makes him male.
				shop.OnClickFemaleSwitch();
				HeroWorld.LeaveScreen();
				GameSession.WaitFor("the user/changesex/ request", () => session.Server.Requests.Any(r => r.Path == "user/changesex/"));
				GameSession.WaitFor("its answer", () => !GameMaster.Network.IsRequestInProgress());

				// His parts: the only male hair and beard there are.
				Assert.Equal(new[] { "12", "4" }, Sent(session.Server, "user/changesex/", "productIDs[]").OrderByDescending(int.Parse));
				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "barbershop/buymulti/");
				Assert.Equal(HeroCharacteristics.Gender.Male, GameMaster.Hero.Stats.Gender);
			}
		}

		[Fact]
		public void LeavingTheBarberShopUnchangedSendsNothing()
		{
			using (var session = HeroWorld.Start())
			{
				HeroWorld.ShowScreen<QLBarberShopPanelBehaviour>(SceneSwitcher.GameplayScreen.BarberShop);
				HeroWorld.LeaveScreen();
				// A predicate that never holds makes RunUntil use up its 0.3 limit, giving any
				// late request time to appear before its absence is checked.
				GameSession.RunUntil(() => false, 0.3);

				Assert.DoesNotContain(session.Server.Requests, r => r.Path == "barbershop/buymulti/" || r.Path == "user/changesex/");
				// Hair index 3 is her look before the shop, unchanged.
				Assert.Equal(3, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair));
			}
		}
	}
}

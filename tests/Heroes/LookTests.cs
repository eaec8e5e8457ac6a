using Network.Tests;
using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>Job 6: the look bought in the barber shop and a change of sex, sent as the barber shop sends them.</summary>
	public class LookTests
	{
		[Fact]
		public void BuyingAHaircutSendsThePartsAndColoursAndTheAnswerChangesTheLook()
		{
			using (var session = HeroWorld.Start())
			{
				Assert.Equal(3, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair));

				Assert.True(session.Send(new BarbershopBuyMultiRequest(new System.Collections.Generic.List<int> { 7 }, 2, 1)).IsSucces());

				var buy = session.Server.Requests.Find(r => r.Path == "barbershop/buymulti/");
				Assert.Equal("7", buy.Fields["productIDs[]"]);
				Assert.Equal("2", buy.Fields["hairColor"]);
				Assert.Equal("1", buy.Fields["skinColor"]);
				Assert.Equal(7, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair));
				Assert.Equal(2, GameMaster.Hero.Body.GetHairColorIndex());
				// What the answer didn't name stays.
				Assert.Equal(2, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Eyes));
			}
		}

		[Fact]
		public void ChangingSexTurnsTheHeroMaleWithTheNewLook()
		{
			using (var session = HeroWorld.Start())
			{
				Assert.Equal(HeroCharacteristics.Gender.Female, GameMaster.Hero.Stats.Gender);

				Assert.True(session.Send(new ChangeSexRequest(new System.Collections.Generic.List<int> { 12 }, 4, 1)).IsSucces());

				Assert.Equal("12", session.Server.Requests.Find(r => r.Path == "user/changesex/").Fields["productIDs[]"]);
				Assert.Equal(HeroCharacteristics.Gender.Male, GameMaster.Hero.Stats.Gender);
				Assert.Equal(12, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair));
				Assert.Equal(4, GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.FacialHair));
			}
		}
	}
}

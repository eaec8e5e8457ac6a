using Questland;
using Xunit;

namespace GameTests.Shops
{
	/// <summary>
	/// The wallet check every shop, chest and spin purchase makes before it sends its request.
	/// </summary>
	public class CurrencyRulesTests
	{
		[Fact]
		public void APriceIsPaidOnlyWhenBothAmountsCoverIt()
		{
			var wallet = new Currency(500, 20);

			Assert.True(wallet.IsEnough(new Currency(500, 20)));
			Assert.False(wallet.IsEnough(new Currency(501, 0)));
			Assert.False(wallet.IsEnough(0, 21));
		}

		[Fact]
		public void TenOpeningsCostTenTimesBothAmounts()
		{
			var price = new Currency(120, 3) * 10;

			Assert.Equal(1200, price.Basic);
			Assert.Equal(30, price.Premium);
			Assert.False(new Currency(1199, 30).IsEnough(price));
		}
	}
}

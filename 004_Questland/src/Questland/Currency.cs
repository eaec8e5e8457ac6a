namespace Questland
{
	/// <summary>
	/// Holds the in-game currency amount
	/// </summary>
	public class Currency
	{
		/// <summary>
		/// Both amounts are fixed at construction; arithmetic always returns a new instance.
		/// </summary>
		private readonly SecureInt _basic;
		private readonly SecureInt _premium;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Questland.Currency"/> class.
		/// </summary>
		/// <param name="basic">Basic currency amount</param>
		/// <param name="premium">Premium currency amount</param>
		public Currency(int basic, int premium)
		{
			_basic = basic;
			_premium = premium;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Questland.Currency"/> class with zero amounts
		/// </summary>
		public Currency() : this(0, 0)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the basic currency amount
		/// </summary>
		public int Basic { get { return _basic; } }

		/// <summary>
		/// Gets the premium currency amount
		/// </summary>
		public int Premium { get { return _premium; } }

		#endregion

		#region Methods
		/// <summary>
		/// Determines if this instance has enough currency to complete a purchase of the specified price.
		/// </summary>
		/// <returns><c>true</c> if this instance has enough currency; otherwise, <c>false</c>.</returns>
		/// <param name="price">Price of the purchase</param>
		public bool IsEnough(Currency price)
		{
			// Both amounts must cover the price, so an equal price counts as enough, and a
			// negative price component always passes its check.
			return (price.Basic <= Basic) && (price.Premium <= Premium);
		}

		/// <summary>
		/// Determines if this instance has enough currency to complete a purchase of the specified price.
		/// </summary>
		/// <returns><c>true</c> if this instance has enough currency; otherwise, <c>false</c>.</returns>
		/// <param name="baseCurrency">Price of the purchase, basic</param>
		/// <param name="premiumCurrency">Price of the purchase, premium</param>
		public bool IsEnough(int baseCurrency, int premiumCurrency)
		{
			// Same check as the Currency overload, just taking the two price amounts directly.
			Currency price = new Currency(baseCurrency, premiumCurrency);
			return (price.Basic <= Basic) && (price.Premium <= Premium);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Questland.Currency"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Questland.Currency"/>.</returns>
		public override string ToString()
		{
			return string.Format("[Currency: Basic={0}, Premium={1}]", Basic, Premium);
		}
		#endregion


        /// <summary>
        /// Scales both amounts, e.g. (10, 2) * 3 gives (30, 6); int multiplication can overflow
        /// silently when unchecked.
        /// </summary>
        public static Currency operator *(Currency currency, int multiply)
        {
            return new Currency(currency.Basic * multiply, currency.Premium * multiply);
        }
    }
}

/*
 * Holds one product's details as plain public fields. ToString renders each field on its own
 * labelled line, and Copy makes a new instance with the same values.
 */
using System.Text;

namespace Questland
{
    public class StoreProduct
    {
        public Store.ProductType ProductType;

        public string ID;

        public string Name;

        public string Description;

        /// <summary>
        /// Kept as text; PremiumStoreProduct.GetPrice parses it with the invariant culture, so it
        /// needs a dot decimal point to produce a price.
        /// </summary>
        public string Price;

        public string CurrencySymbol;

        public string CurrencyCode;

        public string FormattedPrice;

        public string CountryCode;

        public override string ToString()
        {
            // AppendLine with a null string adds only the line break, so null fields show as empty
            // labels.
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append( "type: " );
            stringBuilder.AppendLine( ProductType.ToString() );

            stringBuilder.Append( "id: " );
            stringBuilder.AppendLine( ID );

            stringBuilder.Append( "name: " );
            stringBuilder.AppendLine( Name );

            stringBuilder.Append( "description: " );
            stringBuilder.AppendLine( Description );

            stringBuilder.Append( "price: " );
            stringBuilder.AppendLine( Price );

            stringBuilder.Append( "currency symbol: " );
            stringBuilder.AppendLine( CurrencySymbol );

            stringBuilder.Append( "currency code: " );
            stringBuilder.AppendLine( CurrencyCode );

            stringBuilder.Append( "formatted price: " );
            stringBuilder.AppendLine( FormattedPrice );

            stringBuilder.Append( "country code: " );
            stringBuilder.AppendLine( CountryCode );

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Copies all nine fields; the copy shares the string instances, which cannot change, so
        /// editing one object's fields does not affect the other.
        /// </summary>
        public StoreProduct Copy()
        {
            return new StoreProduct()
            {
                CountryCode = CountryCode,
                ID = ID,
                CurrencySymbol = CurrencySymbol,
                CurrencyCode = CurrencyCode,
                Description = Description,
                FormattedPrice = FormattedPrice,
                Name = Name,
                Price = Price,
                ProductType = ProductType
            };
        }
    }
}

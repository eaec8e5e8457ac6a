/*
 * Buys a barber shop body part: the id given to the constructor is stored and posted as the
 * productID form field to the buy endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class BarberShopBuyBodyPartRequest : HTTPRequest
    {
        private const string TAG_PART_ID = "productID";
        private readonly int _partID;

        public BarberShopBuyBodyPartRequest(int partID) : base(true)
        {
            _partID = partID;
        }

        public override string URL()
        {
            return "barbershop/buy/";
        }

        public override StoneWWWForm POSTParams()
        {
            StoneWWWForm form = new StoneWWWForm();
            // The id is sent as its decimal string, for example 12 becomes "12".
            form.AddField(TAG_PART_ID, _partID.ToString());
            return form;
        }
    }
}

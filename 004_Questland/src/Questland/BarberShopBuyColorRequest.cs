/*
 * Buys a skin and hair color pair at the barber shop. Both ints from the constructor are stored
 * and posted together as skinColor and hairColor form fields to the buycolor endpoint.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class BarberShopBuyColorRequest : HTTPRequest
    {
        private const string TAG_SKIN_COLOR = "skinColor";
        private const string TAG_HAIR_COLOR = "hairColor";
        private readonly int _skinColor;
        private readonly int _hairColor;

        public BarberShopBuyColorRequest(int skinColor, int hairColor) : base(true)
        {
            _skinColor = skinColor;
            _hairColor = hairColor;
        }

        public override string URL()
        {
            return "barbershop/buycolor/";
        }

        public override StoneWWWForm POSTParams()
        {
            StoneWWWForm form = new StoneWWWForm();
            // Both fields go into every request, so one color cannot be sent without the other.
            form.AddField(TAG_SKIN_COLOR, _skinColor.ToString());
            form.AddField(TAG_HAIR_COLOR, _hairColor.ToString());
            return form;
        }
    }
}

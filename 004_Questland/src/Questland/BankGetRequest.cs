/*
 * Request to the bank get endpoint. It sends no fields and sets WaitForServerResponse.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class BankGetRequest : HTTPRequest
    {
        public BankGetRequest() : base(true)
        {
            WaitForServerResponse = true;
        }

        public override string URL()
        {
            return "bank/get/";
        }
    }
}

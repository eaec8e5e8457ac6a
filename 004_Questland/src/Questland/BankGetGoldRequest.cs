/*
 * Request to the bank gold endpoint. It posts no fields and sets WaitForServerResponse before it
 * is sent.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class BankGetGoldRequest : HTTPRequest
    {
        public BankGetGoldRequest() : base(true)
        {
            WaitForServerResponse = true;
        }

        public override string URL()
        {
            return "bank/getgold/";
        }
    }
}

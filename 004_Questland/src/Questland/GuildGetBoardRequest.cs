/*
 * Describes a request for the guild board at guild/getboard/; it uses the parameterless base
 * constructor and waits for the server's response.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class GuildGetBoardRequest : HTTPRequest {

       public GuildGetBoardRequest() {
            WaitForServerResponse = true;
        }

        public override string URL() {
            return "guild/getboard/";
        } 

    }
}

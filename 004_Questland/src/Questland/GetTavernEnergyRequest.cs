using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Takes the tavern's energy stew: the server adds its energy to the hero, and the answer
    /// carries the hero's new energy and the stew's next time.
    /// </summary>
    public class GetTavernEnergyRequest : HTTPRequest {
        public GetTavernEnergyRequest() : base(true) {
        }

        public override string URL() {
            return "user/gettavernenergy/";
        }
    }
}

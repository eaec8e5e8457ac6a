using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// Gets current daily dungeon boss.
    /// POST bosses/getdailydungeonboss/
    /// Response:
    ///   OK 500
    ///   OK 536 (initialize update)
    ///   Fail
    /// </summary>
    public class BossesGetDailyDungeonBossRequest : HTTPRequest {
        /// <summary>
        /// It takes no parameters and sends no form fields.
        /// </summary>
        public BossesGetDailyDungeonBossRequest() {
        }

        public override string URL() {
            return "bosses/getdailydungeonboss/";
        }
    }
}

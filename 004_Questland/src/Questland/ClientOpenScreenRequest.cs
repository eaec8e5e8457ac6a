using Tornelia.Stone.Network;


namespace Questland {
    /// <summary>
    /// Client sends information that a player opened given screen in the game.
    /// </summary>
    public class ClientOpenScreenRequest : HTTPRequest {
        // parameters fields
        private const string TAG_SCREEN_TYPE = "type";
        readonly string _gameplayScreenName;


        public ClientOpenScreenRequest(SceneSwitcher.GameplayScreen gameplayScreen) {
            // The screen name is mapped once, at construction.
            _gameplayScreenName = ServerDictionary.GetGameplayScreenName(gameplayScreen);
        }


        public override string URL() {
            return "client/openscreen/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            form.AddField(TAG_SCREEN_TYPE, _gameplayScreenName, false);
            return form;
        }
    }
}

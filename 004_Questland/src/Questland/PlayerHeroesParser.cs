/*
 * Replaces the world's player hero list on each batch, copying the id, token and player id of each
 * hero. Afterwards it shows the hero choice unless the intro is running or still due.
 */
using System.Collections.Generic;

namespace Questland
{
    public class PlayerHeroesParser : Tornelia.Stone.Network.Parser<PlayerHero, PlayerHeroData>
    {
        private const string TAG_ID = "id";
        private const string TAG_TOKEN = "token";
        private const string TAG_PLAYER_HERO_ID = "player_id";

        protected override void ParseData(Dictionary<string, object> data, PlayerHeroData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_TOKEN, data, ref storage.Token);
            TryParseType(TAG_PLAYER_HERO_ID, data, ref storage.PlayerID);
        }

        public override void NotifyFinished()
        {
            // The hero choice is not shown while the intro plays or when it still has to run.
            if (!IntroBehaviour.Running && !IntroBehaviour.ShouldRunIntro)
            {
                GameMaster.World.PlayerHeroes.ShowHeroesToChoose();
            }
        }

        protected override void BeforParseMultiple()
        {
            // All existing heroes are removed before the batch. Unlike the news parsers, this
            // override doesn't call the base BeforParseMultiple.
            GameMaster.World.PlayerHeroes.RemoveAllObjects();
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<PlayerHero, PlayerHeroData> GetMultipleContainer()
        {
            return GameMaster.World.PlayerHeroes;
        }
    }
}

/*
 * Fills challenge craft progress entries in GameMaster.World.ChallengeCrafts.Progresses from list
 * records. Index 0 holds the ID, index 1 the sub-challenge progress and index 2 the crafts done.
 * When parsing finishes, it raises NewChallengeCraftsProgressInfo so listeners can refresh.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class HeroChallengeCraftsParser: Parser<ChallengeCraftProgress, ChallengeCraftProgressData>
    {
        protected override MultiDataContainer<ChallengeCraftProgress, ChallengeCraftProgressData> GetMultipleContainer()
        {
            return GameMaster.World.ChallengeCrafts.Progresses;
        }

        protected override void ParseData(List<object> data, ChallengeCraftProgressData storage)
        {
            // Each field is parsed independently, so a record shorter than three elements still
            // fills the fields it has.
            TryParseFromList(0, data, ref storage.ID);
            TryParseFromList(1, data, ref storage.SubChallengeProgress);
            TryParseFromList(2, data, ref storage.CraftsDone);
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewChallengeCraftsProgressInfo);
        }

        protected override void ParseData(Dictionary<string, object> data, ChallengeCraftProgressData storage)
        {
        }
    }
}

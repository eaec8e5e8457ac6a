/*
 * Holds the game hints that a data container builds from GameHintData, and returns copies of the
 * current list.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class GameHints : MultiDataContainer<GameHint, GameHintData>
    {
        public List<GameHint> GetAll()
        {
            return new List<GameHint>(Objects);
        }

        /// <summary>
        /// Two hint records count as the same when their texts are equal; a.Text must not be null.
        /// </summary>
        protected override bool AreSame(GameHintData a, GameHintData b)
        {
            return a.Text.Equals(b.Text);
        }

        protected override GameHint Create(GameHintData data)
        {
            return DataObject<GameHintData>.Create<GameHint>(data);
        }
    }
}

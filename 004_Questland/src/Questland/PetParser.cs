/*
 * Declares protected tag names for pet fields and spell stats, which subclasses can use. It also
 * has a Parse method that returns null for any input, and as a parser of the Null types its
 * ParseData does nothing.
 */
using System.Collections.Generic;

namespace Questland
{
    public class PetParser : Tornelia.Stone.Network.Parser<Tornelia.Stone.Network.NullRevertible, Tornelia.Stone.Network.NullData>
    {
        protected const string TAG_SPIN_PET_NAME = "name";
        protected const string TAG_SPIN_PET_RANK = "rank";
        protected const string TAG_SPIN_PET_QUALITY = "quality";
        protected const string TAG_SPIN_PET_SELECTED = "selected";

        protected const string TAG_SPELL_INFO = "spell_stats";

        #region implemented abstract members of Parser

        /// <summary>
        /// Returns null whatever dictionary is passed, so callers must handle a null Pet.
        /// </summary>
        public Pet Parse(Dictionary<string, object> data)
        {
            return null;
        }

        #endregion

        protected override void ParseData(Dictionary<string, object> data, Tornelia.Stone.Network.NullData storage)
        {
        }
    }
}

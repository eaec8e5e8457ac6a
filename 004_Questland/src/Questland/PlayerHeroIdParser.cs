/*
 * Records in gameplay settings that a hero has been created when the server sends a hero id.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class PlayerHeroIdParser : Parser<NullRevertible, NullData>
    {
        #region implemented abstract members of Parser

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
            string value = string.Empty;
            // The id string itself is not stored. Any payload that converts to a string sets
            // HeroCreated to true; a failed conversion leaves the setting as it was.
            if (data.TryConvert(ref value))
            {
                GameplaySettings.HeroCreated.Set(true);
            }
        }

        public override void NotifyFinished()
        {
        }

        #endregion
    }
}

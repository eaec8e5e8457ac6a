/*
 * User item parser that clears the world's item collection before parsing multiple items.
 */
using Tornelia.Questland;

namespace Questland
{
    public class CorrectedUserItemParser : UserItemParser
    {
        public CorrectedUserItemParser() : base()
        {
        }

        protected override void BeforParseMultiple()
        {
            GameMaster.World.Items.Clean();
        }
    }
}

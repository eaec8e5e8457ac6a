/*
 * Exposes the hint's text, read from its underlying data object.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class GameHint : DataObject<GameHintData>
    {
        public string Text
        {
            get { return Data.Text; }
        }
    }
}

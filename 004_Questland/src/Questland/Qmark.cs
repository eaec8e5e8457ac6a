/*
 * Exposes the type and description of one qmark data entry.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class Qmark : DataObject<QmarkData>
    {
        public QmarkType Type => Data.Type;

        public string Description => Data.Description;
    }
}

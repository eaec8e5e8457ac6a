/*
 * Stores and restores a string-keyed object dictionary, reports whether storing succeeded as a
 * bool, and deletes stored data.
 */
using System.Collections.Generic;

namespace Questland
{
    public interface IStaticDataSerializer
    {
        bool Serialize( Dictionary<string, object> data );

        Dictionary<string, object> Deserialize();

        void DeleteStoredData();
    }
}

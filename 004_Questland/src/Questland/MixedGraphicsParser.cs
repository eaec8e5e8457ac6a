/*
 * Keeps the world's custom graphics store in line with server entries keyed by name. Each entry's
 * url value is stored as its GraphicsID, and the store's cache is reset once a batch is done.
 */
using System.Collections.Generic;

namespace Questland
{
    public class MixedGraphicsParser : Tornelia.Stone.Network.Parser<MixedGraphics, MixedGraphicsData>
    {
        private const string TAG_NAME = "name";
        private const string TAG_URL = "url";

        protected override MixedGraphics GetTargetObject(Dictionary<string, object> data)
        {
            string name = string.Empty;
            // Without a parsable name, no existing object is looked up and null is returned.
            return TryParseType(TAG_NAME, data, ref name) ? GameMaster.World.CustomGraphics.Get(name) : null;
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<MixedGraphics, MixedGraphicsData> GetMultipleContainer()
        {
            return GameMaster.World.CustomGraphics;
        }

        protected override void ParseData(Dictionary<string, object> data, MixedGraphicsData storage)
        {
            TryParseType(TAG_NAME, data, ref storage.Name);
            TryParseType(TAG_URL, data, ref storage.GraphicsID);
        }

        /// <summary>
        /// Raw payloads that are not dictionaries are ignored.
        /// </summary>
        public override void ParseCustom(object data)
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.World.CustomGraphics.ResetCache();
        }
    }
}

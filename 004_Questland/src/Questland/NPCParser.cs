/*
 * Maps server NPC dictionaries to NPCData in the world's NPC store, finding each NPC by unsigned
 * id. After a batch it raises NewNPCs so listeners can react to the changes.
 */
using System.Collections.Generic;

namespace Questland
{
    public class NPCParser : Tornelia.Stone.Network.Parser<NPC, NPCData>
    {
        private const string TagNpcsId = "id";
        private const string TagNpcsName = "name";
        private const string TagNpcsKind = "kind";

        protected override NPC GetTargetObject(Dictionary<string, object> data)
        {
            uint id = 0;
            // When the id is missing, no lookup is made and null is returned.
            return TryParseType(TagNpcsId, data, ref id) ? GameMaster.World.NPCs.GetById(id) : null;
        }

        protected override void ParseData(Dictionary<string, object> data, NPCData storage)
        {
            TryParseType(TagNpcsId, data, ref storage.Id);
            TryParseType(TagNpcsName, data, ref storage.Name);
            // The kind string is turned into an NPCType through ServerDictionary.GetNPCType.
            TryParseEnum(TagNpcsKind, data, ref storage.Type, ServerDictionary.GetNPCType);
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<NPC, NPCData> GetMultipleContainer()
        {
            return GameMaster.World.NPCs;
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.NewNPCs);
        }
    }
}

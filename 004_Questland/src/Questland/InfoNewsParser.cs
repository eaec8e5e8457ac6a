/*
 * Parses info news entries into the world's InfoNewses container, finding each existing entry by
 * its id tag. Text, image IDs and the show timestamp are copied as given. The npc and visit tags
 * are converted into NPCType and Place values through ServerDictionary lookups. Nothing is raised
 * when parsing ends.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class InfoNewsParser : Parser<Info, InfoData>
    {
        private const string TAG_ID = "id";
        private const string TAG_SHOW_TS = "show_ts";
        private const string TAG_TITLE = "title";
        private const string TAG_CONTENTS = "contents";
        private const string TAG_NPC = "npc";
        private const string TAG_IMG = "img";
        private const string TAG_POPUP_IMG = "popup_img";
        private const string TAG_VISIT = "visit";

        /// <summary>
        /// Held as static delegates so every parse hands the same converters to TryParseEnum.
        /// </summary>
        private static ConvertDelegate<NPCType> ConvertToNPCType = ServerDictionary.GetNPCType;
        private static ConvertDelegate<Place> ConvertToPlace = ServerDictionary.GetPlace;

        public InfoNewsParser()
        {
        }

        public override void NotifyFinished()
        {
        }

        protected override MultiDataContainer<Info, InfoData> GetMultipleContainer()
        {
            return GameMaster.World.InfoNewses;
        }

        protected override Info GetTargetObject(Dictionary<string, object> data)
        {
            int id = 0;
            // An entry without an id tag gets no target from here.
            if (TryParseType(TAG_ID, data, ref id))
            {
                return GameMaster.World.InfoNewses.GetInfo(id);
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Field names differ from the tags: contents fills Text, img fills GraphicsID, popup_img
        /// fills PopupGraphicID and show_ts fills TimestampToShowIn.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, InfoData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_CONTENTS, data, ref storage.Text);
            TryParseType(TAG_IMG, data, ref storage.GraphicsID);
            TryParseType(TAG_POPUP_IMG, data, ref storage.PopupGraphicID);
            TryParseType(TAG_TITLE, data, ref storage.Title);
            TryParseType(TAG_SHOW_TS, data, ref storage.TimestampToShowIn);
            TryParseEnum(TAG_NPC, data, ref storage.NpcToSet, ConvertToNPCType);
            TryParseEnum(TAG_VISIT, data, ref storage.VisitPlace, ConvertToPlace);
        }
    }
}

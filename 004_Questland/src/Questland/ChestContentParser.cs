/*
 * Parses chest contents (a chest id plus its item list) and stores them in the world's chest
 * contents container. GetTargetObject reuses the stored content for a known id or creates a new
 * object, and NotifyFinished adds the current target to the container and then clears it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ChestContentParser : Parser<ChestContent, ChestContentData>
    {
        protected const string TAG_ITEMS = "items";
        protected const string TAG_CHEST_ID = "id";
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        public override void NotifyFinished()
        {
            ChestContent targetObject = this.GetTargetObject();
            if (targetObject == null)
                return;
            GameMaster.World.ChestsContents.AddObject(targetObject);
            this.SetTargetObject((ChestContent) null);
        }

        /// <summary>
        /// Looks up existing content by the "id" key. If the key is missing or no content matches,
        /// it creates a new ChestContent and records it as the target.
        /// </summary>
        protected override ChestContent GetTargetObject(Dictionary<string, object> data)
        {
            long id = 0L;
            ChestContent chestContent = Parser<ChestContent, ChestContentData>.TryParseType<long>("id", data, ref id) ? GameMaster.World.ChestsContents.GetContentById(id) : (ChestContent) null;
            if (chestContent == null)
            {
                chestContent = new ChestContent();
                this.SetTargetObject(chestContent);
            }
            return chestContent;
        }

        protected override MultiDataContainer<ChestContent, ChestContentData> GetMultipleContainer()
        {
            return GameMaster.World.ChestsContents;
        }

        /// <summary>
        /// Items are replaced only when an "items" list is present. Without one, the method returns
        /// early and the previous items stay.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, ChestContentData storage)
        {
            Parser<ChestContent, ChestContentData>.TryParseType<int>("id", data, ref storage.ChestId);
            List<object> objectList = Parser<ChestContent, ChestContentData>.ConvertToList("items", data);
            if (objectList == null)
                return;
            storage.Items.Clear();
            // Items are built from template entries by the template reward parser, and the whole
            // list is swapped in after the clear.
            storage.Items.AddRange((IEnumerable<ItemData>) this._templateRewardParser.ParseMultipleItems(objectList, true));
        }
    }
}

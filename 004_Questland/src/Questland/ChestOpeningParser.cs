/*
 * Parses the outcome of a chest opening into Draw objects: a main item, belt items and extra
 * items. The draws collect in a lazily created Draws container, which NotifyFinished sends with
 * ChestRewardReady and then drops, so each opening starts with a fresh container.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ChestOpeningParser : Parser<Draw, DrawData>
    {
        private Draws _draws;
        private const string TAG_BELT = "belt";
        private const string TAG_MAIN = "main";
        private const string TAG_EXTRA = "extra";
        private readonly TemplateRewardParser _templateParser = new TemplateRewardParser();

        public override void NotifyFinished()
        {
            // The event is raised on the next frame with the current container. Nulling _draws
            // afterwards means the next GetMultipleContainer call creates a new one.
            GameMaster.Events.RiseNextFrame(GameEventType.ChestRewardReady, _draws);
            _draws = null;
        }

        /// <summary>
        /// Belt and extra lists are cleared before they are filled, so only this payload remains.
        /// MainItem is always overwritten, even when "main" is missing.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, DrawData storage)
        {
            storage.BeltItems.Clear();
            storage.ExtraItems.Clear();
            storage.MainItem = _templateParser.ParseItem(ConvertToList(TAG_MAIN, data));
            storage.BeltItems.AddRange(_templateParser.ParseMultipleItems(ConvertToList(TAG_BELT, data), true));
            storage.ExtraItems.AddRange(_templateParser.ParseMultipleItems(ConvertToList(TAG_EXTRA, data), true));
        }

        protected override void ParseData(List<object> data, DrawData storage)
        {
        }

        protected override MultiDataContainer<Draw, DrawData> GetMultipleContainer()
        {
            // Lazily creates the Draws container on first use.
            return _draws ?? (_draws = new Draws());
        }
    }
}

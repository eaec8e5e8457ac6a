/*
 * Turns the extra part dropped by an extraction recipe into a GearItem and announces it. ParseData
 * builds the item from the tpl list and keeps it in a field. NotifyFinished raises
 * ExtractExtraPartReceived with it and then clears the field, so each parsed part is announced
 * once.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    // Парсер дополнительной детали, которая выпала в рецепте извлечения
    public class ExtraExtractPartParser : Parser<NullRevertible, NullData>
    {
        private const string TAG_ITEM_TEMPLATE = "tpl";

        private GearItem _itemTemplate;
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        public override void NotifyFinished()
        {
            // Nothing is raised if ParseData has not run since the last notification.
            if (_itemTemplate != null)
            {
                GameMaster.Events.Rise(GameEventType.ExtractExtraPartReceived, _itemTemplate);
                _itemTemplate = null;
            }
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            var templateItemData = _templateRewardParser.ParseItem(ConvertToList(TAG_ITEM_TEMPLATE, data));
            _itemTemplate = DataObject<ItemData>.Create<GearItem>(templateItemData);
        }
    }
}

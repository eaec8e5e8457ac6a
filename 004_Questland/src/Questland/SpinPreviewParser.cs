/*
 * Refills the world's event spin preview with the items listed under items_list. The target is
 * always World.EventSpinPreview, and finishing raises no event.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class SpinPreviewParser : Parser<SpinPreview, SpinPreviewData>
    {
        private const string TAG_ITEMS = "items_list";

        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        public override void NotifyFinished()
        {
        }

        public override SpinPreview GetTargetObject()
        {
            return GameMaster.World.EventSpinPreview;
        }

        protected override void ParseData(Dictionary<string, object> data, SpinPreviewData storage)
        {
            // The list is cleared before AddRange so items from an earlier preview do not pile up.
            storage.ItemsInSpin.Clear();
            storage.ItemsInSpin.AddRange(_templateRewardParser.ParseMultipleItems(ConvertToList(TAG_ITEMS, data), true));
        }
    }
}

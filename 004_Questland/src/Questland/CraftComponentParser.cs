using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class CraftComponentParser : Parser<CraftSlotRequirements, CraftSlotRequirementsData>
    {
        public CraftComponentParser() : base()
        {
        }

        /// <summary>
        /// Entries are positional: amount, template list, boost, enhance, upgrade, quality, slot
        /// flags, required slot, orb stat, set ID.
        /// </summary>
        protected override void ParseData(List<object> data, CraftSlotRequirementsData storage)
        {
            // Most positions are optional per requirement, so missing-data warnings are muted
            // while reading them.
            ServerDictionary.WarnAboutMissingData = false;
            TryParseFromList(0, data, out storage.Amount);
            var templateList = ConvertToList(1, data);
            if (templateList != null)
            {
                // The template arrives wrapped in a list; only its first element is used as the
                // ID.
                TryParseFromList(0, templateList, out storage.TemplateID);
            }
            TryParseFromList(2, data, out storage.BoostLevel);
            TryParseFromList(3, data, out storage.EnhanceLevel);
            TryParseFromList(4, data, out storage.UpgradeLevel);
            TryParseEnumFromList(5, data, out storage.ItemQuality, ServerDictionary.GearItemQuality);
            TryParseFromList(6, data, out storage.GearOnly);
            TryParseFromList(7, data, out storage.OrbOnly);
            TryParseFromList(8, data, out storage.PartOnly);
            TryParseEnumFromList(9, data, out storage.RequairedSlot, ServerDictionary.GearSlot);
            TryParseEnumFromList(10, data, out storage.RequiredOrbStat, ServerDictionary.ItemStat);
            TryParseFromList(11, data, out storage.WearableSetID);

            // Must be restored on every path; an exception above would leave warnings switched off
            // for all later parsers.
            ServerDictionary.WarnAboutMissingData = true;
        }

        protected override void ParseData(Dictionary<string, object> data, CraftSlotRequirementsData storage)
        {
        }
    }
}

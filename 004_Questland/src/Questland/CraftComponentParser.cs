/*
 * Reads one crafting slot requirement from a positional server list into its data object. The
 * dictionary form is accepted but ignored.
 */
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

        protected override void ParseData(List<object> data, CraftSlotRequirementsData storage)
        {
            // Missing-data warnings are turned off while the positions are read, since any of them
            // may be absent. They are turned back on after the last position.
            ServerDictionary.WarnAboutMissingData = false;
            TryParseFromList(0, data, ref storage.Amount);
            // Position 1 is itself a list, and only its first element is taken as the template ID.
            // TemplateID is left unchanged when ConvertToList returns null.
            var templateList = ConvertToList(1, data);
            if (templateList != null)
            {
                TryParseFromList(0, templateList, ref storage.TemplateID);
            }
            TryParseFromList(2, data, ref storage.BoostLevel);
            TryParseFromList(3, data, ref storage.EnhanceLevel);
            TryParseFromList(4, data, ref storage.UpgradeLevel);
            // Positions 5, 9 and 10 hold server values that are mapped to enums through the
            // matching ServerDictionary lookups. The other positions are read as plain values.
            TryParseEnumFromList(5, data, ref storage.ItemQuality, ServerDictionary.GearItemQuality);
            TryParseFromList(6, data, ref storage.GearOnly);
            TryParseFromList(7, data, ref storage.OrbOnly);
            TryParseFromList(8, data, ref storage.PartOnly);
            TryParseEnumFromList(9, data, ref storage.RequairedSlot, ServerDictionary.GearSlot);
            TryParseEnumFromList(10, data, ref storage.RequiredOrbStat, ServerDictionary.ItemStat);
            TryParseFromList(11, data, ref storage.WearableSetID);

            ServerDictionary.WarnAboutMissingData = true;
        }

        protected override void ParseData(Dictionary<string, object> data, CraftSlotRequirementsData storage)
        {
        }
    }
}

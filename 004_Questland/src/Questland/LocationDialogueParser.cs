/*
 * Fills location dialogue records from server dictionaries. GetTargetObject looks up the existing
 * dialogue for the location id. ParseData copies the id and turns each entry of the dialog list
 * into a line with a speaker type, text and screen side. GetMultipleContainer names the world's
 * location dialogue store as the destination. Screen sides are assigned as speakers first appear,
 * so in a two-speaker conversation each speaker keeps one side.
 */
using System.Collections.Generic;

namespace Questland
{
    public class LocationDialogueParser : Tornelia.Stone.Network.Parser<LocationDialogue, LocationDialogueData>
    {
        private const string TAG_ID = "id";
        private const string TAG_DIALOG = "dialog";
        private const string TAG_NPC_TYPE = "npc";
        private const string TAG_NPC_TEXT = "text";

        public override void NotifyFinished()
        {
        }

        protected override LocationDialogue GetTargetObject(Dictionary<string, object> data)
        {
            // Stays 0 if the id key is missing or can't be parsed, and the lookup is then made
            // with id 0.
            int locationId = 0;
            TryParseType(TAG_ID, data, ref locationId);
            return GameMaster.World.LocationDialogues.GetDialogue(locationId);
        }

        protected override void ParseData(Dictionary<string, object> data, LocationDialogueData storage)
        {
            TryParseType(TAG_ID, data, ref storage.Id);
            List<object> list = ConvertToList(TAG_DIALOG, data);
            if (list != null)
            {
                // Each side remembers the first NPC type placed on it; Unknown means that side is
                // still free.
                NPCType leftNpcType = NPCType.Unknown;
                NPCType rightNpcType = NPCType.Unknown;
                for (int i = 0; i < list.Count; i++)
                {
                    // Entries that are not dictionaries are skipped, and no line is added for
                    // them.
                    Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
                    if (dictionary != null)
                    {
                        QLNPCDialogue.Dialogue dialogue = new QLNPCDialogue.Dialogue();
                        TryParseEnum(TAG_NPC_TYPE, dictionary, ref dialogue.Type, ServerDictionary.GetNPCType);
                        TryParseType(TAG_NPC_TEXT, dictionary, ref dialogue.Text);
                        // Example: speakers A, B, A, C give A Left, B Right, then A Left again. C
                        // matches neither side and both sides are taken, so its Position stays at
                        // the Dialogue default.
                        if (leftNpcType == NPCType.Unknown || dialogue.Type == leftNpcType)
                        {
                            leftNpcType = dialogue.Type;
                            dialogue.Position = QLNPCBehaviour.NPCPosition.Left;
                        }
                        else if (rightNpcType == NPCType.Unknown || dialogue.Type == rightNpcType)
                        {
                            rightNpcType = dialogue.Type;
                            dialogue.Position = QLNPCBehaviour.NPCPosition.Right;
                        }
                        storage.Dialogues.Add(dialogue);
                    }
                }
            }
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<LocationDialogue, LocationDialogueData> GetMultipleContainer()
        {
            return GameMaster.World.LocationDialogues;
        }
    }
}

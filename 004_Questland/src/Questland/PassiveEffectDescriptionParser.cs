/*
 * Reads passive battle effect descriptions into the world's battle bonus descriptions store. Each
 * description has an effect enum, a name, a display format and a description text.
 */
using Tornelia.Questland.Battle;
using System.Collections.Generic;

namespace Questland
{
    public class PassiveEffectDescriptionParser : Tornelia.Stone.Network.Parser<PassiveEffectDescription, PassiveEffectDescriptionData>
    {
        private const string PASSIVE_DESCRIPTION_EFFECT = "effect";
        private const string PASSIVE_DESCRIPTION_NAME = "name";
        private const string PASSIVE_DESCRIPTION_FORMAT = "display";
        private const string PASSIVE_DESCRIPTION = "desc";

        protected override void ParseData(Dictionary<string, object> data, PassiveEffectDescriptionData storage)
        {
            // The effect string is mapped through ServerDictionary.GetPassiveEffect. The display
            // key fills Format, and desc fills Description.
            TryParseEnum(PASSIVE_DESCRIPTION_EFFECT, data, ref storage.Effect, ServerDictionary.GetPassiveEffect);
            TryParseType(PASSIVE_DESCRIPTION_NAME, data, ref storage.Name);
            TryParseType(PASSIVE_DESCRIPTION_FORMAT, data, ref storage.Format);
            TryParseType(PASSIVE_DESCRIPTION, data, ref storage.Description);
        }

        /// <summary>
        /// No event is raised after a batch of descriptions.
        /// </summary>
        public override void NotifyFinished()
        {
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<PassiveEffectDescription, PassiveEffectDescriptionData> GetMultipleContainer()
        {
            return GameMaster.World.BattleBonusDescriptions;
        }
    }
}

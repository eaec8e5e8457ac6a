/*
 * Fills the world's Translation table from a dictionary mapping keys to text, then marks
 * translations as parsed and raises LocalizationChanged.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class TranslationParser : Parser<Translation, TranslationData>
    {
        public override void NotifyFinished()
        {
            // IsParsed is set before the event, so listeners already see it as true.
            Translation.IsParsed = true;
            GameMaster.Events.Rise(GameEventType.LocalizationChanged);
        }

        protected override void ParseData(Dictionary<string, object> data, TranslationData storage)
        {
            foreach (var pair in data.Each())
            {
                string translation = string.Empty;
                // Values that do not convert to a string are skipped. A repeated key overwrites
                // the earlier text.
                if (Converter.TryConvert(pair.Value, ref translation))
                {
                    storage.Translations[pair.Key] = translation;
                }
            }
        }

        public override Translation GetTargetObject()
        {
            return GameMaster.World.Translation;
        }
    }
}

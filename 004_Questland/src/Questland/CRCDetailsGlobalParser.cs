/*
 * Takes a single raw server value as the global details checksum: ParseCustom converts it to a
 * string, returns early on null or empty input, and hands it to the world's static data. The
 * dictionary parse and finish notification do nothing.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    internal class CRCDetailsGlobalParser : Parser<NullRevertible, NullData>
    {

        public CRCDetailsGlobalParser()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            
        }

        public override void NotifyFinished()
        {
            
        }

        public override void ParseCustom(object data)
        {
            string globalDetailsCrc = Converter.ConvertToObject(data, typeof(string)) as String;
            if (string.IsNullOrEmpty(globalDetailsCrc))
            {
                return;
            }

            GameMaster.World.StaticData.UpdateCRCDetailsGlobal(globalDetailsCrc);
            // This is checked only after UpdateCRCDetailsGlobal has been given the server value.
            // On a mismatch, this parser takes no action beyond logging the local and server
            // checksums side by side.
            if (GameMaster.World.StaticData.IsUpdateRequired)
            {
                Log.Message(MessageType.Debug,
                    "UPDATE REQUIRED (details crc):",
                    "\nlocal  : ", GameMaster.World.StaticData.CalculatedGlobalDetailsCrc,
                    "\nserver : ", globalDetailsCrc);
            }
        }
    }
}

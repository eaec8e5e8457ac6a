/*
 * Extension methods on ServerType that tell whether a server is a production server and map it to
 * short and long names. All three methods switch over the same nine named values. Production means
 * one of five servers: Veterans, Europe, USA, Asia or Global. Both name lookups log a warning and
 * return an empty string for any value not listed.
 */
using Tornelia.Stone;
using Questland;
using UnityEngine;

namespace Tornelia.Stone.Network
{
    public static class ServerTypeHelper
    {
        /// <summary>
        /// None, Test, Dev, Beta and any unlisted value fall through and return false.
        /// </summary>
        public static bool IsProdServer(this ServerType type)
        {
            switch (type)
            {
                case ServerType.Veterans:
                case ServerType.Europe:
                case ServerType.USA:
                case ServerType.Asia:
                case ServerType.Global:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Short codes do not follow the long names: Veterans maps to eu and Europe to eu2, so both
        /// begin with eu.
        /// </summary>
        public static string GetShortName(this ServerType type)
        {
            switch (type)
            {
                case ServerType.None: return "none";
                case ServerType.Test: return "test";
                case ServerType.Dev: return "dev";
                case ServerType.Beta: return "beta";
                case ServerType.Veterans: return "eu";
                case ServerType.Europe: return "eu2";
                case ServerType.USA: return "us";
                case ServerType.Asia: return "as";
                case ServerType.Global: return "gl";

                default:
                    global::GLog.Warning("unknown server short name");
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the full lowercase name; for example, USA gives usa and Veterans gives veterans.
        /// </summary>
        public static string GetLongName(this ServerType server)
        {
            switch (server)
            {
                case ServerType.None: return "none";
                case ServerType.Test: return "test";
                case ServerType.Dev: return "dev";
                case ServerType.Beta: return "beta";
                case ServerType.Veterans: return "veterans";
                case ServerType.Europe: return "europe";
                case ServerType.USA: return "usa";
                case ServerType.Asia: return "asia";
                case ServerType.Global: return "global";

                default:
                    global::GLog.Warning("unknown server long name");
                    break;
            }

            return string.Empty;
        }
    }
}

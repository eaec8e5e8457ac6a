/*
 * Holds crash-tracking data, counters, an error map and details of the last error, and converts it
 * to and from UTF-8 JSON bytes. Both conversions return null on any failure; they log the
 * exception only in the editor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Questland
{
    [Serializable]
    class CrashInfo
    {
        public int Index;
        public int SendIndex;
        public readonly Dictionary<string, string> Errors = new Dictionary<string, string>();

        public string LastSessionID;
        public string LasetErrorCRC;
        public string LastTimestamp;
        public string LastVersion;

        /// <summary>
        /// Returns null instead of throwing, so callers must check the result before storing it.
        /// </summary>
        public static byte[] Serialize(CrashInfo info)
        {
            try
            {
                string json = JsonConvert.SerializeObject(info);
                return Encoding.UTF8.GetBytes(json);
            }
            catch (Exception e)
            {
                if (GameplaySettings.IsEditor())
                    Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Bad UTF-8, malformed JSON or a null array all end in the catch and return null.
        /// </summary>
        public static CrashInfo Deserialize(byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<CrashInfo>(json);
            }
            catch (Exception e)
            {
                if (GameplaySettings.IsEditor())
                    Debug.LogException(e);
                return null;
            }
        }
    }
}

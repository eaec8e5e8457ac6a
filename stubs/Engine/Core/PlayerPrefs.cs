// Stand-in for the engine's UnityEngine.PlayerPrefs: small key/value settings kept in a file under
// the program's data folder (written on Save and on quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, string> values;
        /// <summary>
        /// The lock lets any thread read and write these settings here. The engine allows
        /// PlayerPrefs calls only from the main thread.
        /// </summary>
        static readonly object gate = new object();

        static string FilePath
        {
            get { return Path.Combine(Application.RootFolder, "playerprefs.txt"); }
        }

        // File format: one entry a line, "type<TAB>escaped key<TAB>escaped value", type i/f/s.
        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3) continue;
                            values[Unescape(parts[1])] = parts[0] + Unescape(parts[2]);
                        }
                    }
                }
                return values;
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static bool TryGet(string key, char type, out string value)
        {
            lock (gate)
            {
                string raw;
                if (key != null && Values.TryGetValue(key, out raw) && raw.Length > 0 && raw[0] == type)
                {
                    value = raw.Substring(1);
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            return TryGet(key, 'i', out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return TryGet(key, 's', out v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (gate) return key != null && Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (gate) Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (gate) Values.Clear();
        }

        public static void Save()
        {
            lock (gate)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kv in Values)
                    sb.Append(kv.Value[0]).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Substring(1))).Append('\n');
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
        }
    }
}

// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs: prefs kept in the engine's
// PlayerPrefs under keys tied to the crypto key, so a value stored under one key is not found
// under another.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        static string _cryptoKey = "e806f6";

        public static string CryptoKey
        {
            get { return _cryptoKey; }
            set { _cryptoKey = value; }
        }

        static string StoredKey(string key)
        {
            return "ObscuredPrefs:" + _cryptoKey + ":" + key;
        }

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(StoredKey(key));
        }

        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(StoredKey(key), string.Empty);
        }

        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(StoredKey(key), 0);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(StoredKey(key));
        }

        /// <summary>Clears all prefs, as the toolkit does through PlayerPrefs.DeleteAll.</summary>
        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}

/*
 * Typed reads and deletes over ObscuredPrefs, where a missing key yields the caller's default or
 * null instead of throwing. Ints and bools are stored as ints, and uints and floats as strings
 * that are parsed on load. Lists and dictionaries are stored either as Base64 binary-formatted
 * data or as JSON, and Base64 is tried first.
 */
#pragma warning disable SYSLIB0011 // the binary formatter reads lists saved by earlier builds
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using CodeStage.AntiCheat.ObscuredTypes;

using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;

namespace Questland
{
    public static class PlayerData
    {
        /// <summary>
        /// Shared by LoadList and LoadDictionary, while LoadComplexList creates its own.
        /// </summary>
        static readonly BinaryFormatter Formatter = new BinaryFormatter();

        public static string LoadString(string key, string defaultValue = null)
        {
            return ObscuredPrefs.HasKey(key)
                ? ObscuredPrefs.GetString(key)
                : defaultValue;
        }

        public static bool TryLoadString(string key, out string value)
        {
            if (ObscuredPrefs.HasKey(key))
            {
                value = ObscuredPrefs.GetString(key);
                return true;
            }
            value = default;
            return false;
        }

        public static List<T> LoadList<T>(string key)
        {
            string rawData = LoadString(key, null);
            // A missing key and an empty string both return null, not an empty list.
            if (string.IsNullOrEmpty(rawData))
            {
                return null;
            }

            // Any value that decodes as Base64 is read as one binary-serialized List<T>; only a
            // value that fails to decode is parsed as JSON.
            if (StringFormatter.TryBase64Decode(rawData, out byte[] bytes))
            {
                var memoryStream = new System.IO.MemoryStream(bytes);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                return (List<T>) Formatter.Deserialize(memoryStream);
            }

            // JSON path: the array is read as plain objects, and each one is converted to T
            // separately.
            var rawList = JsonHelper.Deserialize<List<object>>(rawData);
            var result = new List<T>();
            foreach (var item in rawList.Each())
            {
                T resultItem = Tornelia.Stone.Utils.Converter.ConvertToObject<T>(item);
                result.Add(resultItem);
            }
            
            return result;
        }
        
        public static List<T> LoadComplexList<T>(string key) where T : class
        {
            // Each stored string holds one Base64 binary-serialized object, and an item that
            // deserializes to something other than T is skipped; a missing or empty list yields
            // null.
            var loaded = LoadList<string>(key);
            if (loaded == null || loaded.Count == 0)
                return null;

            var formatter = new BinaryFormatter();
            var result = new List<T>();

            for (int i = 0; i < loaded.Count; i++)
            {
                var bytes = StringFormatter.Base64DecodeToBytes(loaded[i]);
                var stream = new System.IO.MemoryStream(bytes) { Position = 0 };
                var deserialized = formatter.Deserialize(stream) as T;
                if (deserialized != null)
                    result.Add(deserialized);
            }
            return result;
        }

        public static HashSet<T> LoadHashSet<T>(string key)
        {
            var list = LoadList<T>(key);
            // Unlike LoadList, a missing key gives an empty set, never null, and duplicates in the
            // stored list collapse.
            return list == null ? new HashSet<T>() : new HashSet<T>(list);
        }

        /// <summary>
        /// dictionary cannot contain keys that cannot be parsed by JSON .NET library (for example enum)
        /// </summary>
        public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string key)
        {
            string rawData = LoadString(key, null);
            if (string.IsNullOrEmpty(rawData))
            {
                return null;
            }

            // The same Base64-first rule as LoadList, here for the whole dictionary.
            if (StringFormatter.TryBase64Decode(rawData, out byte[] bytes))
            {
                var memoryStream = new System.IO.MemoryStream(bytes);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                return (Dictionary<TKey, TValue>) Formatter.Deserialize(memoryStream);
            }

            var rawDictionary = JsonHelper.Deserialize<Dictionary<TKey, object>>(rawData);
            var result = new Dictionary<TKey, TValue>();
            // A JSON null gives an empty dictionary, while a missing or empty value gives null.
            if (rawDictionary != null)
            {
                foreach (var item in rawDictionary.Each())
                {
                    result[item.Key] = Tornelia.Stone.Utils.Converter.ConvertToObject<TValue>(item.Value);
                }
            }
            
            return result;
        }

        public static int LoadInt(string key, int defaultValue = 0)
        {
            return ObscuredPrefs.HasKey(key)
                ? ObscuredPrefs.GetInt(key)
                : defaultValue;
        }
        
        public static bool TryLoadInt(string key, out int value)
        {
            if (ObscuredPrefs.HasKey(key))
            {
                value = ObscuredPrefs.GetInt(key);
                return true;
            }
            
            value = default;
            return false;
        }

        public static bool LoadBool(string key, bool defaultValue = false)
        {
            // Only a stored 1 reads as true; 0, 2 or any other int is false.
            return ObscuredPrefs.HasKey(key)
                ? ObscuredPrefs.GetInt(key) == 1
                : defaultValue;
        }
        
        public static bool TryLoadBool(string key, out bool value)
        {
            if (ObscuredPrefs.HasKey(key))
            {
                value = ObscuredPrefs.GetInt(key) == 1;
                return true;
            }
            
            value = default;
            return false;
        }
        
        public static uint LoadUInt(string key, uint defaultValue = 0)
        {
            // A stored string that does not parse makes uint.Parse throw rather than return the
            // default, and the float readers behave the same way.
            return ObscuredPrefs.HasKey(key)
                ? uint.Parse(ObscuredPrefs.GetString(key))
                : defaultValue;
        }

        public static bool TryLoadUInt(string key, out uint value)
        {
            if (ObscuredPrefs.HasKey(key))
            {
                value = uint.Parse(ObscuredPrefs.GetString(key));
                return true;
            }
            
            value = default;
            return false;
        }

        public static float LoadFloat(string key, float defaultValue = 0)
        {
            return ObscuredPrefs.HasKey(key)
                ? float.Parse(ObscuredPrefs.GetString(key))
                : defaultValue;
        }

        public static bool TryLoadFloat(string key, out float value)
        {
            if (ObscuredPrefs.HasKey(key))
            {
                value = float.Parse(ObscuredPrefs.GetString(key));
                return true;
            }
            
            value = default;
            return false;
        }
        
        public static void Delete(string key)
        {
            // Null or empty keys are ignored rather than passed on.
            if (string.IsNullOrEmpty(key))
                return;
            
            ObscuredPrefs.DeleteKey(key);
        }

        public static void DeleteAll()
        {
            ObscuredPrefs.DeleteAll();
        }

        public static bool Contains(string key)
        {
            return ObscuredPrefs.HasKey(key);
        }

        public static void ForceSave()
        {
            // Writes pending changes to storage; the loaders never call it.
            ObscuredPrefs.Save();
        }
    }
}

// Stand-in for the engine's machine and platform helpers (UnityEngine.SystemInfo, Random, Resources,
// LayerMask, AndroidJavaClass/AndroidJavaObject, WWW, Caching, ImageConversion, RectTransformUtility,
// ISerializationCallbackReceiver).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    // Figures of this machine.
    public sealed class SystemInfo
    {
        static string uniqueId;

        public static string deviceModel
        {
            get
            {
                try
                {
                    const string dmi = "/sys/devices/virtual/dmi/id/product_name";
                    if (File.Exists(dmi))
                    {
                        string p = File.ReadAllText(dmi).Trim();
                        if (p.Length > 0) return p;
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                return RuntimeInformation.OSArchitecture + " " + Environment.MachineName;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        // The machine id (hashed), else an id made once and kept in the data folder.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId != null) return uniqueId;
                string source = null;
                try
                {
                    if (File.Exists("/etc/machine-id")) source = File.ReadAllText("/etc/machine-id").Trim();
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (string.IsNullOrEmpty(source))
                {
                    string file = Path.Combine(Application.RootFolder, "device-id");
                    if (File.Exists(file)) source = File.ReadAllText(file).Trim();
                    else
                    {
                        source = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, source);
                    }
                }
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                    uniqueId = string.Concat(h.Select(b => b.ToString("x2")));
                }
                return uniqueId;
            }
        }
    }

    // The engine's random numbers; InitState makes the sequence repeatable.
    public static class Random
    {
        static System.Random generator = new System.Random();

        // Starts the sequence again from the seed, so the numbers repeat.
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // A whole number from min (included) to max (excluded).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return generator.Next(minInclusive, maxExclusive);
        }

        // A number from min to max, both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            // NextDouble is always below 1, so maxInclusive itself is never returned, whereas the
            // engine's float Range can return it.
            return minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        }

        public static float value
        {
            // This value is never exactly 1, unlike the engine's Random.value, which covers 0 to 1
            // inclusive.
            get { return (float)generator.NextDouble(); }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }

    // Assets shipped with the program, read from the folder GAME_RESOURCES_DIR (else "Resources"
    // next to the program). Text and binary files load as TextAsset, images as Texture2D, the
    // blank prefabs that the host registered (Prefabs) as GameObject; a path with no file gives null,
    // as in the engine.
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                return string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "Resources") : env;
            }
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            // A path that includes the file extension also loads here. The engine wants the
            // extension left out and gives null otherwise.
            if (File.Exists(full)) return full;
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (loaded.TryGetValue(key, out cached) && cached != null) return cached;
            GameObject prefab = Prefabs.Find(path);
            if (prefab != null && systemTypeInstance.IsAssignableFrom(typeof(GameObject))) return prefab;
            string file = FindFile(path);
            if (file == null) return null;
            byte[] data = File.ReadAllBytes(file);
            Object asset = null;
            if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Sprite))
            {
                Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (t.LoadImage(data))
                    asset = systemTypeInstance == typeof(Sprite) ? (Object)new Sprite(t, new Rect(0f, 0f, t.width, t.height)) : t;
            }
            else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(data);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && !systemTypeInstance.IsAbstract)
            {
                // The file's contents are not read, so this is a fresh instance with default
                // fields. The engine would return the saved asset with its stored field values.
                asset = ScriptableObject.CreateInstance(systemTypeInstance);
            }
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            loaded[key] = asset;
            return asset;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        }

        // Every live object of that type, inactive ones and assets included.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = ObjectTracker.Live().Where(o => type.IsInstanceOfType(o)).ToList();
            Array typed = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
            return (Object[])typed;
        }

        // Loaded assets that nothing else holds any more are dropped; a later Load reads them afresh.
        public static AsyncOperation UnloadUnusedAssets()
        {
            var held = loaded.ToDictionary(p => p.Key, p => new WeakReference<Object>(p.Value));
            loaded.Clear();
            GC.Collect();
            foreach (var p in held)
                if (p.Value.TryGetTarget(out Object asset)) loaded[p.Key] = asset;
            // Unloading is done before the call returns, so the operation is already finished,
            // whereas the engine's operation completes on a later frame.
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }

    // Every object made, held weakly, for Resources.FindObjectsOfTypeAll.
    internal static class ObjectTracker
    {
        static readonly List<WeakReference<Object>> all = new List<WeakReference<Object>>();
        static int addsSincePrune;

        internal static void Add(Object o)
        {
            lock (all)
            {
                all.Add(new WeakReference<Object>(o));
                if (++addsSincePrune > 4096)
                {
                    addsSincePrune = 0;
                    all.RemoveAll(w => { Object t; return !w.TryGetTarget(out t) || t.destroyed; });
                }
            }
        }

        internal static List<Object> Live()
        {
            List<Object> result = new List<Object>();
            lock (all)
            {
                foreach (WeakReference<Object> w in all)
                {
                    Object o;
                    if (w.TryGetTarget(out o) && !o.destroyed) result.Add(o);
                }
            }
            return result;
        }
    }

    // A set of layers. Layer names are those of the engine's built-in layers, and each other name
    // gets the next free user layer (8 to 31) on first use, as the project's layer settings would.
    public struct LayerMask
    {
        static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_Mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (names)
            {
                int i = names.IndexOf(layerName);
                if (i >= 0) return i;
                if (names.Count >= 32) return -1;
                names.Add(layerName);
                return names.Count - 1;
            }
        }
    }

    // Java bridge of the mobile platform: this platform has none, so calls do nothing and give
    // default values; a text answer is empty, as a Java call that found nothing.
    public class AndroidJavaObject
    {
        internal AndroidJavaObject()
        {
        }

        internal string ClassName { get; set; }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return NoAnswer<ReturnType>();
        }

        static ReturnType NoAnswer<ReturnType>()
        {
            return typeof(ReturnType) == typeof(string) ? (ReturnType)(object)string.Empty : default(ReturnType);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return NoAnswer<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            ClassName = className;
        }
    }

    public class WWW
    {
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public sealed class Caching
    {
        public static bool ClearCache()
        {
            // Nothing is cleared here, and the call only reports success, while the engine deletes
            // its cached asset bundles.
            return true;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            return tex.LoadImage(data);
        }

        public static byte[] EncodeToPNG(Texture2D tex)
        {
            return tex.EncodeToPNG();
        }
    }

    public sealed class RectTransformUtility
    {
        static Vector3 ScreenToWorld(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            // This takes the point at the rectangle's depth along the camera's forward axis rather
            // than where the screen ray meets the rectangle's plane, as the engine does, so a
            // tilted rectangle gives a different local point.
            float distance = Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward);
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            localPoint = new Vector2(local.x, local.y);
            // The result is always true, while the engine gives false when the screen ray does not
            // reach the rectangle's plane.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out local);
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

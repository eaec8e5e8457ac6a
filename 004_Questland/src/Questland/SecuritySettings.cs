/*
 * Sets keys for the anti-cheat library: SetIntKey sets the ObscuredInt key and SetPrefsKey sets
 * the ObscuredPrefs key. ScrambleKeys replaces only the prefs key with a random five-character
 * string.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Questland
{
    public class SecuritySettings
    {
        public static void SetIntKey(int key)
        {
            ObscuredInt.SetNewCryptoKey(key);
        }

        public static void SetPrefsKey(string key)
        {
            ObscuredPrefs.CryptoKey = key;
        }

        public static void ScrambleKeys()
        {
            SetPrefsKey(GetRandomString(5));
        }

        static int GetRandomInt(int size)
        {
            int max = (int)System.Math.Pow(10, (double)size);
            int rand = (int)System.Math.Floor(Random.value * max);
            return rand;
        }

        static string GetRandomString(int size)
        {
            var bytes = new byte[size];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            for (int i = 0; i < size; i++)
            {
                // Maps each random byte into printable ASCII 32 to 126 (95 values), so
                // ASCIIEncoding yields one character per byte. For example, byte 200 gives 32 +
                // 200 % 95 = 42, which is '*'.
                bytes[i] = (byte)(32 + bytes[i] % 95);
            }

            var ae = new ASCIIEncoding();
            return ae.GetString(bytes);
        }
    }
}

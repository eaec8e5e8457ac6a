/*
 * Wraps an int in the anti-cheat library's ObscuredInt, so the value is held in obscured form in
 * memory, and converts implicitly to and from int. The only arithmetic operators defined are ++
 * and --; other math goes through the int conversion and back. Equality, hashing and formatting
 * are delegated to the wrapped ObscuredInt. SetNewCryptoKey sets the library's ObscuredInt key,
 * which is not limited to this type.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;

namespace Questland
{
    public struct SecureInt
    {
        ObscuredInt _val;

        SecureInt(int value)
        {
            _val = (ObscuredInt)value;
        }

        public static void SetNewCryptoKey(int newKey)
        {
            ObscuredInt.SetNewCryptoKey(newKey);
        }

        public static implicit operator SecureInt(int value)
        {
            SecureInt input = new SecureInt(value);
            return input;
        }

        public static implicit operator int(SecureInt value)
        {
            return (int)value._val;
        }

        public static SecureInt operator ++(SecureInt input)
        {
            // The parameter is a copy of the struct, so only the returned value changes; x++ on a
            // variable assigns that value back in the usual way.
            input._val++;
            return input;
        }

        public static SecureInt operator --(SecureInt input)
        {
            input._val--;
            return input;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SecureInt)) return false;

            var other = (SecureInt)obj;
            return _val == other._val;
        }

        public bool Equals(SecureInt obj)
        {
            return _val == obj._val;
        }

        public override int GetHashCode()
        {
            return _val.GetHashCode();
        }

        public override string ToString()
        {
            return _val.ToString();
        }

        public string ToString(string format)
        {
            return _val.ToString(format);
        }

        public string ToString(IFormatProvider provider)
        {
            return _val.ToString(provider);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return _val.ToString(format, provider);
        }
    }
}

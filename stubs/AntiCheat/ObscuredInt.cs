// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredInt: an int kept XOR-masked in memory
// with a key, converting implicitly to and from int.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        const int DefaultKey = 444444;

        static int _cryptoKey = DefaultKey;

        // Each value keeps the key it was masked with, so changing the shared key later does not
        // change values that already exist. A default(ObscuredInt) is not initialised and reads 0.
        int _currentCryptoKey;
        int _hiddenValue;
        bool _inited;

        ObscuredInt(int value)
        {
            _currentCryptoKey = _cryptoKey;
            _hiddenValue = value ^ _currentCryptoKey;
            _inited = true;
        }

        /// <summary>The key that new values are masked with from now on.</summary>
        public static void SetNewCryptoKey(int newKey)
        {
            _cryptoKey = newKey;
        }

        int Value
        {
            get { return _inited ? _hiddenValue ^ _currentCryptoKey : 0; }
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Value;
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt(input.Value + 1);
        }

        public static ObscuredInt operator --(ObscuredInt input)
        {
            return new ObscuredInt(input.Value - 1);
        }

        public bool Equals(ObscuredInt other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public string ToString(string format)
        {
            return Value.ToString(format);
        }

        public string ToString(IFormatProvider provider)
        {
            return Value.ToString(provider);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return Value.ToString(format, provider);
        }
    }
}
